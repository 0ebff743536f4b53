/*
 * Unpacks the sixteen holding registers of the device-descriptor reply into named fields, one
 * register each, by position. MainForm uses type, model and serialNo for the licence check.
 */
namespace OvenMonitor.Registers
{
    /// <summary>
    /// The oven's device descriptor, holding registers 0-15, one register a field in
    /// ChartControl.CatDeviceDesc order.
    /// </summary>
    public class DeviceDescriptor
    {
        public const ushort FIRST_REGISTER = 0;
        /// <summary>
        /// MainForm requests this many registers, and the constructor indexes 0 to 15, so an array
        /// shorter than sixteen throws IndexOutOfRangeException.
        /// </summary>
        public const ushort REGISTER_COUNT = 16;

        public ushort vendorId;
        public ushort factoryId;
        public ushort type;
        public ushort model;
        public ushort version;
        public ushort revision;
        public ushort serialNo;
        public ushort pcbId;
        public ushort pcbRevision;
        public ushort pcbAssembly;
        public ushort pcbSerialNo;
        public ushort cpuId;
        public ushort cpuSpeed;
        public ushort bootRevision;
        public ushort date0;
        public ushort date1;

        /// <summary>
        /// Positions are fixed: index 6 is always serialNo, whatever the register map revision.
        /// </summary>
        public DeviceDescriptor(ushort[] aRegisters)
        {
            vendorId = aRegisters[0];
            factoryId = aRegisters[1];
            type = aRegisters[2];
            model = aRegisters[3];
            version = aRegisters[4];
            revision = aRegisters[5];
            serialNo = aRegisters[6];
            pcbId = aRegisters[7];
            pcbRevision = aRegisters[8];
            pcbAssembly = aRegisters[9];
            pcbSerialNo = aRegisters[10];
            cpuId = aRegisters[11];
            cpuSpeed = aRegisters[12];
            bootRevision = aRegisters[13];
            date0 = aRegisters[14];
            date1 = aRegisters[15];
        }
    }
}
