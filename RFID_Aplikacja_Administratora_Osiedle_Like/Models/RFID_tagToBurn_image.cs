/*
 * Builds the byte image written to an RFID tag: a 3-byte expiry counter, two 3-byte authorization
 * codes, a 24-byte description and a 40-byte table of object entry codes. The constructor
 * allocates each buffer at a fixed size, and the Set methods fill those buffers in place by index.
 * SetObjectEntryCodes needs the tag's TID. For each selected entry it encrypts one block under
 * that object's key and keeps only the tail of the cipher block.
 */
using System;
using System.Collections.ObjectModel;


namespace RFID_Aplikacja_Administratora_Osiedle_Like.Models
{
    public class RFID_tagToBurn_image
    {
        private byte[] _timeToExpiry;
        private byte[] _brirazo_autorization;
        private byte[] _installer_autorization;
        private byte[] _objectEntryCode;
        private byte[] _description;
        public byte[] TimeToExpiry
        {
            get => _timeToExpiry;
            set => _timeToExpiry = value;
        }
        public byte[] Brirazo_autorization
        {
            get => _brirazo_autorization;
            set => _brirazo_autorization = value;
        }
        public byte[] Installer_autorization
        {
            get => _installer_autorization;
            set => _installer_autorization = value;
        }
        public byte[] ObjectEntryCode
        {
            get => _objectEntryCode;
            set => _objectEntryCode = value;
        }
        public byte[] Description
        {
            get => _description;
            set => _description = value;
        }

        public RFID_tagToBurn_image() 
        {
            // The Set methods index into these sizes; if a property setter swaps in a shorter
            // array, they throw.
            TimeToExpiry = new byte[3];
            Brirazo_autorization = new byte[3];
            Installer_autorization = new byte[3];
            Description = new byte[24];
            ObjectEntryCode = new byte[40];
        }
        public void SetExpiryDate(DateTime DateToSet)
        {
            DateTime startDate = new DateTime(2024, 1, 1, 0, 0, 0);
            // Counts whole quarter hours since the fixed start date, truncated toward zero. For
            // example, a date exactly one day later gives 1440 / 15 = 96, stored below as {0x60,
            // 0x00, 0x00}.
            Int64 timeFromStartToSet = (Int64)((DateToSet - startDate).TotalMinutes / 15);
            // Stored little-endian in 24 bits. The byte casts drop any higher bits, and a date
            // before the start stores the low bytes of a negative count.
            TimeToExpiry[0] = (byte)(timeFromStartToSet);
            TimeToExpiry[1] = (byte)(timeFromStartToSet >> 8);
            TimeToExpiry[2] = (byte)(timeFromStartToSet >> 16);
        }
        public void SetBrirazoAutorization( byte[] GivenAutorization)
        {
            // Only the first three bytes are copied; any longer array is accepted and its
            // remaining bytes are ignored.
            if (GivenAutorization.Length < 3)
            {
                throw new ArgumentException("Array must contain 3 or more elements.");
            }
            this.Brirazo_autorization[0] = GivenAutorization[0];
            this.Brirazo_autorization[1] = GivenAutorization[1];
            this.Brirazo_autorization[2] = GivenAutorization[2];
        }

        public void SetInstallerAutorization( byte[] GivenAutorization)
        {
            if (GivenAutorization.Length < 3)
            {
                throw new ArgumentException("Array must contain 3 or more elements.");
            }
            this.Installer_autorization[0] = GivenAutorization[0];
            this.Installer_autorization[1] = GivenAutorization[1];
            this.Installer_autorization[2] = GivenAutorization[2];
        }

        public void SetObjectEntryCodes(ObservableCollection<Selected_object_entry_item> SourceOfCodes, byte[] Tid)
        {
            // Block layout: bytes 0-7 are TID bytes 4-11, bytes 8-9 are the object number
            // little-endian, byte 10 is the entry number, and bytes 11-15 are the constants set
            // below.
            byte[] _iv_data = new byte[16];
            Array.Copy(Tid, 4, _iv_data, 0, 8);

            byte[] _iv = Crypto_logic.GenerateIvFromSeed(new byte[1], 1);
            byte[] encryptedToken;

            // SetKey replaces the first argument before any encryption runs, so each item is
            // encrypted under its own object key.
            Crypto_logic cryptoManager = new Crypto_logic(_iv, _iv);

            _iv_data[11] = 0xAF;
            _iv_data[12] = 0xBE;
            _iv_data[13] = 0xCD;
            _iv_data[14] = 0xDC;
            _iv_data[15] = 0xEB;

            // Each slot is 5 bytes, so the 40-byte table holds 8 slots. The loop runs until both
            // items and slots are used up, so SourceOfCodes must hold at most 8 items.
            for (int i = 0, j=0; (i < SourceOfCodes.Count) || ( j < 40 ); i++, j += 5)
            {
                if (i < SourceOfCodes.Count)
                {
                    byte[] encryptionKey = Common_functions.HexStringToBytes(SourceOfCodes[i].Object_item.ObjectKey);
                    cryptoManager.SetKey(encryptionKey);
                    _iv_data[8] = (byte)(SourceOfCodes[i].Object_item.Number);
                    _iv_data[9] = (byte)(SourceOfCodes[i].Object_item.Number >> 8);
                    // Entry_number must parse to 0-255, or Byte.Parse throws and leaves the table
                    // partly written.
                    _iv_data[10] = Byte.Parse(SourceOfCodes[i].Entry_number);
                    encryptedToken = cryptoManager.EncryptNoPadding(_iv_data);
                    ObjectEntryCode[j] = (byte)(SourceOfCodes[i].Object_item.Number);
                    ObjectEntryCode[j + 1] = (byte)(SourceOfCodes[i].Object_item.Number>>8);
                    // A slot is the 2-byte object number followed by the last 3 bytes of the
                    // cipher block.
                    Array.Copy(encryptedToken, encryptedToken.Length - 3, ObjectEntryCode, 2 + j, 3);
                }
                else
                {
                    // Slots with no item are filled entirely with 0xFF.
                    ObjectEntryCode[j] = 0xFF;
                    ObjectEntryCode[j + 1] = 0xFF;
                    Array.Copy(new byte[3] { 0xFF, 0xFF, 0xFF }, 0, ObjectEntryCode, 2 + j, 3);
                }
            }
        }

        public void SetDescription( string GivenDescription)
        {
            // Each char keeps only its low 8 bits. Text is cut at 24 characters, and bytes past a
            // shorter string keep their previous values.
            for (int i = 0; (i < Description.Length) && (i < GivenDescription.Length); i++)
            {
                Description[i] = (byte)GivenDescription[i];
            }
        }
    }//end of RFID_tagToBurn_image clas definuition



    
}//end of namespace
