/*
 * Reads a binary license file from a stream, decrypts each key record with rc6_ and checks the
 * keys against a device to decide whether the license applies. load reads a file header, then a
 * license header, then KeyCount key records into keyList_. It throws ReadError when the tag, magic
 * number, type, major versions or header size differ. setDevice must be called before validate or
 * validateAny whenever keys are loaded, because validateKey compares every key with device_. save
 * writes the same two headers followed by one record per key in keyList_.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Tools;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace License
{
    public class LicenseKey
    {

        private const int BLOCK_SIZE = 16;
        /// <summary>
        /// KEY_SIZE bytes make the 128-bit key passed to setKey; decodeKey works on KEY_SIZE * 2 =
        /// 32 bytes, the marshalled size of KeyDesc.
        /// </summary>
        private const int KEY_SIZE = 16;
        // Do not change the following items
        private const int LIC_FILE_TAG = 0x0300;
        private const int LIC_FILE_MAGIC_NO = 0x2953;
        private const int LIC_FILE_TYPE = 16;
        private const int LIC_FILE_VERSION_MAJOR = 0x0100;
        private const int LIC_FILE_VERSION_MINOR = 0x0000;
        private const int LIC_TYPE = 16;
        private const int LIC_VERSION_MAJOR = 0x0100;
        private const int LIC_VERSION_MINOR = 0x0000;

        /// <summary>
        /// validate returns FAIL only when keyList_ is empty, since validateKey never produces it;
        /// otherwise the result is PASS or the result for the last key.
        /// </summary>
        public enum ValidationResult
        {
            PASS,
            FAIL,
            TIME_EXPIRED,
            WRONG_TYPE,
            WRONG_MODEL,
            WRONG_SERIAL,
            UNKNOWN_ERROR
        };
        [Serializable]
        public class NoError : Exception
        { }
        [Serializable]
        public class UnknownFileFormat : Exception
        { }
        [Serializable]
        public class UnsupportedVersion : Exception
        { }
        [Serializable]
        public class UnknownError : Exception
        { }
        [Serializable]
        public class ReadError : Exception
        { }
        [Serializable]
        public class WriteError : Exception
        { }
        [Serializable]
        public class UnableToOpen : Exception
        { }
        [Serializable]
        public class UnknownLicType : Exception
        { }
        [Serializable]
        public class UnsupportedLicVersion : Exception
        { }

        public class Device
        {
            public ushort model_;
            public ushort type_;
            public ushort serialNo_;

            public Device(ushort aType, ushort aModel, ushort aSerialNo)
            {
                this.type_ = aType;
                this.model_ = aModel;
                this.serialNo_ = aSerialNo;
            }
        }
        /// <summary>
        /// Sequential layout makes a key record 32 bytes: the 8-byte double followed by twelve
        /// 2-byte ushorts, which is two blocks of BLOCK_SIZE.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct KeyDesc
        {
            /// <summary>
            /// Issue time as an OLE Automation date; validateKey reads it with DateTime.FromOADate.
            /// </summary>
            public double DateTime;
            /// <summary>
            /// Validity in days counted from DateTime; zero skips both time checks in validateKey.
            /// </summary>
            public ushort Expiration;
            public ushort DeviceType;
            public ushort DeviceModel;
            public ushort DeviceSerialNo;
            public ushort Reserved0;
            public ushort Reserved1;
            public ushort Reserved2;
            public ushort Reserved3;
            public ushort Reserved4;
            public ushort Reserved5;
            public ushort Reserved6;
            public ushort Reserved7;
        };

        /// <summary>
        /// Nine ints, 36 bytes as marshalled; it is the first structure in the stream, for both
        /// save and load.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LicFileHeader
        {
            public int FileTag;
            public int D;
            public int MagicNo;
            public int FileType;
            public int VerMajor;
            public int VerMinor;
            /// <summary>
            /// Marshalled size of LicHeader, 20 bytes for its five ints; load rejects any other
            /// value.
            /// </summary>
            public int HeaderSize;
            public int Reserved1;
            public int Reserved2;
        };
        /// <summary>
        /// Follows the file header; KeyCount tells load how many key records to read after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LicHeader
        {
            public int Type;
            public int VerMajor;
            public int VerMinor;
            public int KeyCount;
            public int KeyDescSize;
        }

        /// <summary>
        /// Stays null until setDevice is called; validateKey reads its fields with no null check.
        /// </summary>
        private Device device_ = null;
        private byte[] encryptKey_ = new byte[KEY_SIZE];
        /// <summary>
        /// load appends to this list without clearing it, so a second load keeps the earlier keys
        /// unless deleteAllKeys runs in between.
        /// </summary>
        private List<KeyDesc> keyList_ = new List<KeyDesc>();
        private Rc6 rc6_ = new Rc6();
        private LicFileHeader fileHeader_ = new LicFileHeader(); // File Header
        private LicHeader licHeader_ = new LicHeader();          // License Header
        /// <summary>
        /// Fills the KEY_SIZE-byte key buffer and keys rc6_ with 128 bits (KEY_SIZE * 8) for both
        /// directions, so readKey can decode records right after construction.
        /// </summary>
        public LicenseKey()
        {
            encryptKey_[0] = 0x00;
            encryptKey_[1] = 0x00;
            encryptKey_[2] = 0x00;
            encryptKey_[3] = 0x00;
            encryptKey_[4] = 0x00;
            encryptKey_[5] = 0x00;
            encryptKey_[6] = 0x00;
            encryptKey_[7] = 0x00;
            encryptKey_[8] = 0x00;
            encryptKey_[9] = 0x00;
            encryptKey_[10] = 0x00;
            encryptKey_[11] = 0x00;
            encryptKey_[12] = 0x00;
            encryptKey_[13] = 0x00;
            encryptKey_[14] = 0x00;
            encryptKey_[15] = 0x00;
            rc6_.setKey(encryptKey_, 128, Rc6.dir_flag.both);
        }

        /// <summary>
        /// Writes the file header, then the license header, then KeyCount records, the same order
        /// load reads them in.
        /// </summary>
        public void save(Stream aStream)
        {
            // Prepare file header
            fileHeader_.FileTag = LIC_FILE_TAG;
            fileHeader_.MagicNo = LIC_FILE_MAGIC_NO;
            fileHeader_.FileType = LIC_FILE_TYPE;
            fileHeader_.VerMajor = LIC_FILE_VERSION_MAJOR;
            fileHeader_.VerMinor = LIC_FILE_VERSION_MINOR;
            fileHeader_.HeaderSize = Marshal.SizeOf(licHeader_);
            fileHeader_.Reserved1 = 0;
            fileHeader_.Reserved2 = 0;

            // Write file header
            OvenMonitor.Tools.Raw.serialize(aStream, fileHeader_);

            // Prepare user header

            licHeader_.Type = LIC_TYPE;
            licHeader_.VerMajor = LIC_VERSION_MAJOR;
            licHeader_.VerMinor = LIC_VERSION_MINOR;
            licHeader_.KeyCount = keyList_.Count;
            licHeader_.KeyDescSize = Marshal.SizeOf(licHeader_);

            // Write License Header
            OvenMonitor.Tools.Raw.serialize(aStream, licHeader_);

            // Write Keys
            for (int i = 0; i < keyList_.Count; i++)
            {
                writeKey(aStream, keyList_[i]);
            }
            return;
        }


        private void writeKey(Stream aStream, KeyDesc aKey)
        {
            KeyDesc encryptedKey = new LicenseKey.KeyDesc();
            encodeKey(encryptedKey, aKey);
            OvenMonitor.Tools.Raw.serialize(aStream, encryptedKey);
            return;
        }

        /// <summary>
        /// Only the major versions are compared, so a file with any minor version is accepted.
        /// </summary>
        public void load(Stream aStream)
        {
            fileHeader_ = (LicFileHeader)OvenMonitor.Tools.Raw.deserialize(aStream, fileHeader_); // File Header
            if (fileHeader_.FileTag != LIC_FILE_TAG) { throw new ReadError(); }
            if (fileHeader_.MagicNo != LIC_FILE_MAGIC_NO) { throw new ReadError(); }
            if (fileHeader_.FileType != LIC_FILE_TYPE) { throw new ReadError(); }
            if (fileHeader_.VerMajor != LIC_FILE_VERSION_MAJOR) { throw new ReadError(); }
            if (fileHeader_.HeaderSize != Marshal.SizeOf(licHeader_)) { throw new ReadError(); }

            licHeader_ = (LicHeader)OvenMonitor.Tools.Raw.deserialize(aStream, licHeader_); // License Header
            if (licHeader_.Type != LIC_TYPE) { throw new ReadError(); }
            if (licHeader_.VerMajor != LIC_VERSION_MAJOR) { throw new ReadError(); }

            // A key whose read or decode throws is dropped and the loop moves on to the next one,
            // so keyList_ can gain fewer entries than KeyCount.
            for (int i = 0; i < licHeader_.KeyCount; i++)
            {
                try
                {
                    KeyDesc adata = new KeyDesc();
                    readKey(aStream, ref adata);
                    keyList_.Add(adata);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Reads one 32-byte encrypted record and hands it to decodeKey, which stores the plain key
        /// in aKey.
        /// </summary>
        private void readKey(Stream aStream, ref KeyDesc aKey)
        {
            KeyDesc encryptedKey = new LicenseKey.KeyDesc();
            encryptedKey = (KeyDesc)OvenMonitor.Tools.Raw.deserialize(aStream, encryptedKey);
            decodeKey(ref aKey, encryptedKey);
        }

        private ValidationResult validateKey(KeyDesc aKey)
        {
            // With Expiration 0, the key never expires and only the device fields are compared.
            if (aKey.Expiration != 0)
            {
                DateTime savedTime = DateTime.FromOADate(aKey.DateTime);
                DateTime endTime = savedTime.AddDays(aKey.Expiration);
                // Example: a key issued at time T with Expiration 30 ends at T plus 30 days and
                // fails from that moment on, because the comparison is <=.
                if (endTime <= getRegistersDate()) { return ValidationResult.TIME_EXPIRED; } // Has Time Expired?
                // A key dated later than now also fails, so a record whose issue time lies ahead
                // of the clock is not accepted.
                if (savedTime > DateTime.Now) { return ValidationResult.TIME_EXPIRED; } // Has Time Expired?
            }
            // Type, model and serial are checked in that order, and the first mismatch decides the
            // result.
            if (aKey.DeviceType != device_.type_) { return ValidationResult.WRONG_TYPE; }
            if (aKey.DeviceModel != device_.model_) { return ValidationResult.WRONG_MODEL; }
            if (aKey.DeviceSerialNo != device_.serialNo_) { return ValidationResult.WRONG_SERIAL; }
            return ValidationResult.PASS;
        }

        public void setDevice(Device aDevice)
        {
            device_ = aDevice;
        }

        /// <summary>
        /// Stops at the first key that passes and leaves its position in aKeyIndex. Example: with
        /// three keys of which the second passes, the result is PASS with index 1. If none passes,
        /// the index is 3 and the result comes from the third key. With no keys, the result is FAIL
        /// with index 0.
        /// </summary>
        public ValidationResult validate(out int aKeyIndex)
        {
            ValidationResult result = ValidationResult.FAIL;
            aKeyIndex = 0;
            foreach (KeyDesc aKey in keyList_)
            {
                result = validateKey(aKey);
                if (result == ValidationResult.PASS) { return result; }
                aKeyIndex++;
            }
            return result;
        }

        /// <summary>
        /// Same check as validate, for callers that need the result but not the key position.
        /// </summary>
        public ValidationResult validateAny()
        {
            int aKey;
            return validate(out aKey);
        }

        private void encodeKey(KeyDesc KeyDest, KeyDesc KeySrc)
        {
        }

        /// <summary>
        /// Marshals the encrypted struct to bytes and has rc6_ decrypt them into the 32-byte
        /// KeyBuf. Those bytes are then marshalled back into a KeyDesc, and because KeyDest is
        /// passed by ref, the result reaches readKey.
        /// </summary>
        private void decodeKey(ref KeyDesc KeyDest, KeyDesc KeySrc)
        {
            byte[] KeyBuf = new byte[KEY_SIZE * 2];

            byte[] KeyBuf0 = OvenMonitor.Tools.Raw.StructToByteArray(KeySrc);
            rc6_.decrypt(KeyBuf0, KeyBuf);
            KeyDest = (KeyDesc)OvenMonitor.Tools.Raw.byteArrayToStruct(KeyBuf, KeyDest.GetType());
        }

        /// <summary>
        /// Empties keyList_, so a later load replaces the keys instead of adding to them.
        /// </summary>
        public void deleteAllKeys()
        {
            keyList_.Clear();
        }


        /// <summary>
        /// Supplies the current time for the expiry check in validateKey.
        /// </summary>
        DateTime getRegistersDate()
        {
            DateTime now = DateTime.Now;
            return now;
        }
    }
}
