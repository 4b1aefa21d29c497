using System;

namespace RFID_Aplikacja_Administratora_Osiedle_Like.Models
{
    public class Object_item
    {
        private ushort _number;
        private string _objectKey;
        public ushort Number
        {
            get => _number;
            set => _number = value;
        }
        // 32 hex digits; the first two bytes are the object's number, low byte first
        public string ObjectKey
        {
            get => _objectKey;
            set => _objectKey = value;
        }
    }//end of Object_item class definition
}//end of namespace
