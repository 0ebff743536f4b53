namespace Modbus
{
    /// <summary>
    /// One request and its reply, as handed from a ModbusClient to its ModbusConnection and back.
    /// </summary>
    public class ModbusTransaction
    {
        public byte[]                    txBuf_            = new byte[256];         // Request frame, checksum included
        public byte[]                    rxBuf_            = new byte[256];         // Reply frame, checksum included
        public int                       txCount_          = 0;                     // Bytes to send from txBuf_
        public int                       rxCount_          = 0;                     // Bytes received in rxBuf_
        public ModbusClient              sender_           = null;                  // Client to hand the reply to
        public TransactionInfo           info_;                                     // Id and reply state
    }

    /// <summary>
    /// A value type, so the event args keep the state as it was when they were raised.
    /// </summary>
    public struct TransactionInfo
    {
        public uint                      Id_;                                       // Unique Id from the connection
        public ServerReply               reply_;                                    // NONE until a reply with a good checksum came
        public ServerException           serverException_;
        public byte                      exceptionCode_;                            // Code byte of an exception reply
    }

    /// <summary>
    /// Byte positions in an exception reply: address, function | 0x80, exception code.
    /// </summary>
    public enum ExceptionByteIndex : int
    {
        E_FUNCTION = 1,
        E_CODE = 2
    }

    public class ObjectList : System.Collections.Generic.List<ModbusObjectIdent>
    {
    }
}
