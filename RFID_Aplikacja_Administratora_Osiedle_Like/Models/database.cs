/*
 * Reads the working database once, in the constructor, and answers key queries from that in-memory
 * list, so later changes to the file are not seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace RFID_Aplikacja_Administratora_Osiedle_Like.Models
{
    /// <summary>
    /// The working database (Working_DataBase.xml): the XmlSerializer form of a List of Object_item.
    /// </summary>
    public class database
    {
        private readonly List<Object_item> _objects;

        public database(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<Object_item>));
            using (FileStream stream = File.OpenRead(path))
            {
                // The using block closes the file even when deserialization throws out of the
                // constructor.
                _objects = (List<Object_item>)serializer.Deserialize(stream);
            }
        }

        public List<string> Get_All_Keys()
        {
            // Returns one key per object in file order, with duplicates and nulls kept.
            return _objects.Select(item => item.ObjectKey).ToList();
        }
    }//end of database class definition
}//end of namespace
