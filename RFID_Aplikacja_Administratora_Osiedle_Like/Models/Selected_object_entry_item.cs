/*
 * Pairs an Object_item with the entry number chosen for it, as plain get/set properties with no
 * checks, so null values are stored as given.
 */
using System;

namespace RFID_Aplikacja_Administratora_Osiedle_Like.Models
{
    public class Selected_object_entry_item
    {
        private Object_item _object_item;
        private string _entry_number;
        public Object_item Object_item
        {
            get => _object_item;
            set => _object_item = value;
        }
        public string Entry_number
        {
            get => _entry_number;
            set => _entry_number = value;
        }
    }//end of Selected_object_entry_item class definition
}//end of namespace
