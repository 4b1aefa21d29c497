using System;
using System.Security.Cryptography;

namespace RFID_Aplikacja_Administratora_Osiedle_Like.Models
{
    /// <summary>
    /// AES-128 in CBC mode under a key that can be changed and a fixed IV.
    /// </summary>
    public class Crypto_logic
    {
        private readonly Aes _aes = Aes.Create();
        private readonly byte[] _iv;

        public Crypto_logic(byte[] key, byte[] iv)
        {
            _aes.Key = key;
            _iv = (byte[])iv.Clone();
        }

        public void SetKey(byte[] key)
        {
            _aes.Key = key;
        }

        // PKCS7 padding: 16 bytes in, 32 out
        public byte[] Encrypt(byte[] data)
        {
            return _aes.EncryptCbc(data, _iv, PaddingMode.PKCS7);
        }

        // no padding: the length of data must be a multiple of 16
        public byte[] EncryptNoPadding(byte[] data)
        {
            return _aes.EncryptCbc(data, _iv, PaddingMode.None);
        }

        public byte[] Decrypt(byte[] data)
        {
            return _aes.DecryptCbc(data, _iv, PaddingMode.PKCS7);
        }

        // the first 16 bytes of SHA-256 of the seed, hashed once more for each further round
        public static byte[] GenerateIvFromSeed(byte[] seed, int rounds)
        {
            byte[] hash = SHA256.HashData(seed);
            for (int i = 1; i < rounds; i++)
            {
                hash = SHA256.HashData(hash);
            }
            return hash[..16];
        }
    }//end of Crypto_logic class definition
}//end of namespace
