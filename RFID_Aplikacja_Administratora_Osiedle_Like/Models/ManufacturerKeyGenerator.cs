using System;

namespace RFID_Aplikacja_Administratora_Osiedle_Like.Models
{
    /// <summary>
    /// The installer's master key is issued encrypted under the manufacturer key: the all-zero
    /// 16-byte key with the IV of GenerateIvFromSeed(new byte[1], 1), as the manufacturer checks
    /// in Rfid_tag use. A plain master key is 17 bytes, 32 once encrypted.
    /// </summary>
    public class ManufacturerKeyGenerator
    {
        public static byte[] DecryptMasterKey(byte[] Master_Key)
        {
            byte[] _iv = Crypto_logic.GenerateIvFromSeed(new byte[1], 1);
            Crypto_logic cryptoManager = new Crypto_logic(new byte[16], _iv);
            return cryptoManager.Decrypt(Master_Key);
        }

        // the byte that the multi key leaves out of its AES key: index 10 of the plain master key
        public static byte[] GetCodeForKeyGeneration(byte[] Master_Key)
        {
            byte[] code = new byte[1];
            code[0] = DecryptMasterKey(Master_Key)[10];
            return code;
        }
    }//end of ManufacturerKeyGenerator class definition
}//end of namespace
