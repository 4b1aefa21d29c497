using System;

namespace RFID_Aplikacja_Administratora_Osiedle_Like.Models
{
    public class Common_functions
    {
        // an object key is 32 hex digits, 16 bytes
        public static byte[] HexStringToBytes(string hex)
        {
            return Convert.FromHexString(hex);
        }
    }//end of Common_functions class definition
}//end of namespace
