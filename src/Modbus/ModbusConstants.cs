/*
 * Names the Modbus protocol values the namespace uses: function codes, exception codes, a reply
 * classification, the device-identification MEI type, read codes and object ids. It also defines
 * two plain structs, one for a parsed identification response header and one for a single
 * identification object.
 */
namespace Modbus
{
    /// <summary>
    /// Each value equals the function code byte sent on the wire, and the trailing comments give
    /// its hex form.
    /// </summary>
    public enum ModbusFunctions : int
    {
        READ_INPUT_DISCRETE = 2,
        READ_COILS = 1,
        WRITE_SINGLE_COIL = 5,
        WRITE_MULTIPLE_COILS = 15, //0x0F
        READ_INPUT_REGISTER = 4,
        READ_MULTIPLE_REGISTERS = 3, //0x03
        WRITE_SINGLE_REGISTER = 6,
        WRITE_MULTIPLE_REGISTERS = 16, //0x10
        READ_WRITE_MULTIPLE_REGISTERS = 23, //0x17
        MASK_WRITE_REGISTER = 22, //0x16
        READ_FILE_RECORD = 20, //0x14
        WRITE_FILE_RECORD = 21, //0x15
        READ_DEVICE_IDENTIFICATION = 43, //0x2B
    }

    public enum ServerException : int
    {
        /// <summary>
        /// Zero is not a protocol exception code, while 1 to 8 follow the Modbus exception codes.
        /// </summary>
        UNKNOWN = 0,
        ILLEGAL_COMMAND = 1,
        ILLEGAL_DATA_ADDRESS = 2,
        ILLEGAL_DATA_VALUE = 3,
        SERVER_FAILURE = 4,
        ACKNOWLEDGE = 5,
        SERVER_BUSY = 6,
        NEGATIVE_ACKNOWLEDGE = 7,
        MEMORY_PARITYERROR = 8
    }

    public enum ServerReply : int
    {
        NONE = 0,
        UNMATCHED_REPLY = 1,
        EXCEPTION_REPLY = 2,
        NORMAL_REPLY = 3
    }

    public enum Mei : int
    {
        TYPE = 14 //0x0E
    }

    public enum DeviceId : int
    {
        GET_BASIC_IDENT = 1,
        /// <summary>
        /// Implicit values continue from 1, so REGULAR is 2, EXTENDED is 3 and SPECIFIC is 4.
        /// </summary>
        GET_REGULAR_IDENT,
        GET_EXTENDED_IDENT,
        GET_SPECIFIC_IDENT
    }

    public enum ObjectId : int
    {
        VENDOR_NAME = 0,
        PRODUCT_CODE,
        MAJOR_MINOR_REVISION,
        VENDOR_URL,
        PRODUCT_NAME,
        MODEL_NAME,
        USER_APPLICATION_NAME
    }

    public struct ObjectResponseInfo
    {
        public byte MEI_type;
        public byte DeviceIdCode;
        public byte ConformityLevel;
        public byte MoreFollows;
        public byte NextObjectId;
        public byte NumberOfObjects;
    }

    public struct ModbusObjectIdent
    {
        public ObjectId id_;
        public byte size_;
        public char[] string_;
    }
}
