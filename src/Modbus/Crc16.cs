namespace Modbus
{
    /// <summary>
    /// CRC-16/Modbus (polynomial 0xA001 reflected, initial value 0xFFFF) held byte-swapped: its
    /// high byte is the low byte of the standard CRC, the one sent first on the line. For
    /// 01 03 00 00 00 01 the standard CRC is 0x0A84 and this holds 0x840A. Over a whole frame,
    /// checksum included, it is 0.
    /// </summary>
    public class Crc16
    {
        private ushort                   value_            = 0xFFFF;

        public Crc16(byte[] aBuffer, int aCount)
        {
            for (int i = 0; i < aCount; i++)
            {
                value_ ^= aBuffer[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    value_ = (ushort)(((value_ & 1) != 0) ? ((value_ >> 1) ^ 0xA001) : (value_ >> 1));
                }
            }
            value_ = (ushort)((value_ << 8) | (value_ >> 8));                       // Low byte first on the line
        }

        public static explicit operator uint(Crc16 aCrc)
        {
            return aCrc.value_;
        }
    }
}
