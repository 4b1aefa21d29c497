/*
 * Holds the TID, EPC, user and extra memory banks read from one tag, and offers static checks that
 * recompute codes and compare them with bytes stored in those banks. Each bank has its own
 * ReaderWriterLockSlim, and getters and setters copy arrays, so every Epc or Tid read in the
 * static methods takes a fresh snapshot. Most checks share one pattern: TID bytes 4-11 form a
 * plaintext block that Crypto_logic encrypts under a fixed, derived or per-object key. The last
 * cipher bytes, plus an 8-bit CRC, then form the expected code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace RFID_Aplikacja_Administratora_Osiedle_Like.Models
{


    public class Rfid_tag
    {
        /// <summary>
        /// One lock per bank, so a writer on one bank never blocks readers of another.
        /// </summary>
        private readonly ReaderWriterLockSlim _tidLock = new ReaderWriterLockSlim();
        private readonly ReaderWriterLockSlim _epcLock = new ReaderWriterLockSlim();
        private readonly ReaderWriterLockSlim _userLock = new ReaderWriterLockSlim();
        private readonly ReaderWriterLockSlim _memLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Default sizes, which setters and Resize methods can change. The static checks index the
        /// EPC up to byte 45 and the TID up to byte 11, so they need banks at least that long.
        /// </summary>
        private byte[] _tid = new byte[16];
        private byte[] _epc = new byte[52];
        private byte[] _user = new byte[24];
        private byte[] _mem = new byte[92];

        public byte[] Tid
        {
            get
            {
                _tidLock.EnterReadLock();
                // Returns a copy, so changing the result leaves the stored bank untouched.
                try { return (byte[])_tid.Clone(); }
                finally { _tidLock.ExitReadLock(); }
            }
            set
            {
                _tidLock.EnterWriteLock();
                // Stores a copy of value; a null value throws before the field is replaced.
                try { _tid = (byte[])value.Clone(); }
                finally { _tidLock.ExitWriteLock(); }
            }
        }

        public byte[] Epc
        {
            get
            {
                _epcLock.EnterReadLock();
                try { return (byte[])_epc.Clone(); }
                finally { _epcLock.ExitReadLock(); }
            }
            set
            {
                _epcLock.EnterWriteLock();
                try { _epc = (byte[])value.Clone(); }
                finally { _epcLock.ExitWriteLock(); }
            }
        }

        public byte[] User
        {
            get
            {
                _userLock.EnterReadLock();
                try { return (byte[])_user.Clone(); }
                finally { _userLock.ExitReadLock(); }
            }
            set
            {
                _userLock.EnterWriteLock();
                try { _user = (byte[])value.Clone(); }
                finally { _userLock.ExitWriteLock(); }
            }
        }

        public byte[] Mem
        {
            get
            {
                _memLock.EnterReadLock();
                try { return (byte[])_mem.Clone(); }
                finally { _memLock.ExitReadLock(); }
            }
            set
            {
                _memLock.EnterWriteLock();
                try { _mem = (byte[])value.Clone(); }
                finally { _memLock.ExitWriteLock(); }
            }
        }

        public void ResizeEpc(int newSize)
        {
            _epcLock.EnterWriteLock();
            try
            {
                // Keeps the leading bytes: growing pads the end with zeros and shrinking drops the
                // tail. For example, 52 to 60 bytes adds 8 zero bytes at the end.
                var newEpc = new byte[newSize];
                Array.Copy(_epc, newEpc, Math.Min(_epc.Length, newEpc.Length));
                _epc = newEpc;
            }
            finally
            {
                _epcLock.ExitWriteLock();
            }
        }

        public void ResizeUser(int newSize)
        {
            _userLock.EnterWriteLock();
            try
            {
                var newUser = new byte[newSize];
                Array.Copy(_user, newUser, Math.Min(_user.Length, newUser.Length));
                _user = newUser;
            }
            finally
            {
                _userLock.ExitWriteLock();
            }
        }

        public void UpdateEpc(byte[] newData, int count)
        {
            _epcLock.EnterWriteLock();
            try
            {
                // Overwrites in place only the first min(count, bank length) bytes, and newData
                // must hold at least that many. Later bytes and the bank length stay unchanged.
                Array.Copy(newData, 0, _epc, 0, Math.Min(count, _epc.Length));
            }
            finally
            {
                _epcLock.ExitWriteLock();
            }
        }

        public void UpdateTid(byte[] newData, int count)
        {
            _tidLock.EnterWriteLock();
            try
            {
                Array.Copy(newData, 0, _tid, 0, Math.Min(count, _tid.Length));
            }
            finally
            {
                _tidLock.ExitWriteLock();
            }
        }

        public void UpdateUser(byte[] newData, int count)
        {
            _userLock.EnterWriteLock();
            try
            {
                Array.Copy(newData, 0, _user, 0, Math.Min(count, _user.Length));
            }
            finally
            {
                _userLock.ExitWriteLock();
            }
        }

        public void ZeroEpc()
        {
            _epcLock.EnterWriteLock();
            try
            {
                // Clears in place and keeps the bank's current length.
                Array.Clear(_epc, 0, _epc.Length);
            }
            finally
            {
                _epcLock.ExitWriteLock();
            }
        }

        public void ZeroTid()
        {
            _tidLock.EnterWriteLock();
            try
            {
                Array.Clear(_tid, 0, _tid.Length);
            }
            finally
            {
                _tidLock.ExitWriteLock();
            }
        }

        public void ZeroUser()
        {
            _userLock.EnterWriteLock();
            try
            {
                Array.Clear(_user, 0, _user.Length);
            }
            finally
            {
                _userLock.ExitWriteLock();
            }
        }


        public static byte[] Get_digit_signature_byte(Rfid_tag _rfid_tag)
        {
            byte[] temp_data = new byte[4];
            // Returns EPC bytes 6-9 as a new 4-byte array.
            Array.Copy(_rfid_tag.Epc, 6, temp_data, 0, 4);
            return temp_data;
        }
        public static byte Rfid_tag_crc_generator(byte[] r_data, byte _len)
        {
            // 8-bit CRC over the first _len bytes, MSB first, using polynomial 0x31 and seed 0xFF
            // with no final XOR. For example, the single byte 0xFF XORs the seed to 0 and yields
            // 0x00. Because _len is a byte, at most 255 bytes are covered.
            byte crc = 255;  // Seed value

            for (byte i = 0; i < _len; i++)
            {
                crc ^= r_data[i];

                for (byte bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x80) != 0)
                        crc = (byte)((crc << 1) ^ 0x31);
                    else
                        crc <<= 1;
                }
            }

            return crc;
        }
        public static bool Rfid_tag_is_created_by_brirazo(Rfid_tag _rfid_tag)
        {
            bool is_created=false;
            // temp_table is the fixed key shared by the three maker-code methods, which must build
            // it identically to agree.
            byte[] temp_table = new byte[16];
            byte[] temp_data = new byte[11];
            byte[] _iv_data = new byte[16];

            temp_table[0] = 0x00;
            temp_table[1] = 0x00;
            temp_table[2] = 0x00;
            temp_table[3] = 0x00;
            temp_table[4] = 0x00;
            temp_table[5] = 0x00;
            temp_table[6] = 0x00;
            temp_table[7] = 0x00;
            temp_table[8] = 0x00;
            temp_table[9] = 0x00;
            temp_table[10] = 0x00;
            temp_table[11] = 0x00;
            temp_table[12] = 0x00;
            temp_table[13] = 0x00;
            temp_table[14] = 0x00;
            temp_table[15] = 0x00;

            // The 8 TID bytes 4-11 fill both halves of the 16-byte block.
            Array.Copy(_rfid_tag.Tid, 4, _iv_data, 0, 8);
            Array.Copy(_rfid_tag.Tid, 4, _iv_data, 8, 8);

            byte[] _iv = Crypto_logic.GenerateIvFromSeed(new byte[1], 1);
            byte[] encryptedToken;

            Crypto_logic cryptoManager = new Crypto_logic(temp_table, _iv);
            // Encrypts one 16-byte block without padding; only its last 2 bytes are used.
            encryptedToken = cryptoManager.EncryptNoPadding(_iv_data);

            Array.Clear(temp_data, 0, temp_data.Length);

            // temp_data holds TID bytes 4-11, then 2 cipher bytes, then a CRC over those 10 bytes;
            // its last 3 bytes are the code.
            Array.Copy(_rfid_tag.Tid, 4, temp_data, 0, 8);
            Array.Copy(encryptedToken, encryptedToken.Length - 2, temp_data, 8, 2);
            temp_data[10] = Rfid_tag_crc_generator(temp_data, 10);

            // The tag passes only when EPC bytes 0-2 equal the computed code.
            if (( _rfid_tag.Epc[0]==temp_data[8])&& (_rfid_tag.Epc[1] == temp_data[9]) && (_rfid_tag.Epc[2] == temp_data[10]))
            {
                is_created= true;
            }
            else
            {
                is_created= false;
            }

            return is_created;
        }// end of rfid_tag_is_created_by_brirazo

        public static bool Rfid_tag_is_created_by_brirazo_backup_check(Rfid_tag _rfid_tag)
        {
            bool is_created = false;
            byte[] temp_table = new byte[16];
            byte[] temp_data = new byte[11];
            byte[] _iv_data = new byte[16];

            temp_table[0] = 0x00;
            temp_table[1] = 0x00;
            temp_table[2] = 0x00;
            temp_table[3] = 0x00;
            temp_table[4] = 0x00;
            temp_table[5] = 0x00;
            temp_table[6] = 0x00;
            temp_table[7] = 0x00;
            temp_table[8] = 0x00;
            temp_table[9] = 0x00;
            temp_table[10] = 0x00;
            temp_table[11] = 0x00;
            temp_table[12] = 0x00;
            temp_table[13] = 0x00;
            temp_table[14] = 0x00;
            temp_table[15] = 0x00;

            Array.Copy(_rfid_tag.Tid, 4, _iv_data, 0, 8);
            Array.Copy(_rfid_tag.Tid, 4, _iv_data, 8, 8);

            byte[] _iv = Crypto_logic.GenerateIvFromSeed(new byte[1], 1);
            byte[] encryptedToken;

            Crypto_logic cryptoManager = new Crypto_logic(temp_table, _iv);
            encryptedToken = cryptoManager.EncryptNoPadding(_iv_data);

            Array.Clear(temp_data, 0, temp_data.Length);

            Array.Copy(_rfid_tag.Tid, 4, temp_data, 0, 8);
            Array.Copy(encryptedToken, encryptedToken.Length - 2, temp_data, 8, 2);
            temp_data[10] = Rfid_tag_crc_generator(temp_data, 10);

            // Uses the same code as Rfid_tag_is_created_by_brirazo but compares it with user bank
            // bytes 21-23, so the user bank needs at least 24 bytes.
            if ((_rfid_tag.User[21] == temp_data[8]) && (_rfid_tag.User[22] == temp_data[9]) && (_rfid_tag.User[23] == temp_data[10]))
            {
                is_created = true;
            }
            else
            {
                is_created = false;
            }

            return is_created;
        }// end of rfid_tag_is_created_by_brirazo_backup_check
        public static byte[] Rfid_tag_Get_Brirazo_Autorization(Rfid_tag _rfid_tag)
        {
            byte[] ret_array = new byte[3];

            byte[] temp_table = new byte[16];
            byte[] temp_data = new byte[11];
            byte[] _iv_data = new byte[16];

            temp_table[0] = 0x00;
            temp_table[1] = 0x00;
            temp_table[2] = 0x00;
            temp_table[3] = 0x00;
            temp_table[4] = 0x00;
            temp_table[5] = 0x00;
            temp_table[6] = 0x00;
            temp_table[7] = 0x00;
            temp_table[8] = 0x00;
            temp_table[9] = 0x00;
            temp_table[10] = 0x00;
            temp_table[11] = 0x00;
            temp_table[12] = 0x00;
            temp_table[13] = 0x00;
            temp_table[14] = 0x00;
            temp_table[15] = 0x00;

            Array.Copy(_rfid_tag.Tid, 4, _iv_data, 0, 8);
            Array.Copy(_rfid_tag.Tid, 4, _iv_data, 8, 8);

            byte[] _iv = Crypto_logic.GenerateIvFromSeed(new byte[1], 1);
            byte[] encryptedToken;

            Crypto_logic cryptoManager = new Crypto_logic(temp_table, _iv);
            encryptedToken = cryptoManager.EncryptNoPadding(_iv_data);

            Array.Clear(temp_data, 0, temp_data.Length);

            Array.Copy(_rfid_tag.Tid, 4, temp_data, 0, 8);
            Array.Copy(encryptedToken, encryptedToken.Length - 2, temp_data, 8, 2);
            temp_data[10] = Rfid_tag_crc_generator(temp_data, 10);

            // Returns the same 3 bytes the two checks above compare against, in the 3-byte form
            // SetBrirazoAutorization accepts.
            ret_array[0] = temp_data[8];
            ret_array[1] = temp_data[9];
            ret_array[2] = temp_data[10];

            return ret_array;

        }// end of rfid_tag_Get_Brirazo_Autorization

        public static string Rfid_get_object_number_from_object_key(string _key)
        {
            StringBuilder sb = new StringBuilder();
            // Swaps the first two hex pairs, so a key starting "3412" gives "1234", later read as
            // 0x1234. The key needs at least 4 characters.
            sb.Append(_key[2]);
            sb.Append(_key[3]);
            sb.Append(_key[0]);
            sb.Append(_key[1]);

            return sb.ToString();
        }
        private static byte[] Generate_MultiKey(byte[] Master_Key)
        {
            byte[] DecryptedMasterKey;
            byte[] tempArray;

            // Both key generators build their cipher key the same way: bytes 0-9 and 11-15 of the
            // decrypted master key, skipping byte 10. The decrypted key therefore needs at least
            // 17 bytes.
            DecryptedMasterKey = ManufacturerKeyGenerator.DecryptMasterKey(Master_Key);
            tempArray = ManufacturerKeyGenerator.GetCodeForKeyGeneration(Master_Key);

            byte[] DataConcatenation = new byte[16];

            Array.Copy(DecryptedMasterKey, 0, DataConcatenation, 0, 10);
            Array.Copy(DecryptedMasterKey, 11, DataConcatenation, 10, 6);

            byte[] _iv = Crypto_logic.GenerateIvFromSeed(new byte[1], 1);
            Crypto_logic cryptoManager = new Crypto_logic(DataConcatenation, _iv);
            // The multi key is a code taken from the master key by ManufacturerKeyGenerator,
            // encrypted under the derived key.
            return cryptoManager.Encrypt(tempArray);
        }
        public static byte[] Generate_SingleKey(byte[] Master_Key, UInt16 Object_number)
        {
            byte[] DecryptedMasterKey;
            byte[] tempArray=new byte[2];
            // The object number becomes little-endian plaintext; for example, 0x1234 gives {0x34,
            // 0x12}.
            tempArray[0] = (byte)Object_number;
            tempArray[1] = (byte)(Object_number >> 8);
            DecryptedMasterKey = ManufacturerKeyGenerator.DecryptMasterKey(Master_Key);

            byte[] DataConcatenation = new byte[16];

            Array.Copy(DecryptedMasterKey, 0, DataConcatenation, 0, 10);
            Array.Copy(DecryptedMasterKey, 11, DataConcatenation, 10, 6);

            byte[] _iv = Crypto_logic.GenerateIvFromSeed(new byte[1], 1);
            Crypto_logic cryptoManager = new Crypto_logic(DataConcatenation, _iv);
            byte[] single_key= cryptoManager.Encrypt(tempArray);
            // Bytes 0-1 of the result are replaced by the number itself, which is how
            // Is_My_SingleKey recovers the number to regenerate the key.
            Array.Copy(tempArray, 0, single_key, 0, 2);
            return single_key;
        }
        public static bool Is_My_SingleKey(byte[] Master_Key,byte[] key_in_question)
        {
            bool is_my = false;
            // Reads the object number little-endian from bytes 0-1; a key shorter than 2 bytes
            // throws here.
            UInt16 key_number = (UInt16)((key_in_question[1]<<8) | key_in_question[0]);
            byte[] temp_key = Generate_SingleKey(Master_Key, key_number);

            // Returns true only when every byte of key_in_question matches the regenerated key;
            // the first mismatch breaks out with false.
            for(int i = 0; i < key_in_question.Length; i++)
            {
                if (temp_key[i] == key_in_question[i])
                    is_my = true;
                else
                {
                    is_my = false;
                    break;
                }
            }
            return is_my;
        }
        public static byte[] Generate_installer_autorization(Rfid_tag _rfid_tag,byte[] entryCodes,byte[] Master_Key, bool multi_or_single, byte[] _single_key)
        {

            byte[] ret_array = new byte[3];
            byte[] temp_table = new byte[16];
            byte[] temp_data = new byte[11+entryCodes.Length];
            byte[] _iv_data = new byte[16];

            byte [] KeyForEncryption;

            // When true, uses the key derived from the master key; when false, uses _single_key.
            // Either key must have at least 16 bytes for the copy below.
            if(multi_or_single)
            {
                KeyForEncryption=Generate_MultiKey(Master_Key);
            }
            else
            {
                KeyForEncryption = _single_key;
            }

            Array.Copy(KeyForEncryption, 0, temp_table, 0, 16);

            Array.Copy(_rfid_tag.Tid, 4, _iv_data, 0, 8);
            Array.Copy(_rfid_tag.Tid, 4, _iv_data, 8, 8);

            byte[] _iv = Crypto_logic.GenerateIvFromSeed(new byte[1], 1);
            byte[] encryptedToken;

            Crypto_logic cryptoManager = new Crypto_logic(temp_table, _iv);
            // Uses Encrypt, not EncryptNoPadding, just as Rfid_tag_is_created_by_installer does.
            // Both must use the same call for their codes to agree.
            encryptedToken = cryptoManager.Encrypt(_iv_data);

            Array.Clear(temp_data, 0, temp_data.Length);


            Array.Copy(_rfid_tag.Tid, 4, temp_data, 0, 8);

            // temp_data is TID bytes 4-11, then entryCodes, then 2 cipher bytes, then a CRC over
            // everything before it. With 19 entry-code bytes it is 30 long, the CRC covers 29
            // bytes, and the result is bytes 27-29. That matches the layout
            // Rfid_tag_is_created_by_installer rebuilds from EPC bytes 9-27.
            Array.Copy(entryCodes, 0, temp_data, 8, entryCodes.Length);
            Array.Copy(encryptedToken, encryptedToken.Length - 2, temp_data, 8 + entryCodes.Length, 2);
            // The length is cast to byte, so entryCodes must stay within 245 bytes for the CRC to
            // cover them all.
            temp_data[temp_data.Length-1] = Rfid_tag_crc_generator(temp_data, (byte)(temp_data.Length - 1));

            Array.Copy(temp_data, (temp_data.Length - 3), ret_array, 0, 3);
            return ret_array;
        }
        public static bool Rfid_tag_is_created_by_installer(Rfid_tag _rfid_tag, byte[] Master_Key)
        {
            bool is_created = false;
            byte[] temp_table = new byte[16];
            byte[] temp_data = new byte[30];
            byte[] _iv_data = new byte[16];
            byte[] _iv;

            byte[] KeyForEncryption;
            byte[] nip_key= new byte[3];
            // First attempt uses the multi key derived from the master key.
            KeyForEncryption = Generate_MultiKey(Master_Key);

            Array.Copy(KeyForEncryption, 0, temp_table, 0, 16);

            Array.Copy(_rfid_tag.Tid, 4, _iv_data, 0, 8);
            Array.Copy(_rfid_tag.Tid, 4, _iv_data, 8, 8);

            Array.Copy(_rfid_tag.Epc, 3, nip_key, 0, 3);
            


            _iv = Crypto_logic.GenerateIvFromSeed(new byte[1], 1);
            byte[] encryptedToken;

            Crypto_logic cryptoManager = new Crypto_logic(temp_table, _iv);
            encryptedToken = cryptoManager.Encrypt(_iv_data);

            Array.Clear(temp_data, 0, temp_data.Length);

            Array.Copy(_rfid_tag.Tid, 4, temp_data, 0, 8);
            // EPC bytes 9-27 take the place of entryCodes, and the resulting code is compared with
            // EPC bytes 6-8.
            Array.Copy(_rfid_tag.Epc, 9, temp_data, 8, 19);
            Array.Copy(encryptedToken, encryptedToken.Length - 2, temp_data, 27, 2);
            temp_data[29] = Rfid_tag_crc_generator(temp_data, 29);

            if ((_rfid_tag.Epc[6] == temp_data[27]) && (_rfid_tag.Epc[7] == temp_data[28]) && (_rfid_tag.Epc[8] == temp_data[29]))
            {
                is_created = true;
            }
            else
            {
                is_created = false;
            }
            // Fallback: recovers an object number from the same EPC bytes and retries with that
            // object's single key.
            if(!is_created)
            {
                UInt32[] store_result=new UInt32[8];
                UInt16[] temp_results= new UInt16[8];

                byte[] single_encryption_key;

                // Bit 72 is the first bit of EPC byte 9. The 152 bits are read MSB first and split
                // into 8 groups of 19, each accumulated in store_result[group].
                int sourceIndex = 4 * 18;
                int destinationIndex = 0;
                // shift is 0 only for the very first bit, while the accumulator is still 0, and 1
                // for every bit after.
                int shift = 0;
                for (int i = sourceIndex; i < sourceIndex + 152; i++, destinationIndex++, shift++)
                {
                    if (shift > 1)
                    {
                        shift = 1;
                    }

                    UInt32 sourceBit = (UInt32)((_rfid_tag.Epc[i / 8] >> (7 - (i % 8))) & 0x1); 

                    store_result[destinationIndex / 19] <<= shift;
                    store_result[destinationIndex / 19] |= sourceBit;
                }

                for (int i = 0; i < 8; i++)
                {
                    // Keeps the top 16 bits of each 19-bit group, dropping the low 3, as that
                    // group's object number.
                    temp_results[i] = (UInt16)((store_result[i]) >> 3);
                }

                // Every group must hold the same number, except that a 0xFFFF group is not
                // compared with the one before it. For example, {5,5,0xFFFF,...,0xFFFF} passes,
                // but {5,6,...} or {5,0xFFFF,5,...} returns false.
                for (int i = 0; i < 7; i++)
                {
                    if (temp_results[i + 1] != 65535)
                    {
                        if (temp_results[i] != temp_results[i + 1])
                        {
                            return is_created;
                        }
                    }
                }

                // Only the key changes: the IV and the rest of temp_data are reused, and just
                // bytes 27-29 are recomputed.
                single_encryption_key = Generate_SingleKey(Master_Key, temp_results[0]);
                cryptoManager.SetKey(single_encryption_key);
                encryptedToken = cryptoManager.Encrypt(_iv_data);

                Array.Copy(encryptedToken, encryptedToken.Length - 2, temp_data, 27, 2);
                temp_data[29] = Rfid_tag_crc_generator(temp_data, 29);

                if ((_rfid_tag.Epc[6] == temp_data[27]) && (_rfid_tag.Epc[7] == temp_data[28]) && (_rfid_tag.Epc[8] == temp_data[29]))
                {
                    is_created = true;
                }
                else
                {
                    is_created = false;
                }

            }
            
            return is_created;
        }// end of rfid_tag_is_created_by_installer
        public static bool IsTheCardKnown(Rfid_tag _rfid_tag,database DB)
        {
            bool is_known = false;
            byte[] key=new byte[16];
            byte[] _iv_data = new byte[16];
            byte[] _iv;
            byte[] encryptedToken;

            // Each database key string begins with its object number in swapped hex order, and the
            // whole string is converted to bytes as the cipher key.
            List<string> multi_obj_keys = DB.Get_All_Keys();

            // Builds the same block layout as SetObjectEntryCodes: TID bytes 4-11, object number,
            // entry number, then these constants.
            _iv_data[11] = 0xAF;
            _iv_data[12] = 0xBE;
            _iv_data[13] = 0xCD;
            _iv_data[14] = 0xDC;
            _iv_data[15] = 0xEB;

            Array.Copy(_rfid_tag.Tid, 4, _iv_data, 0, 8);

            _iv = Crypto_logic.GenerateIvFromSeed(new byte[1], 1);

            Crypto_logic cryptoManager = new Crypto_logic(key, _iv);

            ushort[] numbers= new ushort[8];

            // EPC bytes 6-45 hold 8 slots of 5 bytes, each starting with a little-endian object
            // number; for example, slot 0 uses bytes 6-7 and slot 1 uses bytes 11-12.
            for (byte i = 6, j = 0; i< 46; i+=5, j++)
            {
                numbers[j] = (ushort)((_rfid_tag.Epc[i]) | ((_rfid_tag.Epc[i + 1])<<8));
                
            }

            for (int i=0;i<multi_obj_keys.Count;i++)
            {
                string hex_num=Rfid_get_object_number_from_object_key(multi_obj_keys[i]);
                byte Token_start_indeks = 6;
                // Token_start_indeks follows the slot of id_num and restarts at 6 for every key.
                foreach (ushort id_num in numbers)
                {

                    // A key string that is not hex in its first 4 characters makes
                    // Convert.ToUInt16 throw.
                    if (Convert.ToUInt16(hex_num,16) == id_num)
                    {
                        byte[] _key=Common_functions.HexStringToBytes(multi_obj_keys[i]);
                        cryptoManager.SetKey(_key);

                        byte[] _received_token = new byte[5];
                        for (int k = 0; k < 5; k++)
                        {
                            _received_token[k] = _rfid_tag.Epc[Token_start_indeks + k];
                        }

                        // The entry number is not stored on the tag, so each value 0-254 is tried
                        // until the last 3 cipher bytes match slot bytes 2-4.
                        for (int x = 0; x < 255; x++)
                        {
                            _iv_data[8] = (byte)id_num;
                            _iv_data[9] = (byte)(id_num >> 8);
                            _iv_data[10] = (byte)x;

                            encryptedToken = cryptoManager.EncryptNoPadding(_iv_data);

                            if (encryptedToken[encryptedToken.Length - 3] == _received_token[2])
                            {
                                if (encryptedToken[encryptedToken.Length - 2] == _received_token[3])
                                {
                                    if (encryptedToken[encryptedToken.Length - 1] == _received_token[4])
                                    {
                                        is_known = true;
                                        // The first slot that verifies under any database key
                                        // makes the card known.
                                        return is_known;
                                    }
                                }
                            }
                        }
                    }
                    Token_start_indeks += 5;
                }
            }
            return is_known;
        }//end of IsTheCardKnown
        public static (ushort[], byte[], string[],byte[]) Analyse_card(Rfid_tag _rfid_tag, database DB)
        {
            // The first three lists end up with 8 entries each, aligned by slot index.
            List <ushort> object_ids = new List<ushort>();  //pierwsze 8*16 -- id 
            List <byte> nrs = new List<byte>(); //reszta 8*8 numerów wejść
            List<string> key_refs = new List<string>();
            byte[] NIP = new byte[3];

            byte[] key = new byte[16];
            byte[] _iv_data = new byte[16];
            byte[] _iv;
            byte[] encryptedToken;
            bool found_known=false;

            List<string> multi_obj_keys = DB.Get_All_Keys();

            _iv_data[11] = 0xAF;
            _iv_data[12] = 0xBE;
            _iv_data[13] = 0xCD;
            _iv_data[14] = 0xDC;
            _iv_data[15] = 0xEB;

            Array.Copy(_rfid_tag.Tid, 4, _iv_data, 0, 8);

            // NIP is EPC bytes 3-5, returned unchanged.
            Array.Copy(_rfid_tag.Epc, 3, NIP, 0, 3);

            _iv = Crypto_logic.GenerateIvFromSeed(new byte[1], 1);

            Crypto_logic cryptoManager = new Crypto_logic(key, _iv);

            ushort[] numbers = new ushort[8];

            for (byte i = 6, j = 0; i < 46; i += 5, j++)
            {
                numbers[j] = (ushort)((_rfid_tag.Epc[i]) | ((_rfid_tag.Epc[i + 1]) << 8));

            }
            StringBuilder temp_sb= new StringBuilder();
            string hex_num;
            byte Token_start_indeks = 6;
            // Unlike IsTheCardKnown, this examines every slot and searches all keys per slot.
            for (int a = 0; a < numbers.Length; a++)
            {
                ushort number=numbers[a];
                object_ids.Add(number);
                for (int i = 0; i < multi_obj_keys.Count; i++)
                {
                    temp_sb.Clear();
                    temp_sb.Append(multi_obj_keys[i][2]);
                    temp_sb.Append(multi_obj_keys[i][3]);
                    temp_sb.Append(multi_obj_keys[i][0]);
                    temp_sb.Append(multi_obj_keys[i][1]);
                    hex_num = temp_sb.ToString();

                    if (Convert.ToUInt16(hex_num, 16) == number)
                    {
                        
                        byte[] _key = Common_functions.HexStringToBytes(multi_obj_keys[i]);
                        cryptoManager.SetKey(_key);

                        byte[] _received_token = new byte[5];
                        for (int k = 0; k < 5; k++)
                        {
                            _received_token[k] = _rfid_tag.Epc[Token_start_indeks + k];
                        }

                        for (int x = 0; x < 255; x++)
                        {
                            _iv_data[8] = (byte)number;
                            _iv_data[9] = (byte)(number >> 8);
                            _iv_data[10] = (byte)x;

                            encryptedToken = cryptoManager.EncryptNoPadding(_iv_data);

                            if (encryptedToken[encryptedToken.Length - 3] == _received_token[2])
                            {
                                if (encryptedToken[encryptedToken.Length - 2] == _received_token[3])
                                {
                                    if (encryptedToken[encryptedToken.Length - 1] == _received_token[4])
                                    {
                                        
                                        nrs.Add((byte)x);
                                        key_refs.Add(multi_obj_keys[i]);
                                        found_known = true;
                                        // The first matching entry number ends the search for this
                                        // slot, and found_known then also breaks the key loop.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (found_known)
                        break;
                }
                // Advances once per slot, whether or not a key matched.
                Token_start_indeks += 5;
                if (!found_known)
                {
                    // 254 with a null key marks a slot that no database key verified.
                    nrs.Add(254);
                    key_refs.Add(null);
                }
                // Reset so the next slot starts unmatched.
                found_known = false;
            }
            return (object_ids.ToArray(), nrs.ToArray(),key_refs.ToArray(),NIP);
        }
        public static bool Rfid_tag_is_empty(Rfid_tag _rfid_tag)
        {
            // True when EPC bytes 6-8 are all 0xFF; in the SetObjectEntryCodes layout, that is
            // slot 0 filled as unused.
            return (_rfid_tag.Epc[6] == 0xFF) && (_rfid_tag.Epc[7] == 0xFF) && (_rfid_tag.Epc[8] == 0xFF);
        }
        public static bool Rfid_tag_is_created_by_instalator(Rfid_tag _rfid_tag, byte[] _nip)
        {
            
            bool is_created = false;
            byte[] temp= new byte[4];
            // EPC bytes 10-11 fill the low half of a 4-byte buffer read in the machine's byte
            // order. The result is compared with the 16-bit byte sum.
            Array.Copy(_rfid_tag.Epc, 10, temp, 0, 2);
            UInt32 crc_from_tag = BitConverter.ToUInt32(temp, 0);
            UInt32 crc_from_calculation = Rfid_tag_get_crc16(_rfid_tag, _nip);
            if (crc_from_tag == crc_from_calculation)
                is_created = true;
            return is_created;
        }
        public static string Rfid_tag_get_crc_from_tag(Rfid_tag rfid_tag)
        {
            string return_string;
            byte[] temp = new byte[4];
            Array.Copy(rfid_tag.Epc, 10, temp, 0, 2);
            return_string = BitConverter.ToString(temp).Replace("-", "");
            // The two padding bytes are cut off, so EPC bytes {0xAB, 0xCD} give "ABCD".
            return_string = return_string.Remove(return_string.Length - 4);
            return return_string;
        }
        public static string Rfid_tag_get_serial(Rfid_tag rfid_Tag)
        {
            string return_string;
            byte[] temp = new byte[4];
            Array.Copy(rfid_Tag.Epc, 3, temp, 0, 3);
            return_string = BitConverter.ToString(temp).Replace("-", "");
            // EPC bytes 3-5 become six hex digits, so {0x01, 0x02, 0x03} gives "010203".
            return_string= return_string.Remove(return_string.Length - 2);
            return return_string;
        }
        public static UInt16 Rfid_tag_get_crc16(Rfid_tag _rfid_tag, byte[] _nip) {
            UInt16 crc=0;
            // 97 = 92 memory bytes + 5 _nip bytes. A Mem bank longer than 92 bytes throws, and
            // _nip needs at least 5 bytes.
            byte[] calc = new byte[97];
            // Mem returns a copy, so zeroing bytes 25-26 only removes them from the sum and leaves
            // the tag's bank unchanged.
            byte[] mem = _rfid_tag.Mem;
            mem[25] = 0x00;
            mem[26] = 0x00;
            Array.Copy(mem, 0, calc, 0, mem.Length);
            Array.Copy(_nip, 0, calc, mem.Length, 5);
            // A plain byte sum that wraps at 65536 in the default unchecked context; with a
            // shorter Mem, the unused zeros in calc add nothing.
            foreach (byte element in calc)
            {
                crc += element;
            }
            return crc;
        }
    }//zakończenie definicji klasy
}//zakończenie definicji namespace
