/*
 * Unpacks the four soft-descriptor registers by position into named fields; MainForm reads them
 * right after the device descriptor and passes the result to the chart.
 */
namespace OvenMonitor.Registers
{
    /// <summary>
    /// The oven's soft descriptor, holding registers 16-19 in ChartControl.CatSoftDesc order.
    /// </summary>
    public class SoftDescriptor
    {
        public const ushort FIRST_REGISTER = 16;
        public const ushort REGISTER_COUNT = 4;

        public ushort regMapRevision;
        public ushort type;
        public ushort id;
        public ushort revision;

        public SoftDescriptor(ushort[] aRegisters)
        {
            regMapRevision = aRegisters[0];
            type = aRegisters[1];
            id = aRegisters[2];
            revision = aRegisters[3];
        }
    }
}
