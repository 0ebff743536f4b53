/*
 * Plots oven temperature channels against time as a Windows Forms control, keeping a Celsius and a
 * Fahrenheit copy of every series and binding one list or the other to the chart according to the
 * chosen unit. Samples enter through addData and addValue, which append the raw value to CSeries
 * and the converted value to FSeries, so createSeries must run before any data arrives. The
 * toolbar, mouse handlers and the nested ScaleView change the axis ranges, zoom, grid and a
 * readout cursor, and report changes through the public events. The nested Filex writes and reads
 * a binary profile file made of fixed-size headers followed by per-channel samples, while Exceler
 * writes the same samples to a spreadsheet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using OvenMonitor.Tools;
using OvenMonitor.Registers;
using Color = System.Drawing.Color;


namespace OvenMonitor
{
    public class ChartControl : UserControl
    {
		/// <summary>
		/// Fixed width, in bytes, of each text field in the binary profile. The arrays start
		/// zeroed, so a shorter string is padded with zero bytes, which OpenProfile trims off the
		/// channel names.
		/// </summary>
		const int FILE_STRING_SIZE = 64;
		const int FILE_STRING_DESC_SIZE = 256;
		const int CAT_DESCRIPTION_SIZE = FILE_STRING_SIZE / 2;
		

		/// <summary>
		/// A fixed-length block stored inside ProfileDescription. The file has no field tags, so
		/// save and read must list the fields in the same order, and any change of order or width
		/// changes the file format.
		/// </summary>
		public class WorkDescription
		{
			public byte[] Name = new byte[FILE_STRING_SIZE];
			public byte[] Descriptor = new byte[FILE_STRING_DESC_SIZE];
			public byte[] BoardId = new byte[FILE_STRING_SIZE];
			public byte[] TxtReserved0 = new byte[FILE_STRING_SIZE];
			public byte[] TxtReserved1 = new byte[FILE_STRING_SIZE];
			public byte[] TxtReserved2 = new byte[FILE_STRING_SIZE];
			public byte[] TxtReserved3 = new byte[FILE_STRING_SIZE];
			/// <summary>
			/// The reserved ints start at nonzero defaults and are written out as they stand unless
			/// read has replaced them.
			/// </summary>
			public int Reserved0 = 1;
			public int Reserved1 = 2;
			public int Reserved2 = 3;
			public int Reserved3 = 4;

			/// <summary>
			/// Byte length reported for this block; it feeds ProfileDescription.size and from there
			/// ProfileHeader.size, which createProfileHeader uses as part of the program-section
			/// offset and SaveProfile stores as ProfileHeaderSize.
			/// </summary>
			public static int size()
			{
				return FILE_STRING_SIZE * 6 + FILE_STRING_DESC_SIZE + 4 * 4;
			}
			public void save(System.IO.Stream aStream)
			{
				aStream.Write(Name, 0, FILE_STRING_SIZE);
				aStream.Write(Descriptor, 0, FILE_STRING_DESC_SIZE);
				aStream.Write(BoardId, 0, FILE_STRING_SIZE);
				aStream.Write(TxtReserved0, 0, FILE_STRING_SIZE);
				aStream.Write(TxtReserved1, 0, FILE_STRING_SIZE);
				aStream.Write(TxtReserved2, 0, FILE_STRING_SIZE);
				aStream.Write(TxtReserved3, 0, FILE_STRING_SIZE);
				Raw.serialize(aStream, Reserved0);
				Raw.serialize(aStream, Reserved1);
				Raw.serialize(aStream, Reserved2);
				Raw.serialize(aStream, Reserved3);
			}

			/// <summary>
			/// Fills the existing arrays in place and then replaces each int, in exactly the order
			/// save wrote them; the current field value is passed to Raw.deserialize and the result
			/// is cast back to the field's type.
			/// </summary>
			public void read(System.IO.Stream aStream)
			{
				aStream.Read(Name, 0, FILE_STRING_SIZE);
				aStream.Read(Descriptor, 0, FILE_STRING_DESC_SIZE);
				aStream.Read(BoardId, 0, FILE_STRING_SIZE);
				aStream.Read(TxtReserved0, 0, FILE_STRING_SIZE);
				aStream.Read(TxtReserved1, 0, FILE_STRING_SIZE);
				aStream.Read(TxtReserved2, 0, FILE_STRING_SIZE);
				aStream.Read(TxtReserved3, 0, FILE_STRING_SIZE);
				Reserved0 = (int)Raw.deserialize(aStream, Reserved0);
				Reserved1 = (int)Raw.deserialize(aStream, Reserved1);
				Reserved2 = (int)Raw.deserialize(aStream, Reserved2);
				Reserved3 = (int)Raw.deserialize(aStream, Reserved3);
			}
		}

		public class ArchHeader
		{
			public UInt16 Type;
			public UInt16 Version;
			public UInt16 Interval;
			public UInt16 TimeLimit;
			public byte[] Reserved = new byte[8];
		};

		/// <summary>
		/// A 64-byte name, a 4-byte Id and eight single-byte fields, so size() gives 64 + 4 + 8 =
		/// 76 bytes. As with the other blocks, save and read must keep the same field order.
		/// </summary>
		public class PreheatDescription
		{
			public byte[] Name = new byte[FILE_STRING_SIZE];
			public uint Id;
			public byte Enabled;
			public byte FirstChannelIndex;
			public byte ChannelCount;
			public byte Reserved0 = 11;
			public byte Reserved1;
			public byte Reserved2;
			public byte Reserved3;
			public byte Reserved4 = 44;

			public static int size()
			{
				return FILE_STRING_SIZE + 4 + 5 * 1 + 3 * 1;
			}
			public void save(System.IO.Stream aStream)
			{
				aStream.Write(Name, 0, FILE_STRING_SIZE);
				Raw.serialize(aStream, Id);
				Raw.serialize(aStream, Enabled);
				Raw.serialize(aStream, FirstChannelIndex);
				Raw.serialize(aStream, ChannelCount);
				Raw.serialize(aStream, Reserved0);
				Raw.serialize(aStream, Reserved1);
				Raw.serialize(aStream, Reserved2);
				Raw.serialize(aStream, Reserved3);
				Raw.serialize(aStream, Reserved4);

			}
			public void read(System.IO.Stream aStream)
			{
				aStream.Read(Name, 0, FILE_STRING_SIZE);
				Id = (uint)Raw.deserialize(aStream, Id);
				Enabled = (byte)Raw.deserialize(aStream, Enabled);
				FirstChannelIndex = (byte)Raw.deserialize(aStream, FirstChannelIndex);
				ChannelCount = (byte)Raw.deserialize(aStream, ChannelCount);
				Reserved0 = (byte)Raw.deserialize(aStream, Reserved0);
				Reserved1 = (byte)Raw.deserialize(aStream, Reserved1);
				Reserved2 = (byte)Raw.deserialize(aStream, Reserved2);
				Reserved3 = (byte)Raw.deserialize(aStream, Reserved3);
				Reserved4 = (byte)Raw.deserialize(aStream, Reserved4);
			}
		}

        /// <summary>
        /// Written and read as one struct through Raw.serialize, and measured with Marshal.SizeOf
        /// in ProfileDescription.size (16 ushort fields, 32 bytes), so the declaration order of the
        /// fields is their order in the file.
        /// </summary>
        public struct CatDeviceDesc
        {
            public ushort    VendorId;
	        public ushort    FactoryId;
	        public ushort    Type;
	        public ushort    Model;
	        public ushort    Version;
	        public ushort    Revision;
	        public ushort    SerialNo;
	        public ushort    PcbId;
	        public ushort    PcbRevision;
	        public ushort    PcbAssembly;
	        public ushort    PcbSerialNo;
	        public ushort    CpuId;
	        public ushort    CpuSpeed;
	        public ushort    BootRevision;
	        public ushort    Date0;
	        public ushort    Date1;
        };
        /// <summary>
        /// Also handled as a whole struct; its four ushort fields give 8 bytes through
        /// Marshal.SizeOf.
        /// </summary>
        public struct CatSoftDesc
        {
	        public ushort	RegMapRevision;
	        public ushort		Type;
	        public ushort	    Id;
	        public ushort	    Revision; 
        };

		/// <summary>
		/// Describes one recording. When a file is opened, its ChannelCount tells OpenProfile how
		/// many channel descriptions and data blocks follow the headers.
		/// </summary>
		public class ProfileDescription
		{
			public byte[] Name = new byte[FILE_STRING_SIZE];
			public byte[] Descriptor = new byte[FILE_STRING_DESC_SIZE];
			/// <summary>
			/// Kept in the file as an OLE Automation date double (ToOADate on save, FromOADate on
			/// read).
			/// </summary>
			public DateTime DateTime_;
			public int UserValid;
			public int UserId;
			public int Reserved0;
			public byte[] UserName = new byte[FILE_STRING_SIZE];
			public CatDeviceDesc DeviceDesc = new CatDeviceDesc();
			public CatSoftDesc DeviceSoft = new CatSoftDesc();
			public WorkDescription WorkDesc = new WorkDescription();
			public PreheatDescription PrhtDesc = new PreheatDescription();
			public int ChannelCount = 4;
			public int ScaleUnit = 0;
			public int ProgramValid = 0;
			public int ModeNo = 0;
			public int ProgramNo;
			public int Padding;

			/// <summary>
			/// Sums the two 64-byte strings (Name, UserName), the 256-byte descriptor, the 8-byte
			/// date and the nine ints (UserValid, UserId, Reserved0, ChannelCount, ScaleUnit,
			/// ProgramValid, ModeNo, ProgramNo, Padding = 36 bytes), then adds the marshaled sizes
			/// of the two structs and the sizes of the two nested blocks.
			/// </summary>
			public static int size()
			{
				int deviceDescSize = Marshal.SizeOf(new CatDeviceDesc());
				int softDescSize = Marshal.SizeOf(new CatSoftDesc());
				return FILE_STRING_SIZE * 2 + FILE_STRING_DESC_SIZE + sizeof(double) + 9 * 4 + deviceDescSize + softDescSize + WorkDescription.size() + PreheatDescription.size();
			}
			/// <summary>
			/// The order of the writes here is the layout of the record; read below must follow it
			/// step for step.
			/// </summary>
			public void save(System.IO.Stream aStream)
			{
				aStream.Write(Name, 0, FILE_STRING_SIZE);
				aStream.Write(Descriptor, 0, FILE_STRING_DESC_SIZE);
				double date_time = DateTime_.ToOADate();
				Raw.serialize(aStream, date_time);
				Raw.serialize(aStream, UserValid);
				Raw.serialize(aStream, UserId);
				Raw.serialize(aStream, Reserved0);
				aStream.Write(UserName, 0, FILE_STRING_SIZE);
				Raw.serialize(aStream, DeviceDesc);
				Raw.serialize(aStream, DeviceSoft);
				WorkDesc.save(aStream);
				PrhtDesc.save(aStream);
				Raw.serialize(aStream, ChannelCount);
				Raw.serialize(aStream, ScaleUnit);
				Raw.serialize(aStream, ProgramValid);
				Raw.serialize(aStream, ModeNo);
				Raw.serialize(aStream, ProgramNo);
				Raw.serialize(aStream, Padding);
			}
			/// <summary>
			/// Mirrors save. The nested WorkDesc and PrhtDesc are read into the objects already
			/// held, while the two structs are replaced whole.
			/// </summary>
			public void read(System.IO.Stream aStream)
			{
				aStream.Read(Name, 0, FILE_STRING_SIZE);
				aStream.Read(Descriptor, 0, FILE_STRING_DESC_SIZE);
				double date_time = 0;
				date_time = (double)Raw.deserialize(aStream, date_time);
				DateTime_ = DateTime.FromOADate(date_time);
				UserValid = (int)Raw.deserialize(aStream, UserValid);
				UserId = (int)Raw.deserialize(aStream, UserId);
				Reserved0 = (int)Raw.deserialize(aStream, Reserved0);
				aStream.Read(UserName, 0, FILE_STRING_SIZE);
				DeviceDesc = (CatDeviceDesc)Raw.deserialize(aStream, DeviceDesc);
				DeviceSoft = (CatSoftDesc)Raw.deserialize(aStream, DeviceSoft);
				WorkDesc.read(aStream);
				PrhtDesc.read(aStream);
				ChannelCount = (int)Raw.deserialize(aStream, ChannelCount);
				ScaleUnit = (int)Raw.deserialize(aStream, ScaleUnit);
				ProgramValid = (int)Raw.deserialize(aStream, ProgramValid);
				ModeNo = (int)Raw.deserialize(aStream, ModeNo);
				ProgramNo = (int)Raw.deserialize(aStream, ProgramNo);
				Padding = (int)Raw.deserialize(aStream, Padding);
			}
		}

        /// <summary>
        /// Follows the file header: four leading ints, the profile descriptor, then eight ints of
        /// section positions and sizes. OpenProfile reads the sections one after another and does
        /// not seek to these positions.
        /// </summary>
        public class ProfileHeader
        {
            public Int32 Type;
            public Int32 VerMajor;
            public Int32 VerMinor;
			public Int32 Padding;

            public ProfileDescription ProfileDescriptor = new ProfileDescription();

            public Int32 ProgramPosition;
            public Int32 ProgramSize;

            public Int32 DescriptorPosition;
            public Int32 DescriptorSize;
            public Int32 Reserved1;
            public Int32 Reserved2;

            public Int32 DataPosition;
            public Int32 DataSize;


            /// <summary>
            /// Twelve ints (48 bytes) plus ProfileDescription.size().
            /// </summary>
            public static int size()
            {
                return ProfileDescription.size() + 12 * 4 ;
            }
            /// <summary>
            /// Field order here must match read below, since the file holds the values back to
            /// back.
            /// </summary>
            public void save(System.IO.Stream aStream)
            {
                Raw.serialize(aStream, Type);
                Raw.serialize(aStream, VerMajor);
                Raw.serialize(aStream, VerMinor);
				Raw.serialize(aStream, Padding);

				ProfileDescriptor.save(aStream);

                Raw.serialize(aStream, ProgramPosition);
                Raw.serialize(aStream, ProgramSize);
                Raw.serialize(aStream, DescriptorPosition);
                Raw.serialize(aStream, DescriptorSize);
                Raw.serialize(aStream, Reserved1);
                Raw.serialize(aStream, Reserved2);
                Raw.serialize(aStream, DataPosition);
                Raw.serialize(aStream, DataSize);
            }
            public void read(System.IO.Stream aStream)
            {
                Type = (int)Raw.deserialize(aStream, Type);
                VerMajor = (int)Raw.deserialize(aStream, VerMajor);
                VerMinor = (int)Raw.deserialize(aStream, VerMinor);
				Padding = (int)Raw.deserialize(aStream, Padding);

				ProfileDescriptor.read(aStream);

                ProgramPosition = (int)Raw.deserialize(aStream, ProgramPosition);
                ProgramSize = (int)Raw.deserialize(aStream, ProgramSize);
                DescriptorPosition = (int)Raw.deserialize(aStream, DescriptorPosition);
                DescriptorSize = (int)Raw.deserialize(aStream, DescriptorSize);
                Reserved1 = (int)Raw.deserialize(aStream, Reserved1);
                Reserved2 = (int)Raw.deserialize(aStream, Reserved2);
                DataPosition = (int)Raw.deserialize(aStream, DataPosition);
                DataSize = (int)Raw.deserialize(aStream, DataSize);
            }

        }
		
		/// <summary>
		/// Start time of the recording: reset by clear, copied into the profile by Filex on save,
		/// restored by OpenProfile and shown in cell H1 of the spreadsheet export.
		/// </summary>
		private DateTime date_ = DateTime.Now;
		/// <summary>
		/// One Celsius series per channel; these are the values that are saved and exported.
		/// FSeries holds the Fahrenheit copies at the same indexes, and addValue, enableSeries and
		/// updateColor index both lists together, so the two must stay the same length.
		/// </summary>
		public List<Series> CSeries = new List<Series>();
		private List<Series> FSeries = new List<Series>();
		/// <summary>
		/// Set false by every addValue, including the values a file load adds, and set true only
		/// after Save.
		/// </summary>
		private bool isSaved_ = true;
		
		private event EventHandler<DataChangedEventArgs> dataChanged_;
		private event EventHandler<DataChangedEventArgs> cursorPosChanged_;
		private event EventHandler allDataChanged_;
		private event EventHandler axisRangeAutoChanged_;
		private event EventHandler axisXRangeChanged_;
		private event EventHandler axisYRangeChanged_;

		private Filex profileStructure_;
		/// <summary>
		/// Static, so shared by every instance; it holds the last Y axis that setYAxisAuto switched
		/// to automatic range.
		/// </summary>
		public static Axis axisYY;
		private bool cursorEnabled_;
		private ScaleView scaleView;
		/// <summary>
		/// True only after setXAxisAuto or setYAxisAuto handed the range to automatic scaling while
		/// data existed; manual ranges, default ranges and label drags set them back to false.
		/// </summary>
		private bool xAuto;
		private bool yAuto;
		/// <summary>
		/// Hidden point series holding one point at (0,0). Both unit switches append it after the
		/// channel series, so the range the chart works out from its data includes the origin.
		/// </summary>
		private Series seriesForScale = new Series();
		private double DEFAULT_MIN_X_VALUE = 0;
		private double DEFAULT_MIN_Y_VALUE = 0;
		/// <summary>
		/// Ten minutes from tick zero. DateTime.ToOADate treats a value under one day as a time of
		/// day, so this is 10/1440 ≈ 0.00694 days, the unit of the X axis.
		/// </summary>
		private double DEFAULT_MAX_X_VALUE = new DateTime(0).AddMinutes(10).ToOADate();
		/// <summary>
		/// Applied in whichever unit is shown at the time.
		/// </summary>
		private double DEFAULT_MAX_Y_VALUE = 360;
		private Temperature.Unit temperatureUnit_;

		private System.ComponentModel.IContainer components = null;
		private ToolStrip toolStrip1;
		private ToolStripButton toolStripButton1;
		private ToolStripButton toolStripButton2;
		private ToolStripButton toolStripButton3;
		private PrintPreviewDialog printPreviewDialog1;
		private PrintDialog printDialog1;
		private PageSetupDialog pageSetupDialog1;
		private ToolStripButton toolStripButton4;
		private ToolStripButton toolStripButton5;
		public Chart chart1;
		
        /// <summary>
        /// The order matters. InitializeComponent creates chart1, Filex then reads the still-empty
        /// CSeries, and updateTemperatureUnit replaces the designer's placeholder series with
        /// CSeries plus seriesForScale. ScaleView is hooked to the chart last.
        /// </summary>
        public ChartControl()
        {
            InitializeComponent();
			profileStructure_ = new Filex(this);
			temperatureUnit_ = Temperature.Unit.Celsius;
			updateTemperatureUnit();

            scaleView = new ScaleView(this.chart1);
            scaleView.onAxisXRangeChanged += scaleView_onAxisXRangeChanged;
            scaleView.onAxisYRangeChanged += scaleView_onAxisYRangeChanged;
        }

		/// <summary>
		/// A label drag on the X axis turns automatic X range off and is passed on to
		/// onAxisXRangeChanged subscribers, with the ScaleView as sender.
		/// </summary>
		void scaleView_onAxisXRangeChanged(object sender, EventArgs e)
		{
			xAuto = false;
			if (axisXRangeChanged_ != null)
				axisXRangeChanged_(sender, e);
		}
		void scaleView_onAxisYRangeChanged(object sender, EventArgs e)
		{
			yAuto = false;
			if (axisYRangeChanged_ != null)
				axisYRangeChanged_(sender, e);
		}
		
		/// <summary>
		/// isSaved_ is set only if SaveProfile returns; when it throws, the flag keeps its old
		/// value.
		/// </summary>
		public void Save(string aFileName)
		{
			profileStructure_.SaveProfile(aFileName);
			isSaved_ = true;
		}
		/// <summary>
		/// Loading goes through addValue, so isSaved() returns false after a successful Open.
		/// </summary>
		public void Open(string aFileName)
		{
			profileStructure_.OpenProfile(aFileName);
		}
		public bool isSaved()
		{
			return isSaved_;
		}
		/// <summary>
		/// Copies the register values into the profile descriptor held by Filex. They are written
		/// by the next Save and overwritten by the file's values on the next Open.
		/// </summary>
		public void setDeviceDescriptor(Registers.DeviceDescriptor aDevice)
		{
			CatDeviceDesc desc;
			desc.BootRevision = aDevice.bootRevision;
			desc.CpuId = aDevice.cpuId;
			desc.CpuSpeed = aDevice.cpuSpeed;
			desc.Date0 = aDevice.date0;
			desc.Date1 = aDevice.date1;
			desc.FactoryId = aDevice.factoryId;
			desc.Model = aDevice.model;
			desc.PcbAssembly = aDevice.pcbAssembly;
			desc.PcbId = aDevice.pcbId;
			desc.PcbRevision = aDevice.pcbRevision;
			desc.PcbSerialNo = aDevice.pcbSerialNo;
			desc.Revision = aDevice.revision;
			desc.SerialNo = aDevice.serialNo;
			desc.Type = aDevice.type;
			desc.VendorId = aDevice.vendorId;
			desc.Version = aDevice.version;
			profileStructure_.getProfileDescriptor().DeviceDesc = desc;
		}
		/// <summary>
		/// Same as setDeviceDescriptor, for the four software fields.
		/// </summary>
		public void setSoftDescriptor(Registers.SoftDescriptor aSoft)
		{
			CatSoftDesc desc;
			desc.Id = aSoft.id;
			desc.RegMapRevision = aSoft.regMapRevision;
			desc.Revision = aSoft.revision;
			desc.Type = aSoft.type;
			profileStructure_.getProfileDescriptor().DeviceSoft = desc;
		}
		public ProfileDescription getProfileDescriptor()
		{
			return profileStructure_.getProfileDescriptor();
		}
		/// <summary>
		/// Writes whatever the control currently holds; see Exceler.save for the sheet layout.
		/// </summary>
		public void exportToExcel(string aFileName)
		{
			Exceler exceler = new Exceler(this);
			exceler.save(aFileName);
		}
		/// <summary>
		/// Appends aCount Celsius series named "channel i" and aCount Fahrenheit series named
		/// "Fchannel i". The first four get the fixed legend labels and any further ones get
		/// "channel i". Existing series are kept, so callers that rebuild (as OpenProfile does)
		/// clear both lists first. The method ends by resetting the axes, recolouring, and binding
		/// the list for the current unit to the chart.
		/// </summary>
		public void createSeries(int aCount)
		{
			string[] seriesNames = { "Front heater", "Rear heater", "TC-T", "TC-B" };
			for (int i = 0; i < aCount; i++)
			{
				var series = new Series("channel " + i);
                
                if (i < seriesNames.Count())
                {
                    series.LegendText = seriesNames[i];
                }
                else
                {
                    series.LegendText = "channel " + i;
                }

				series.ChartType = SeriesChartType.Line;
				series.XValueType = ChartValueType.Time;
				series.Enabled = true;
				series.IsXValueIndexed = false;
				series.YValuesPerPoint = 1;
				series.ChartType = SeriesChartType.Line;
                this.CSeries.Add(series);
			}
			for (int i = 0; i < aCount; i++)
			{
				var series = new Series("Fchannel " + i);

                if (i < seriesNames.Count())
                {
                    series.LegendText = seriesNames[i];
                }
                else
                {
                    series.LegendText = "channel " + i;
                }

				series.ChartType = SeriesChartType.Line;
				series.XValueType = ChartValueType.Time;
				series.Enabled = true;
				series.IsXValueIndexed = false;
				series.YValuesPerPoint = 1;
				series.ChartType = SeriesChartType.Line;
				this.FSeries.Add(series);

			}
			// seriesForScale is configured again on every call; setDefaultAxisRange, called next,
			// gives it its single point.
			seriesForScale.ChartType = SeriesChartType.Point;
			seriesForScale.XValueType = ChartValueType.Time;
			seriesForScale.Enabled = true;
			seriesForScale.IsXValueIndexed = false;
			seriesForScale.YValuesPerPoint = 1;
			seriesForScale.IsVisibleInLegend = false;
			setDefaultAxisRange();
            updateColor();
			updateTemperatureUnit();
		}
		public int getSeriesCount()
		{
			return CSeries.Count();
		}
		public void addValue(int aIndex, DateTime aXValue, double aYValue)
		{

			// aIndex must be below the series count. Each call adds one point to both lists, so
			// CSeries and FSeries always hold the same number of points per channel.
			this.CSeries[aIndex].Points.AddXY(aXValue, aYValue);
			double fValue = Temperature.convertToFahrenheit(aYValue);
			this.FSeries[aIndex].Points.AddXY(aXValue, fValue);
			isSaved_ = false;
		}
		public void clear()
		{
			foreach (Series series in CSeries)
			{
				series.Points.Clear();
			}
			foreach (Series series in FSeries)
			{
				series.Points.Clear();
			}
			date_ = DateTime.Now;
			if (allDataChanged_ != null)
				allDataChanged_(this, new EventArgs());
		}

		/// <summary>
		/// When aData holds more values than there are series, nothing is stored, but dataChanged_
		/// is still raised with the whole array; for example, four values for three channels store
		/// none. A shorter array fills only the first channels.
		/// </summary>
		public void addData(DateTime aTime, double[] aData)
		{
			if (aData.Count() <= getSeriesCount())
			{
				for (int i = 0; i < aData.Count(); i++)
				{
					double yValue = aData[i];
					this.addValue(i, aTime, yValue);
				}
			}
			if (dataChanged_ != null)
				dataChanged_(this, new DataChangedEventArgs(aTime, aData));
		}
		/// <summary>
		/// Channel i gets the same colour in both unit lists. With ten channels, channels 0 to 7
		/// are coloured from this table and channels 8 and 9 keep the chart's default colours.
		/// </summary>
		private void updateColor()
		{
			Color[] colors = {	Color.Red, Color.Blue, Color.Orange,
								Color.Purple, Color.Green, Color.Pink,
								Color.Plum, Color.SaddleBrown };
			int count = Math.Min(CSeries.Count, colors.Count());
			for (int i = 0; i < count; i++)
			{
				CSeries[i].Color = colors[i];
				FSeries[i].Color = colors[i];
			}
		}
		/// <summary>
		/// Hides or shows the channel in both units and recalculates the axes so the range follows
		/// the visible series.
		/// </summary>
		public void enableSeries(int aIndex, bool aValue)
		{
			this.CSeries[aIndex].Enabled = aValue;
			this.FSeries[aIndex].Enabled = aValue;
			chart1.ChartAreas[0].RecalculateAxesScale();
		}
		/// <summary>
		/// chart1.Series holds the displayed channel list followed by seriesForScale, so index i
		/// matches channel i.
		/// </summary>
		public System.Drawing.Color getSeriesColor(int aIndex)
		{
			return this.chart1.Series[aIndex].Color;
		}
		/// <summary>
		/// Sets only the maximum; the minimum keeps its value. For example, 30 minutes gives tick
		/// zero plus 1800 s, which is 1800/86400 ≈ 0.0208 as an OA date.
		/// </summary>
		public void setXAxisRange(TimeSpan aValue)
		{
			DateTime date = new DateTime(0);

			Axis axis = this.chart1.ChartAreas[0].AxisX;
			if (axis.ScaleView.IsZoomed)
				axis.ScaleView.ZoomReset();
			axis.Maximum = date.AddSeconds(aValue.TotalSeconds).ToOADate();
			xAuto = false;
		}

		
		/// <summary>
		/// aValue is read in the unit currently shown; only the maximum changes.
		/// </summary>
		public void setYAxisRange(double aValue)
		{
			Axis axis = this.chart1.ChartAreas[0].AxisY;
			if (axis.ScaleView.IsZoomed)
				axis.ScaleView.ZoomReset();
			axis.Maximum = aValue;
			
			yAuto = false;
		}

		/// <summary>
		/// NaN minimum and maximum hand the range to the chart's automatic scaling, and
		/// ZoomReset(10) undoes up to ten stacked zoom steps. When the first channel has no points,
		/// the method falls back to the default range of 0 to 10 minutes and xAuto stays false.
		/// </summary>
		public void setXAxisAuto()
		{
			if (CSeries.Count == 0) return;
			this.chart1.SuspendLayout();
			if (CSeries[0].Points.Count > 0)
			{
				Axis axis = this.chart1.ChartAreas[0].AxisX;
				if (axis.ScaleView.IsZoomed)
					axis.ScaleView.ZoomReset(10);
				axis.Minimum = Double.NaN;
                axis.Maximum = Double.NaN;

				xAuto = true;
				if (axisXRangeChanged_ != null)
					axisXRangeChanged_(this, new EventArgs());
			}
			else
				setDefaultXAxisRange();
			this.chart1.ResumeLayout();
		}

		/// <summary>
		/// Same as setXAxisAuto, except that it also falls back to the default range of 0 to 360
		/// when there are no series at all.
		/// </summary>
		public void setYAxisAuto()
		{
			this.chart1.SuspendLayout();
			if (CSeries.Count == 0 || CSeries[0].Points.Count <= 0)
				setDefaultYAxisRange();
			else
			{
				Axis axis = this.chart1.ChartAreas[0].AxisY;
				if (axis.ScaleView.IsZoomed)
					axis.ScaleView.ZoomReset(10);

				axis.Minimum = Double.NaN;
				axis.Maximum = Double.NaN;

				yAuto = true;
				if (axisYRangeChanged_ != null)
					axisYRangeChanged_(this, new EventArgs());
				ChartControl.axisYY = axis;
			}
			
			this.chart1.ResumeLayout();
		}

		/// <summary>
		/// View-all button: both axes are sent to automatic range, or to the defaults when no data
		/// exist.
		/// </summary>
		private void toolStripButton1_Click(object sender, EventArgs e)
		{
			setXAxisAuto();
			setYAxisAuto();
		}


		/// <summary>
		/// The scale series is cleared before its point is added, so repeated calls keep a single
		/// (0,0) point.
		/// </summary>
		private void setDefaultXAxisRange()
		{
			Axis axis = this.chart1.ChartAreas[0].AxisX;
			if (axis.ScaleView.IsZoomed)
				axis.ScaleView.ZoomReset(10);
			seriesForScale.Points.Clear();
			seriesForScale.Points.AddXY(0, 0);
			axis.Minimum = DEFAULT_MIN_X_VALUE;
			axis.Maximum = DEFAULT_MAX_X_VALUE;
			xAuto = false;
		}

		private void setDefaultYAxisRange()
		{
			Axis axis = this.chart1.ChartAreas[0].AxisY;
			if (axis.ScaleView.IsZoomed)
				axis.ScaleView.ZoomReset(10);
			seriesForScale.Points.Clear();
			seriesForScale.Points.AddXY(0, 0);
			axis.Minimum = DEFAULT_MIN_Y_VALUE;
			axis.Maximum = DEFAULT_MAX_Y_VALUE;
			yAuto = false;
		}

		private void setDefaultAxisRange()
		{
			this.chart1.SuspendLayout();
			this.setDefaultXAxisRange();
			this.setDefaultYAxisRange();
			this.chart1.ResumeLayout();
		}


		public void setTemperatureUnit(Temperature.Unit aUnit)
		{
			if (aUnit != temperatureUnit_)
			{
				temperatureUnit_ = aUnit;
				updateTemperatureUnit();
			}
		}


		public Temperature.Unit getTemperatureUnit()
		{
			return temperatureUnit_;
		}


		/// <summary>
		/// Also called from the constructor and from createSeries, so the displayed list is rebuilt
		/// whenever the series lists are recreated, even if the unit has not changed.
		/// </summary>
		private void updateTemperatureUnit()
		{
			switch (temperatureUnit_)
			{
				case Temperature.Unit.Celsius:
					switchToCelsius();
					break;
				case Temperature.Unit.Fahrenheit:
					switchToFahrenheit();
					break;
				default:
					break;
			}
		}


		/// <summary>
		/// Clearing chart1.Series only unbinds the series; the data remain in CSeries and FSeries.
		/// SuspendUpdates and ResumeUpdates batch the rebinding into one redraw, and seriesForScale
		/// is added back last so chart indexes still match channel indexes.
		/// </summary>
		private void switchToCelsius()
		{
			this.chart1.Series.SuspendUpdates();
			this.chart1.Series.Clear();
			foreach (Series s in CSeries)
			{
				this.chart1.Series.Add(s);
			}
			this.temperatureUnit_ = Temperature.Unit.Celsius;
			this.chart1.ChartAreas[0].AxisY.LabelStyle.Format = "# ##0.###°C";
			this.chart1.ChartAreas[0].RecalculateAxesScale();
			this.chart1.Series.Add(seriesForScale);
			this.chart1.Series.ResumeUpdates();
		}


		private void switchToFahrenheit()
		{
			this.chart1.Series.SuspendUpdates();
			this.chart1.Series.Clear();
			
			foreach (Series s in FSeries)
			{
				this.chart1.Series.Add(s);
			}
			this.temperatureUnit_ = Temperature.Unit.Fahrenheit;
			this.chart1.ChartAreas[0].AxisY.LabelStyle.Format = "# ##0.###°F";
			this.chart1.ChartAreas[0].RecalculateAxesScale();
			this.chart1.Series.Add(seriesForScale);
			this.chart1.Series.ResumeUpdates();
		}
        /// <summary>
        /// The page setup dialog is only linked to the document and is not shown; landscape is
        /// forced before printing.
        /// </summary>
        public void print()
        {
			
            DialogResult result = this.printDialog1.ShowDialog();

            if (result == DialogResult.OK)
            {
				PrintDocument pd = new PrintDocument();
				pd.PrinterSettings = this.printDialog1.PrinterSettings;
				pd.DefaultPageSettings.Landscape = true;
                pageSetupDialog1.Document = pd;

                pd.PrintPage += new PrintPageEventHandler(pd_PrintPage);
                pd.Print();
            }
        }
		/// <summary>
		/// Draws the title at the top left and the current date right-aligned, then gives the chart
		/// the page below the top tenth. In landscape the clip bounds are read with X/Y and
		/// width/height swapped. For example, a height of 850 gives an offset of 85, so the chart
		/// starts 85 units lower and is 765 high.
		/// </summary>
		void pd_PrintPage(object sender, PrintPageEventArgs e)
		{
			Graphics g = e.Graphics;

			System.Drawing.Font font1 = new System.Drawing.Font("Arial", 10);

			g.DrawString("Temperature vs Time", font1, Brushes.Black, 10, 10);

			Rectangle pagebounds;
			if (!e.PageSettings.Landscape)
			{
				pagebounds = Rectangle.Round(g.VisibleClipBounds);
			}
			else
			{

				pagebounds = new Rectangle(
				(int)g.VisibleClipBounds.Y,
				(int)g.VisibleClipBounds.X,
				(int)g.VisibleClipBounds.Height,
				(int)g.VisibleClipBounds.Width);
			}
			String today = "Date: " + DateTime.Now.ToString();
			SizeF sz = e.Graphics.MeasureString(today, font1);
			g.DrawString(today, font1, Brushes.Black, pagebounds.Width - sz.Width, 10);

			int heightOffset = pagebounds.Height * 10 / 100;
			pagebounds.Y += heightOffset;
			pagebounds.Height -= heightOffset;

			chart1.Printing.PrintPaint(e.Graphics, pagebounds);
			font1.Dispose();
		}


        /// <summary>
        /// Zoom in to three quarters of the current view, anchored at its lower edges. X uses the
        /// (start, end) overload and Y uses the (position, size, type) overload, which give the
        /// same kind of range; for example, a Y view of 0–360 becomes 0–270.
        /// </summary>
        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            Axis axisX = this.chart1.ChartAreas[0].AxisX;
            Axis axisY = this.chart1.ChartAreas[0].AxisY;

            double minX = axisX.ScaleView.ViewMinimum;
            double maxX = axisX.ScaleView.ViewMaximum;
            double minY = axisY.ScaleView.ViewMinimum;
            double maxY = axisY.ScaleView.ViewMaximum;

            double middleX = maxX - minX;
            double middleY = maxY - minY;


            middleX = middleX * 3.0 / 4.0;
            middleY = middleY * 3.0 / 4.0;

            axisX.ScaleView.Zoom(minX, minX + middleX);
            axisY.ScaleView.Zoom(minY, middleY, DateTimeIntervalType.Number);
        }

        /// <summary>
        /// Zoom out by 4/3 from the lower edges; for example, 0–270 becomes 0–360. If the new end
        /// would reach the axis Maximum, the zoom is reset to the full range instead.
        /// </summary>
        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            Axis axisX = this.chart1.ChartAreas[0].AxisX;
            Axis axisY = this.chart1.ChartAreas[0].AxisY;

            double minX = axisX.ScaleView.ViewMinimum;
            double maxX = axisX.ScaleView.ViewMaximum;
            double minY = axisY.ScaleView.ViewMinimum;
            double maxY = axisY.ScaleView.ViewMaximum;

            double middleX = maxX - minX;
            double middleY = maxY - minY;

            middleX = middleX * 4.0 / 3.0;
            middleY = middleY * 4.0 / 3.0;


            if ((minX + middleX) < axisX.Maximum )
            {
                axisX.ScaleView.Zoom(minX, minX + middleX);
            }
            else if (axisX.ScaleView.IsZoomed)
            {
                axisX.ScaleView.ZoomReset();
            }

            if ((minY + middleY) < axisY.Maximum)
            {
                axisY.ScaleView.Zoom(minY, minY + middleY);
            }
            else if (axisY.ScaleView.IsZoomed)
            {
                axisY.ScaleView.ZoomReset();
            }
        }

        /// <summary>
        /// These public events only forward to the private fields. dataChanged_ is raised in
        /// addData, cursorPosChanged_ on mouse moves, allDataChanged_ in clear, and the two axis
        /// events in the auto setters and on label drags.
        /// </summary>
        public event EventHandler<DataChangedEventArgs> onDataChanged
		{
			add { dataChanged_ += value; }
			remove { dataChanged_ -= value; }
		}
        public event EventHandler<DataChangedEventArgs> onCursorPosChanged
        {
            add { cursorPosChanged_ += value; }
            remove { cursorPosChanged_ -= value; }
        }
		public event EventHandler onAllDataChanged
		{
			add { allDataChanged_ += value; }
			remove { allDataChanged_ -= value; }
		}
		public event EventHandler onAxisRangeAutoChanged
		{
			add { axisRangeAutoChanged_ += value; }
			remove { axisRangeAutoChanged_ -= value; }
		}
		public event EventHandler onAxisXRangeChanged
		{
			add { axisXRangeChanged_ += value; }
			remove { axisXRangeChanged_ -= value; }
		}
		public event EventHandler onAxisYRangeChanged
		{
			add { axisYRangeChanged_ += value; }
			remove { axisYRangeChanged_ -= value; }
		} 

		private void toolStripButton4_Click(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Only the major grid lines are toggled; the minor grid settings from the designer are
		/// left alone.
		/// </summary>
		public void showGrid()
		{
			Axis axis = this.chart1.ChartAreas[0].AxisX;
			axis.MajorGrid.Enabled = true;
			axis = this.chart1.ChartAreas[0].AxisY;
			axis.MajorGrid.Enabled = true;
		}

		public void hideGrid()
		{
			Axis axis = this.chart1.ChartAreas[0].AxisX;
			axis.MajorGrid.Enabled = false;
			axis = this.chart1.ChartAreas[0].AxisY;
			axis.MajorGrid.Enabled = false;
		}

		/// <summary>
		/// The grid button has CheckOnClick set and starts checked, so Checked already holds the
		/// new state when this fires.
		/// </summary>
		private void toolStripButton4_CheckedChanged(object sender, EventArgs e)
		{
			if (((ToolStripButton)sender).Checked)
				showGrid();
			else
				hideGrid();
		}

		/// <summary>
		/// Also a CheckOnClick button, so Checked shows the state the user just chose.
		/// </summary>
		private void toolStripButton5_Click(object sender, EventArgs e)
		{
			if (((ToolStripButton)sender).Checked)
				enableCursor();
			else
				disableCursor();
		}

		/// <summary>
		/// Places the crosshair at the centre of the current view on both axes, in axis values.
		/// </summary>
		public void enableCursor()
		{
			this.cursorEnabled_ = true;

			Axis axis = this.chart1.ChartAreas[0].AxisX;
			this.chart1.ChartAreas[0].CursorX.SetCursorPosition((axis.ScaleView.ViewMaximum + axis.ScaleView.ViewMinimum) / 2.0);

			axis = this.chart1.ChartAreas[0].AxisY;
			this.chart1.ChartAreas[0].CursorY.SetCursorPosition((axis.ScaleView.ViewMaximum + axis.ScaleView.ViewMinimum) / 2.0);
			this.chart1.ChartAreas[0].RecalculateAxesScale();
		}

		/// <summary>
		/// NaN positions hide both cursor lines.
		/// </summary>
		public void disableCursor()
		{
			this.cursorEnabled_ = false;
			this.chart1.ChartAreas[0].CursorX.Position = Double.NaN;
			this.chart1.ChartAreas[0].CursorY.Position = Double.NaN;
			this.chart1.ChartAreas[0].RecalculateAxesScale();
		}

		public bool isCursorEnabled()
		{
			return cursorEnabled_;
		}
		List<Series> getSeries()
		{
			if (temperatureUnit_ == Temperature.Unit.Celsius)
				return CSeries;
			else
				return FSeries;
		}

		/// <summary>
		/// While the cursor is on, the crosshair follows the mouse and a reading is raised for each
		/// channel. The sample index is the whole number of seconds from the first point's time,
		/// which matches one point per second. For example, first point at 00:00:01 and cursor at
		/// 00:00:11.6 gives index 10, the eleventh point. Positions outside a channel's points read
		/// NaN. Values come from CSeries.
		/// </summary>
		void chart1_MouseMove(object sender, MouseEventArgs e)
		{
			if (cursorEnabled_)
			{
				this.chart1.ChartAreas[0].CursorX.SetCursorPixelPosition(new Point(e.X, e.Y), true);
				this.chart1.ChartAreas[0].CursorY.SetCursorPixelPosition(new Point(e.X, e.Y), true);

				List<Series> series = CSeries;
				double position = this.chart1.ChartAreas[0].CursorX.Position;
				Axis axis = this.chart1.ChartAreas[0].AxisX;
				double[] values = new double[series.Count];
				if (series.Count <= 0) return;
				if (series[0].Points.Count <= 0) return;
				DateTime start = DateTime.FromOADate(series[0].Points[0].XValue);
				DateTime current = DateTime.FromOADate(position);
				TimeSpan delta = current - start;
				int deltaIndex = (int)(delta.TotalSeconds);
				for (int i = 0; i < series.Count; i++)
				{
					if (deltaIndex >= 0 && deltaIndex < series[i].Points.Count)
						values[i] = series[i].Points[deltaIndex].YValues[0];
					else
						values[i] = Double.NaN;
				}
				if (cursorPosChanged_ != null)
					cursorPosChanged_(this, new DataChangedEventArgs(current, values));
			}
			// The hand cursor over axis labels shows where a drag rescales the axis; ScaleView
			// then handles the drag itself.
			if (chart1.HitTest(e.X, e.Y, ChartElementType.AxisLabels).Axis != null)
				chart1.Cursor = Cursors.Hand;
			else
				chart1.Cursor = Cursors.Default;

            scaleView.MouseMove(e);
		}

		/// <summary>
		/// Pressing and releasing the mouse mark the start and end of a label drag in ScaleView.
		/// </summary>
		void chart1_MouseDown(object sender, MouseEventArgs e)
		{
			scaleView.enableScaling(e);
		}

		void chart1_MouseUp(object sender, MouseEventArgs e)
		{
            scaleView.disableScaling();
		}

		public bool isXAuto()
		{
			return xAuto;
		}

		public bool isYAuto()
		{
			return yAuto;
		}

		private void chart1_Resize(object sender, EventArgs e)
		{
			resizeAnnotation();
		}

		/// <summary>
		/// Setting Text again and calling ResizeToContent makes each callout fit its text at the
		/// new chart size; any exception while doing this is ignored.
		/// </summary>
		private void resizeAnnotation()
		{
			try
			{
				chart1.Update();
				foreach (CalloutAnnotation annotation in chart1.Annotations)
				{
					annotation.Text = annotation.Text;
					annotation.ResizeToContent();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// seriesForScale is never put in components, so it is disposed of separately.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
			seriesForScale.Dispose();
		}

		/// <summary>
		/// Designer layout. The three sample series are removed when the constructor calls
		/// updateTemperatureUnit, and the axis minimum and maximum set here are replaced by
		/// setDefaultAxisRange once createSeries runs.
		/// </summary>
		private void InitializeComponent()
		{
			ChartArea chartArea1 = new ChartArea();
			Legend legend1 = new Legend();
			Series series1 = new Series();
			DataPoint dataPoint1 = new DataPoint(0D, 2D);
			DataPoint dataPoint2 = new DataPoint(1D, 32D);
			Series series2 = new Series();
			Series series3 = new Series();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ChartControl));
			this.toolStrip1 = new ToolStrip();
			this.toolStripButton1 = new ToolStripButton();
			this.toolStripButton2 = new ToolStripButton();
			this.toolStripButton3 = new ToolStripButton();
			this.toolStripButton4 = new ToolStripButton();
			this.toolStripButton5 = new ToolStripButton();
			this.chart1 = new Chart();
			this.printDialog1 = new PrintDialog();
			this.pageSetupDialog1 = new PageSetupDialog();
			this.printPreviewDialog1 = new PrintPreviewDialog();
			this.toolStrip1.SuspendLayout();
			((ISupportInitialize)(this.chart1)).BeginInit();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.ImageScalingSize = new Size(32, 32);
			this.toolStrip1.ImeMode = ImeMode.NoControl;
			this.toolStrip1.Items.AddRange(new ToolStripItem[] {
				this.toolStripButton1,
				this.toolStripButton2,
				this.toolStripButton3,
				this.toolStripButton4,
				this.toolStripButton5});
			this.toolStrip1.Location = new Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.RenderMode = ToolStripRenderMode.System;
			this.toolStrip1.Size = new Size(530, 39);
			this.toolStrip1.TabIndex = 1;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// toolStripButton1
			// 
			this.toolStripButton1.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolStripButton1.Image = global::OvenMonitor.Properties.Resources.ZoomAll;
			this.toolStripButton1.ImageTransparentColor = Color.Magenta;
			this.toolStripButton1.Name = "toolStripButton1";
			this.toolStripButton1.Size = new Size(36, 36);
			this.toolStripButton1.Text = "View all";
			this.toolStripButton1.ToolTipText = "View all";
			this.toolStripButton1.Click += new EventHandler(this.toolStripButton1_Click);
			// 
			// toolStripButton2
			// 
			this.toolStripButton2.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolStripButton2.Image = global::OvenMonitor.Properties.Resources.ZoomPlus;
			this.toolStripButton2.ImageTransparentColor = Color.Magenta;
			this.toolStripButton2.Name = "toolStripButton2";
			this.toolStripButton2.Size = new Size(36, 36);
			this.toolStripButton2.Text = "Zoom in";
			this.toolStripButton2.Click += new EventHandler(this.toolStripButton2_Click);
			// 
			// toolStripButton3
			// 
			this.toolStripButton3.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolStripButton3.Image = global::OvenMonitor.Properties.Resources.ZoomMinus;
			this.toolStripButton3.ImageTransparentColor = Color.Magenta;
			this.toolStripButton3.Name = "toolStripButton3";
			this.toolStripButton3.Size = new Size(36, 36);
			this.toolStripButton3.Text = "Zoom out";
			this.toolStripButton3.Click += new EventHandler(this.toolStripButton3_Click);
			// 
			// toolStripButton4
			// 
			this.toolStripButton4.BackColor = SystemColors.Control;
			this.toolStripButton4.Checked = true;
			this.toolStripButton4.CheckOnClick = true;
			this.toolStripButton4.CheckState = CheckState.Checked;
			this.toolStripButton4.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolStripButton4.Image = global::OvenMonitor.Properties.Resources.grid;
			this.toolStripButton4.ImageTransparentColor = Color.Magenta;
			this.toolStripButton4.Name = "toolStripButton4";
			this.toolStripButton4.Size = new Size(36, 36);
			this.toolStripButton4.Text = "toolStripButton4";
			this.toolStripButton4.ToolTipText = "Show grid";
			this.toolStripButton4.CheckedChanged += new EventHandler(this.toolStripButton4_CheckedChanged);
			this.toolStripButton4.Click += new EventHandler(this.toolStripButton4_Click);
			// 
			// toolStripButton5
			// 
			this.toolStripButton5.CheckOnClick = true;
			this.toolStripButton5.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolStripButton5.Image = global::OvenMonitor.Properties.Resources.cursor1;
			this.toolStripButton5.ImageTransparentColor = Color.Magenta;
			this.toolStripButton5.Name = "toolStripButton5";
			this.toolStripButton5.Size = new Size(36, 36);
			this.toolStripButton5.Text = "toolStripButton5";
			this.toolStripButton5.ToolTipText = "Show cursor";
			this.toolStripButton5.Click += new EventHandler(this.toolStripButton5_Click);
			// 
			// chart1
			// 
			chartArea1.AxisX.Crossing = double.MinValue;
			chartArea1.AxisX.Enabled = AxisEnabled.True;
			chartArea1.AxisX.IntervalAutoMode = IntervalAutoMode.VariableCount;
			chartArea1.AxisX.IntervalOffsetType = DateTimeIntervalType.Minutes;
			chartArea1.AxisX.IntervalType = DateTimeIntervalType.Minutes;
			chartArea1.AxisX.LabelAutoFitStyle = ((LabelAutoFitStyles)((((LabelAutoFitStyles.IncreaseFont | LabelAutoFitStyles.DecreaseFont)
				| LabelAutoFitStyles.LabelsAngleStep30)
				| LabelAutoFitStyles.WordWrap)));
			chartArea1.AxisX.LabelStyle.Format = "HH:mm:ss";
			chartArea1.AxisX.LabelStyle.IsEndLabelVisible = false;
			chartArea1.AxisX.MajorGrid.Interval = 0D;
			chartArea1.AxisX.MajorGrid.IntervalType = DateTimeIntervalType.Minutes;
			chartArea1.AxisX.MajorGrid.LineColor = Color.SaddleBrown;
			chartArea1.AxisX.MajorGrid.LineDashStyle = ChartDashStyle.Dash;
			chartArea1.AxisX.MajorTickMark.Interval = 0D;
			chartArea1.AxisX.MajorTickMark.IntervalType = DateTimeIntervalType.Minutes;
			chartArea1.AxisX.Maximum = 600D;
			chartArea1.AxisX.MaximumAutoSize = 100F;
			chartArea1.AxisX.Minimum = 0D;
			chartArea1.AxisX.MinorGrid.IntervalType = DateTimeIntervalType.Seconds;
			chartArea1.AxisX.MinorGrid.LineColor = Color.Linen;
			chartArea1.AxisX.MinorGrid.LineDashStyle = ChartDashStyle.Dot;
			chartArea1.AxisX.ScaleBreakStyle.StartFromZero = StartFromZero.Yes;
			chartArea1.AxisX.ScaleView.MinSize = 10D;
			chartArea1.AxisX.ScaleView.MinSizeType = DateTimeIntervalType.Seconds;
			chartArea1.AxisX.ScaleView.SmallScrollMinSizeType = DateTimeIntervalType.Seconds;
			chartArea1.AxisX.ScaleView.Zoomable = false;
			chartArea1.AxisX.Title = "Time [hr:min:sec]";
			chartArea1.AxisX2.Enabled = AxisEnabled.False;
			chartArea1.AxisY.Enabled = AxisEnabled.True;
			chartArea1.AxisY.IntervalAutoMode = IntervalAutoMode.VariableCount;
			chartArea1.AxisY.IntervalOffsetType = DateTimeIntervalType.Number;
			chartArea1.AxisY.IntervalType = DateTimeIntervalType.Number;
			chartArea1.AxisY.IsMarginVisible = false;
			chartArea1.AxisY.LabelStyle.Interval = 0D;
			chartArea1.AxisY.LabelStyle.IntervalOffset = 0D;
			chartArea1.AxisY.LabelStyle.IntervalOffsetType = DateTimeIntervalType.Auto;
			chartArea1.AxisY.LabelStyle.IntervalType = DateTimeIntervalType.Auto;
			chartArea1.AxisY.LabelStyle.IsEndLabelVisible = false;
			chartArea1.AxisY.LabelStyle.TruncatedLabels = true;
			chartArea1.AxisY.MajorGrid.Interval = 0D;
			chartArea1.AxisY.MajorGrid.IntervalOffset = 0D;
			chartArea1.AxisY.MajorGrid.IntervalOffsetType = DateTimeIntervalType.Auto;
			chartArea1.AxisY.MajorGrid.IntervalType = DateTimeIntervalType.Auto;
			chartArea1.AxisY.MajorGrid.LineColor = Color.SaddleBrown;
			chartArea1.AxisY.MajorGrid.LineDashStyle = ChartDashStyle.Dash;
			chartArea1.AxisY.MajorTickMark.Interval = 0D;
			chartArea1.AxisY.MajorTickMark.IntervalOffset = 0D;
			chartArea1.AxisY.MajorTickMark.IntervalOffsetType = DateTimeIntervalType.Auto;
			chartArea1.AxisY.MajorTickMark.IntervalType = DateTimeIntervalType.Auto;
			chartArea1.AxisY.Maximum = 360D;
			chartArea1.AxisY.Minimum = 0D;
			chartArea1.AxisY.MinorGrid.LineColor = Color.Linen;
			chartArea1.AxisY.MinorGrid.LineDashStyle = ChartDashStyle.Dot;
			chartArea1.AxisY.ScaleView.Zoomable = false;
			chartArea1.AxisY.TextOrientation = TextOrientation.Horizontal;
			chartArea1.AxisY2.Enabled = AxisEnabled.False;
			chartArea1.AxisY2.IsStartedFromZero = false;
			chartArea1.CursorX.AutoScroll = false;
			chartArea1.CursorX.IntervalOffsetType = DateTimeIntervalType.Seconds;
			chartArea1.CursorX.IntervalType = DateTimeIntervalType.Seconds;
			chartArea1.CursorY.AutoScroll = false;
			chartArea1.Name = "ChartArea1";
			this.chart1.ChartAreas.Add(chartArea1);
			this.chart1.Cursor = Cursors.Default;
			this.chart1.Dock = DockStyle.Fill;
			this.chart1.IsSoftShadows = false;
			legend1.Name = "Legend1";
			this.chart1.Legends.Add(legend1);
			this.chart1.Location = new Point(0, 39);
			this.chart1.Name = "chart1";
			series1.ChartArea = "ChartArea1";
			series1.ChartType = SeriesChartType.Line;
			series1.Legend = "Legend1";
			series1.Name = "Series1";
			series1.Points.Add(dataPoint1);
			series1.Points.Add(dataPoint2);
			series2.ChartArea = "ChartArea1";
			series2.Legend = "Legend1";
			series2.Name = "Series2";
			series3.ChartArea = "ChartArea1";
			series3.Legend = "Legend1";
			series3.Name = "Series3";
			this.chart1.Series.Add(series1);
			this.chart1.Series.Add(series2);
			this.chart1.Series.Add(series3);
			this.chart1.Size = new Size(530, 480);
			this.chart1.TabIndex = 2;
			this.chart1.Text = "chart1";
			this.chart1.TextAntiAliasingQuality = TextAntiAliasingQuality.SystemDefault;
			this.chart1.MouseDown += new MouseEventHandler(this.chart1_MouseDown);
			this.chart1.MouseMove += new MouseEventHandler(this.chart1_MouseMove);
			this.chart1.MouseUp += new MouseEventHandler(this.chart1_MouseUp);
			this.chart1.Resize += new EventHandler(this.chart1_Resize);
			// 
			// printDialog1
			// 
			this.printDialog1.UseEXDialog = true;
			// 
			// printPreviewDialog1
			// 
			this.printPreviewDialog1.AutoScrollMargin = new Size(0, 0);
			this.printPreviewDialog1.AutoScrollMinSize = new Size(0, 0);
			this.printPreviewDialog1.ClientSize = new Size(400, 300);
			this.printPreviewDialog1.Enabled = true;
			this.printPreviewDialog1.Icon = ((System.Drawing.Icon)(resources.GetObject("printPreviewDialog1.Icon")));
			this.printPreviewDialog1.Name = "printPreviewDialog1";
			this.printPreviewDialog1.Visible = false;
			// 
			// ChartControl
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.chart1);
			this.Controls.Add(this.toolStrip1);
			this.Name = "ChartControl";
			this.Size = new Size(530, 519);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			((ISupportInitialize)(this.chart1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#region variables
		private struct AxisSetting
		{
			private bool auto_;
		}
		#endregion
		#region help classes

		//класс описывает структуру файла
		private class Filex
		{
			/// <summary>
			/// The FILE_* values go into the file header and the PROFILE_* values into the profile
			/// header. OpenProfile compares FILE_TAG, FILE_TYPE and FILE_MAGIC_NO; the version
			/// values are written but not compared on open.
			/// </summary>
			private const int FILE_TAG = 512;
			private const int FILE_MAGIC_NO = 38737; //0x9751;

			private const int FILE_TYPE = 16;
			private const int FILE_VERSION_MAJOR = 1;
			private const int FILE_VERSION_MINOR = 0;

			private const int PROFILE_TYPE = 32;
			private const int PROFILE_VERSION_MAJOR = 3;
			private const int PROFILE_VERSION_MINOR = 1;
			private const int PROFILE_INVALID_USER = 0;
			private const int PROFILE_DEFAULT_USER_ID = 0;
			private const string PROFILE_DEFAULT_USER_NAME = "Maneger";
			private const int PROFILE_VALID_PROGRAM = 1;
			private const int PROFILE_INVALID_PROGRAM = 0;

			#region file structures
			private class FileStructures
			{
				/// <summary>
				/// First record in the file: eight ints, 32 bytes, written and read in the declared
				/// order.
				/// </summary>
				public struct FileHeader
				{
					public Int32 FileTag;
					public Int32 MagicNo;
					public Int32 FileType;
					public Int32 VerMajor;
					public Int32 VerMinor;
					public Int32 ProfileHeaderSize;
					public Int32 Reserved1;
					public Int32 Reserved2;

					public static int size()
					{
						return 8 * 4;
					}

					public void save(System.IO.Stream aStream)
					{
						Raw.serialize(aStream, FileTag);
						Raw.serialize(aStream, MagicNo);
						Raw.serialize(aStream, FileType);
						Raw.serialize(aStream, VerMajor);
						Raw.serialize(aStream, VerMinor);
						Raw.serialize(aStream, ProfileHeaderSize);
						Raw.serialize(aStream, Reserved1);
						Raw.serialize(aStream, Reserved2);
					}

					public void read(System.IO.Stream aStream)
					{
						FileTag = (int)Raw.deserialize(aStream, FileTag);
						MagicNo = (int)Raw.deserialize(aStream, MagicNo);
						FileType = (int)Raw.deserialize(aStream, FileType);
						VerMajor = (int)Raw.deserialize(aStream, VerMajor);
						VerMinor = (int)Raw.deserialize(aStream, VerMinor);
						ProfileHeaderSize = (int)Raw.deserialize(aStream, ProfileHeaderSize);
						Reserved1 = (int)Raw.deserialize(aStream, Reserved1);
						Reserved2 = (int)Raw.deserialize(aStream, Reserved2);
					}

				};
				/// <summary>
				/// A 64-byte name plus four ints, 80 bytes per channel. SaveProfile fills only the
				/// name and leaves Interval and the reserved ints at 0.
				/// </summary>
				public class ChannelDescription
				{
					public byte[] Name = new byte[FILE_STRING_SIZE];
					public Int32 Interval;
					public Int32 Reserved1;
					public Int32 Reserved2;
					public Int32 Reserved3;

					public void save(System.IO.Stream aStream)
					{
						aStream.Write(Name, 0, FILE_STRING_SIZE);
						Raw.serialize(aStream, Interval);
						Raw.serialize(aStream, Reserved1);
						Raw.serialize(aStream, Reserved2);
						Raw.serialize(aStream, Reserved3);
					}

					public void read(System.IO.Stream aStream)
					{
						aStream.Read(Name, 0, FILE_STRING_SIZE);
						Interval = (int)Raw.deserialize(aStream, Interval);
						Reserved1 = (int)Raw.deserialize(aStream, Reserved1);
						Reserved2 = (int)Raw.deserialize(aStream, Reserved2);
						Reserved3 = (int)Raw.deserialize(aStream, Reserved3);
					}
					public static int size()
					{
						return FILE_STRING_SIZE + 4 * 4;
					}
				};
			}
			#endregion

			/// <summary>
			/// The control that owns this object; Filex reads its series and date_ when saving and
			/// rebuilds them when opening.
			/// </summary>
			private ChartControl chart_;
			private ProfileHeader profileHeader_ = new ProfileHeader();
			private int getSeriesCount()
			{
				return chart_.getSeriesCount();
			}
			/// <summary>
			/// Runs once from the constructor, when CSeries is still empty, so the count is 0 and
			/// DataPosition equals DescriptorPosition. updateProfileHeader recomputes the
			/// count-dependent fields at each save. ProgramSize is 0, so the descriptor section
			/// starts where the program section would.
			/// </summary>
			private void createProfileHeader()
			{
				profileHeader_.Type = PROFILE_TYPE;
				profileHeader_.VerMajor = PROFILE_VERSION_MAJOR;
				profileHeader_.VerMinor = PROFILE_VERSION_MINOR;

				profileHeader_.ProfileDescriptor = new ProfileDescription();

				profileHeader_.ProgramPosition = ProfileHeader.size() + FileStructures.FileHeader.size();
				profileHeader_.ProgramSize = 0;
				profileHeader_.DescriptorPosition = profileHeader_.ProgramPosition + profileHeader_.ProgramSize;

				profileHeader_.ProfileDescriptor.DateTime_ = chart_.date_;

				string name = PROFILE_DEFAULT_USER_NAME;
				string descriptor = "";

				// Each character encodes to one ASCII byte, so the character count equals the byte
				// count. The remaining bytes of the 64-byte Name stay zero. The default user name
				// string is the value that goes into the Name field.
				Array.Copy(Encoding.ASCII.GetBytes(name), profileHeader_.ProfileDescriptor.Name, name.Count());

				Array.Copy(Encoding.ASCII.GetBytes(descriptor), profileHeader_.ProfileDescriptor.Descriptor, descriptor.Count());


				int count = getSeriesCount();
				profileHeader_.ProfileDescriptor.ChannelCount = count;

				// For example, four channels give 4 × 80 = 320 bytes of channel descriptions.
				profileHeader_.DescriptorSize = count * FileStructures.ChannelDescription.size();
				profileHeader_.Reserved1 = 0;
				profileHeader_.Reserved2 = 0;

				profileHeader_.DataPosition = profileHeader_.DescriptorPosition + profileHeader_.DescriptorSize;
			}

			/// <summary>
			/// Requires at least one series, because DataSize is based on the first channel's point
			/// count. For example, 4 channels × 8 bytes × 600 points gives 19200.
			/// </summary>
			public void updateProfileHeader()
			{
				profileHeader_.ProfileDescriptor.DateTime_ = chart_.date_;

				int count = getSeriesCount();
				profileHeader_.ProfileDescriptor.ChannelCount = count;

				profileHeader_.DescriptorSize = count * FileStructures.ChannelDescription.size();
				profileHeader_.Reserved1 = 0;
				profileHeader_.Reserved2 = 0;

				profileHeader_.DataPosition = profileHeader_.DescriptorPosition + profileHeader_.DescriptorSize;
				profileHeader_.DataSize = count * sizeof(double) * chart_.CSeries[0].Points.Count();
			}
			public Filex(ChartControl aChart)
			{
				chart_ = aChart;
				createProfileHeader();
			}

			#region save
			/// <summary>
			/// Layout: file header, profile header, one channel description per channel, then for
			/// each channel an int point count followed by that many doubles. Only the Celsius
			/// values are written and no X values; OpenProfile rebuilds the times and the
			/// Fahrenheit copies. FileMode.Create replaces any existing file.
			/// </summary>
			public void SaveProfile(string FileName)
			{
				System.IO.Stream fs = new System.IO.FileStream(FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
				try
				{
					FileStructures.FileHeader fileHeader = new FileStructures.FileHeader();
					fileHeader.FileTag = FILE_TAG;
					fileHeader.MagicNo = FILE_MAGIC_NO;
					fileHeader.FileType = FILE_TYPE;
					fileHeader.VerMajor = FILE_VERSION_MAJOR;
					fileHeader.VerMinor = FILE_VERSION_MINOR;
					fileHeader.ProfileHeaderSize = ProfileHeader.size();
					fileHeader.Reserved1 = 0;
					fileHeader.Reserved2 = 0;
					fileHeader.save(fs);

					int count = getSeriesCount();


					// Refreshed just before the header is written, so the header holds the current
					// channel count, date and sizes.
					updateProfileHeader();

					profileHeader_.save(fs);

					//channel info
					for (int i = 0; i < count; i++)
					{
						FileStructures.ChannelDescription channelDesc = new FileStructures.ChannelDescription();
						string name = chart_.CSeries[i].LegendText;
						// A legend text longer than 64 characters makes Array.Copy throw here, leaving
						// the file partly written.
						Array.Copy(Encoding.ASCII.GetBytes(name), channelDesc.Name, name.Count());
						channelDesc.save(fs);
					}
					//data info

					for (int i = 0; i < count; i++)
					{
						int points_count = chart_.CSeries[i].Points.Count();
						Raw.serialize(fs, points_count);
						DataPointCollection points = chart_.CSeries[i].Points;
						for (int j = 0; j < points_count; j++)
						{
							// Empty points are stored as NaN so every index still has a value.
							double value = (points[j].IsEmpty) ? Double.NaN : points[j].YValues[0];
							Raw.serialize(fs, value);
						}
					}
				}
				finally
				{
					fs.Close();
				}
			}
			#endregion

			#region open

			/// <summary>
			/// The three header checks run in this order, and each exception message names the
			/// field that failed. The profile header is read into the existing object, so
			/// descriptors set earlier are replaced by the file's values. date_ is restored only
			/// when the whole read succeeds, since an exception leaves through the finally block
			/// first.
			/// </summary>
			public void OpenProfile(string FileName)
			{
				System.IO.Stream fs = new System.IO.FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
				try
				{
					FileStructures.FileHeader fileHeader = new FileStructures.FileHeader();
					fileHeader.read(fs);
					if (fileHeader.FileTag != FILE_TAG)
					{
						fs.Close();
						throw new Exception("FILE_TAG");
					}
					if (fileHeader.FileType != FILE_TYPE)
					{
						fs.Close();
						throw new Exception("FILE_TYPE");
					}
					if (fileHeader.MagicNo != FILE_MAGIC_NO)
					{
						fs.Close();
						throw new Exception("FILE_MAGIC_NO");
					}

					this.profileHeader_.read(fs);

					// The channel count comes straight from the file and sets how many channel
					// descriptions and data blocks are read next.
					int count = profileHeader_.ProfileDescriptor.ChannelCount;
					// Series are created from the channel count in the file, in place of any the chart
					// holds. addValue later indexes these lists by channel number.
					chart_.CSeries.Clear();
					chart_.FSeries.Clear();
					chart_.createSeries(count);
					for (int i = 0; i < count; i++)
					{
						FileStructures.ChannelDescription channelDesc = new FileStructures.ChannelDescription();
						channelDesc.read(fs);
						chart_.CSeries[i].LegendText = Encoding.ASCII.GetString(channelDesc.Name);
						chart_.FSeries[i].LegendText = Encoding.ASCII.GetString(channelDesc.Name);
						// Drops the zero padding of the fixed-width name; for example, "TC-T"
						// followed by 60 NUL bytes becomes "TC-T".
						char[] c = { '\0' };
						chart_.CSeries[i].LegendText = chart_.CSeries[i].LegendText.TrimEnd(c);
						chart_.FSeries[i].LegendText = chart_.FSeries[i].LegendText.TrimEnd(c);
					}

					for (int i = 0; i < count; i++)
					{
						int points_count = 0;
						points_count = (int)Raw.deserialize(fs, points_count);
						// Times restart at tick zero for each channel, so all channels share one
						// time axis: point j is placed at j + 1 seconds, and the third point, for
						// example, sits at 00:00:03.
						DateTime start_time = new DateTime(0);
						double value = 0;
						for (int j = 0; j < points_count; j++)
						{
							start_time = start_time.AddSeconds(1);
							value = (double)Raw.deserialize(fs, value);
							chart_.addValue(i, start_time, value);
						}

					}
				}
				finally
				{
					fs.Close();
				}
				chart_.date_ = profileHeader_.ProfileDescriptor.DateTime_;
			}
			#endregion


			public ProfileDescription getProfileDescriptor()
			{
				return profileHeader_.ProfileDescriptor;
			}
		}
		#endregion
		#region exceler
		/// <summary>
		/// Writes the chart's data to a one-sheet spreadsheet with the DocumentFormat.OpenXml SDK;
		/// the style indexes it uses refer to the cell formats that CreateStylesheet2 builds.
		/// </summary>
		private class Exceler
		{
			private ChartControl chart_;
			public Exceler(ChartControl aChartControl)
			{
				chart_ = aChartControl;
			}
			/// <summary>
			/// Layout: "Date" in G1 and the recording date in H1; "Time [s]" in A2 and one header
			/// per channel from B2 on; then one row per point from row 3. The finally block closes
			/// the document even when building the sheet throws.
			/// </summary>
			public void save(String aFilepath)
			{
				SpreadsheetDocument document = SpreadsheetDocument.Create(aFilepath, SpreadsheetDocumentType.Workbook);
				try
				{
					// Add a WorkbookPart to the document.
					WorkbookPart workbookpart = document.AddWorkbookPart();
					workbookpart.Workbook = new Workbook();

					WorkbookStylesPart stylesPart1 = workbookpart.AddNewPart<WorkbookStylesPart>();
					stylesPart1.Stylesheet = CreateStylesheet2();
					stylesPart1.Stylesheet.Save();

					WorksheetPart worksheetPart = workbookpart.AddNewPart<WorksheetPart>();
					worksheetPart.Worksheet = new Worksheet(new SheetData());


					// Add Sheets to the Workbook.
					var sheets = document.WorkbookPart.Workbook.AppendChild<Sheets>(new Sheets());

					// Append a new worksheet and associate it with the workbook.
					var sheet = new Sheet()
					{
						Id = document.WorkbookPart.GetIdOfPart(worksheetPart),
						SheetId = 1,
						Name = "Sheet"
					};

					sheets.Append(sheet);

					//Add header
					SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
					Row row1 = new Row { RowIndex = 1 };
					sheetData.Append(row1);
					row1.Append(
						new Cell()
						{
							CellReference = "G1",
							CellValue = new CellValue("Date"),
							DataType = CellValues.String,
							StyleIndex = 10
						});
					row1.Append(
						new Cell()
						{
							CellReference = "H1",
							CellValue = new CellValue(chart_.date_.ToShortDateString()),
							DataType = CellValues.String,
							StyleIndex = 10
						});
					//add data
					Row row2 = new Row { RowIndex = 2 };
					sheetData.Append(row2);
					row2.Append(
						new Cell()
						{
							CellReference = "A2",
							CellValue = new CellValue("Time [s]"),
							DataType = CellValues.String,
							StyleIndex = 10
						});

					// Column A holds the time and channel j goes in column letter 1 + j; the ten
					// letters A to J reach J at the ninth channel.
					int channel_count = chart_.getSeriesCount();
					int column = 0;
					int header_row = 2;
					char[] column_letters = new char[] { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J' };
					// The header suffix and the list the values come from are both chosen from the
					// current unit, so the headers match the numbers.
					string suffix = (chart_.getTemperatureUnit() == Temperature.Unit.Celsius) ? "[°C]" : "[°F]";
					for (int i = 0; i < channel_count; i++)
					{
						var value = chart_.CSeries[i].LegendText + " " + suffix;
						row2.Append(
							new Cell()
							{
								CellReference = column_letters[(1 + i)] + "" + header_row,
								CellValue = new CellValue(value),
								DataType = CellValues.String,
								StyleIndex = 10
							});
					}
					int first_data_row = header_row + 1;
					// The number of rows comes from the first channel, and every channel is read
					// at the same index i.
					int count = chart_.CSeries[0].Points.Count();
					for (int i = 0; i < count; i++)
					{
						Row row = new Row { };
						sheetData.Append(row);
						int row_num = first_data_row + i;
						// The time column holds the point index, which equals seconds under the
						// one-point-per-second spacing used elsewhere.
						string value = i.ToString();
						row.Append(
								new Cell()
								{
									CellReference = column_letters[(column)] + "" + row_num,
									CellValue = new CellValue(value),
									DataType = CellValues.Number,
								});
						List<Series> series_list = (chart_.getTemperatureUnit() == Temperature.Unit.Celsius) ? chart_.CSeries : chart_.FSeries;
						for (int j = 0; j < channel_count; j++)
						{
							var point = series_list[j].Points[i];
							var val = (point.IsEmpty) ? Double.NaN : point.YValues[0];
							// Invariant "F" formatting uses two decimals with a dot; for example,
							// 231.456 becomes "231.46" and NaN becomes "NaN".
							var cell_value = val.ToString("F", CultureInfo.InvariantCulture);
							row.Append(
								new Cell()
								{
									CellReference = column_letters[(column + 1 + j)] + "" + row_num,
									CellValue = new CellValue(cell_value),
									DataType = CellValues.Number,
									StyleIndex = 2
								});
						}
					}
				}
				finally
				{
					// Close the document.
					document.Close();
				}
			}

			#region create styles
			private static Stylesheet CreateStylesheet()
			{
				Stylesheet styleSheet1 = new Stylesheet();

				NumberingFormats numberingFormats1 = new NumberingFormats();
				NumberingFormat numberingFormat1 = new NumberingFormat() { NumberFormatId = (UInt32Value)1U, FormatCode = "hh:mm:ss" };

				numberingFormats1.Append(numberingFormat1);

				styleSheet1.Append(numberingFormats1);
				return styleSheet1;
			}

		/// <summary>
		/// Builds the stylesheet whose cell-format positions are the StyleIndex values used by
		/// save: index 10 is bold text with the solid fill and a thin border, and index 2 applies
		/// built-in number format 4.
		/// </summary>
		private static Stylesheet CreateStylesheet2()
		{
			var ss = new Stylesheet();

			// Fonts
			var fts = new Fonts();
			var ft = new DocumentFormat.OpenXml.Spreadsheet.Font();
			var ftn = new FontName();
			ftn.Val = StringValue.FromString("Calibri");
			var ftsz = new FontSize();
			ftsz.Val = DoubleValue.FromDouble(11);
			ft.FontName = ftn;
			ft.FontSize = ftsz;
			fts.Append(ft);

			ft = new DocumentFormat.OpenXml.Spreadsheet.Font();
			ftn = new FontName();
			ftn.Val = StringValue.FromString("Calibri");
			ftsz = new FontSize();
			ftsz.Val = DoubleValue.FromDouble(11);
			var ftb = new Bold();
			ftb.Val = BooleanValue.FromBoolean(true);
			ft.FontName = ftn;
			ft.FontSize = ftsz;
			ft.Bold = ftb;
			fts.Append(ft);

			fts.Count = UInt32Value.FromUInt32((uint)fts.ChildElements.Count);

			// Fill ids 0 and 1 hold the None and Gray125 patterns the format reserves, so the
			// custom solid fill lands at id 2, which the title style uses.
			var fills = new Fills();

			// Fills 0
			var fill = new Fill();
			var patternFill = new PatternFill();
			patternFill.PatternType = PatternValues.None;
			fill.PatternFill = patternFill;
			fills.Append(fill);

			// Fills 1
			fill = new Fill();
			patternFill = new PatternFill();
			patternFill.PatternType = PatternValues.Gray125;
			fill.PatternFill = patternFill;
			fills.Append(fill);

			fill = new Fill();
			patternFill = new PatternFill();
			patternFill.PatternType = PatternValues.Solid;
			patternFill.ForegroundColor = new ForegroundColor();
			patternFill.ForegroundColor.Rgb = HexBinaryValue.FromString("00ddd9c4");
			patternFill.BackgroundColor = new BackgroundColor();
			patternFill.BackgroundColor.Rgb = patternFill.ForegroundColor.Rgb;
			fill.PatternFill = patternFill;
			fills.Append(fill);

			fills.Count = UInt32Value.FromUInt32((uint)fills.ChildElements.Count);

			//Borders
			var borders = new Borders();
			var border = new Border();
			border.LeftBorder = new LeftBorder();
			border.RightBorder = new RightBorder();
			border.TopBorder = new TopBorder();
			border.BottomBorder = new BottomBorder();
			border.DiagonalBorder = new DiagonalBorder();
			borders.Append(border);

			border = new Border();
			border.LeftBorder = new LeftBorder();
			border.LeftBorder.Style = BorderStyleValues.Thin;
			border.RightBorder = new RightBorder();
			border.RightBorder.Style = BorderStyleValues.Thin;
			border.TopBorder = new TopBorder();
			border.TopBorder.Style = BorderStyleValues.Thin;
			border.BottomBorder = new BottomBorder();
			border.BottomBorder.Style = BorderStyleValues.Thin;
			border.DiagonalBorder = new DiagonalBorder();
			borders.Append(border);






			border = new Border();
			border.LeftBorder = new LeftBorder();
			border.RightBorder = new RightBorder();
			border.TopBorder = new TopBorder();
			border.TopBorder.Style = BorderStyleValues.Thin;
			border.BottomBorder = new BottomBorder();
			border.BottomBorder.Style = BorderStyleValues.Thin;
			border.DiagonalBorder = new DiagonalBorder();
			borders.Append(border);





			borders.Count = UInt32Value.FromUInt32((uint)borders.ChildElements.Count);

			//CellStyleFormats
			var csfs = new CellStyleFormats();
			var cf = new CellFormat();
			cf.NumberFormatId = 0;
			cf.FontId = 0;
			cf.FillId = 0;
			cf.BorderId = 0;
			csfs.Append(cf);
			csfs.Count = UInt32Value.FromUInt32((uint)csfs.ChildElements.Count);

			//NumberingFormats
			uint iExcelIndex = 164;
			var nfs = new NumberingFormats();
			var cfs = new CellFormats();
			// Cell Formats
			cf = new CellFormat();
			cf.NumberFormatId = 0;
			cf.FontId = 0;
			cf.FillId = 0;
			cf.BorderId = 0;
			cf.FormatId = 0;
			cfs.Append(cf);
			NumberingFormat nfDateTime;
			// Number Formats
			NumberingFormat nfPlaceholder;
			NumberingFormat nfInt;
			NumberingFormat nfLvl1;
			NumberingFormat nfEmpty;

			// Date & Time
			nfDateTime = new NumberingFormat();
			nfDateTime.NumberFormatId = iExcelIndex++;
			nfDateTime.FormatCode = StringValue.FromString("dd/mm/yyyy hh:mm:ss");
			nfs.Append(nfDateTime);

			// Placeholder
			nfPlaceholder = new NumberingFormat();
			nfPlaceholder.NumberFormatId = iExcelIndex++;
			nfPlaceholder.FormatCode = StringValue.FromString("#,##0.0000");
			nfs.Append(nfPlaceholder);

			// Level 1
			nfLvl1 = new NumberingFormat();
			nfLvl1.NumberFormatId = iExcelIndex++;
			nfLvl1.FormatCode = StringValue.FromString("#,##0,00");
			nfs.Append(nfLvl1);

			// Empty
			nfEmpty = new NumberingFormat();
			nfEmpty.NumberFormatId = iExcelIndex++;
			nfEmpty.FormatCode = StringValue.FromString("@");
			nfs.Append(nfEmpty);

			// Integer
			nfInt = new NumberingFormat();
			nfInt.NumberFormatId = iExcelIndex++;
			nfInt.FormatCode = StringValue.FromString("#");
			nfs.Append(nfInt);



			// Date & Time
			cf = new CellFormat();
			cf.NumberFormatId = 14;
			cf.FontId = 0;
			cf.FillId = 0;
			cf.BorderId = 0;
			cf.FormatId = 0;
			cf.ApplyNumberFormat = BooleanValue.FromBoolean(true);
			cfs.Append(cf);

			// normal
			cf = new CellFormat();
			cf.NumberFormatId = 4;
			cf.FontId = 0;
			cf.FillId = 0;
			cf.BorderId = 0;
			cf.FormatId = 0;
			cf.ApplyNumberFormat = BooleanValue.FromBoolean(true);
			cfs.Append(cf);



			// Date & Time
			cf = new CellFormat();
			cf.NumberFormatId = nfDateTime.NumberFormatId;
			cf.FontId = 0;
			cf.FillId = 0;
			cf.BorderId = 0;
			cf.FormatId = 0;
			cf.ApplyNumberFormat = BooleanValue.FromBoolean(true);
			cfs.Append(cf);

			// Placeholder
			cf = new CellFormat();
			cf.NumberFormatId = nfPlaceholder.NumberFormatId;
			cf.FontId = 0;
			cf.FillId = 0;
			cf.BorderId = 0;
			cf.FormatId = 0;
			cf.ApplyNumberFormat = BooleanValue.FromBoolean(true);
			cfs.Append(cf);

			// Level 1
			cf = new CellFormat();
			cf.NumberFormatId = nfLvl1.NumberFormatId;
			cf.FontId = 0;
			cf.FillId = 0;
			cf.BorderId = 0;
			cf.FormatId = 0;
			cf.ApplyNumberFormat = BooleanValue.FromBoolean(true);
			cfs.Append(cf);

			// Empty 
			cf = new CellFormat();
			cf.NumberFormatId = nfEmpty.NumberFormatId;
			cf.FontId = 0;
			cf.FillId = 0;
			cf.BorderId = 0;
			cf.FormatId = 0;
			cf.ApplyNumberFormat = BooleanValue.FromBoolean(true);
			cfs.Append(cf);

			// Empty bold
			cf = new CellFormat();
			cf.NumberFormatId = nfEmpty.NumberFormatId;
			cf.FontId = 1;
			cf.FillId = 0;
			cf.BorderId = 0;
			cf.FormatId = 0;
			cf.ApplyNumberFormat = BooleanValue.FromBoolean(true);
			cfs.Append(cf);

			// Empty with border
			cf = new CellFormat();
			cf.NumberFormatId = nfEmpty.NumberFormatId;
			cf.FontId = 0;
			cf.FillId = 0;
			cf.BorderId = 1;
			cf.FormatId = 0;
			cf.ApplyNumberFormat = BooleanValue.FromBoolean(true);
			cfs.Append(cf);

			// Level 1 with border
			cf = new CellFormat();
			cf.NumberFormatId = nfLvl1.NumberFormatId;
			cf.FontId = 0;
			cf.FillId = 0;
			cf.BorderId = 1;
			cf.FormatId = 0;
			cf.ApplyNumberFormat = BooleanValue.FromBoolean(true);
			cfs.Append(cf);

			// Lvl Title - Header - File 
			cf = new CellFormat();
			cf.NumberFormatId = nfEmpty.NumberFormatId;
			cf.FontId = 1;
			cf.FillId = 2;
			cf.BorderId = 1;
			cf.FormatId = 0;
			cf.ApplyNumberFormat = BooleanValue.FromBoolean(true);
			cfs.Append(cf);

			// Integer with border
			cf = new CellFormat();
			cf.NumberFormatId = nfInt.NumberFormatId;
			cf.FontId = 0;
			cf.FillId = 0;
			cf.BorderId = 1;
			cf.FormatId = 0;
			cf.ApplyNumberFormat = BooleanValue.FromBoolean(true);
			cfs.Append(cf);

			// Each Count attribute is set from the number of children actually appended, so adding
			// a format or font needs no other count change.
			nfs.Count = UInt32Value.FromUInt32((uint)nfs.ChildElements.Count);
			cfs.Count = UInt32Value.FromUInt32((uint)cfs.ChildElements.Count);

			// Append all elements in Sylesheet's right order
			ss.Append(nfs);
			ss.Append(fts);
			ss.Append(fills);
			ss.Append(borders);
			ss.Append(csfs);
			ss.Append(cfs);

			CellStyles css = new CellStyles();
			CellStyle cs = new CellStyle();
			cs.Name = StringValue.FromString("Normal");
			cs.FormatId = 0;
			cs.BuiltinId = 0;
			css.Append(cs);
			css.Count = (uint)css.ChildElements.Count;
			ss.Append(css);

			var dfs = new DifferentialFormats();
			dfs.Count = 0;
			ss.Append(dfs);

			var tss = new TableStyles();
			tss.Count = 0;
			tss.DefaultTableStyle = StringValue.FromString("TableStyleMedium9");
			tss.DefaultPivotStyle = StringValue.FromString("PivotStyleLight16");
			ss.Append(tss);

			return ss;

		}
		#endregion
		
		}
		#endregion
		#region event args
		/// <summary>
		/// Holds the caller's array reference, not a copy. For addData this is the caller's aData
		/// itself; for cursor moves it is a new array with one value per channel, NaN where no
		/// point exists.
		/// </summary>
		public class DataChangedEventArgs:EventArgs
		{
			public double[] data_;
			public DateTime time_;
			public DataChangedEventArgs(DateTime aTime, double[] aData)
			{
				data_ = aData;
				time_ = aTime;
			}

		}
		#endregion
		#region scale view

		/// <summary>
		/// Lets the user drag an axis's labels to change that axis's maximum. A NaN pressed point
		/// means no drag is in progress on that axis.
		/// </summary>
		private class ScaleView
		{

			public event EventHandler	onAxisXRangeChanged;
			public event EventHandler onAxisYRangeChanged;
			private Chart chart_;
			private double mouseXpressedPoint_ = Double.NaN;
			private double mouseYpressedPoint_ = Double.NaN;
			public bool xAuto;
			public bool yAuto;

			public ScaleView(Chart aChart)
			{
				chart_ = aChart;
			}
			/// <summary>
			/// Left button only. Records the axis value under the mouse when the press lands on the
			/// X or Y axis labels; a press anywhere else leaves both points NaN, so later moves do
			/// nothing.
			/// </summary>
			public void enableScaling(MouseEventArgs e)
			{
				if (e.Button != MouseButtons.Left) return;

				mouseXpressedPoint_ = Double.NaN;
				mouseYpressedPoint_ = Double.NaN;

				HitTestResult htr = chart_.HitTest(e.X, e.Y, ChartElementType.AxisLabels);
				if (htr.Axis == chart_.ChartAreas[0].AxisX)
				{

					mouseXpressedPoint_ = htr.Axis.PixelPositionToValue(e.X);
				}
				else if (htr.Axis == chart_.ChartAreas[0].AxisY)
				{
					mouseYpressedPoint_ = htr.Axis.PixelPositionToValue(e.Y);
				}
			}

			public void disableScaling()
			{
				mouseXpressedPoint_ = Double.NaN;
				mouseYpressedPoint_ = Double.NaN;
			}

			/// <summary>
			/// Acts only while the left button is held and the mouse is over the labels of the axis
			/// that was pressed. The pressed value stays fixed while the maximum changes on every
			/// move, so each move rescales from the current scale. Exceptions from hit testing or
			/// rescaling are ignored.
			/// </summary>
			public void MouseMove(MouseEventArgs e)
			{
				if (e.Button != MouseButtons.Left) return;
				try
				{

					HitTestResult htr = chart_.HitTest(e.X, e.Y, ChartElementType.AxisLabels);
					if (htr.Axis == chart_.ChartAreas[0].AxisX)
					{
						if (!Double.IsNaN(mouseXpressedPoint_))
						{
							this.changeMaximum(htr.Axis, mouseXpressedPoint_, htr.Axis.PixelPositionToValue(e.X));
							if (onAxisXRangeChanged != null)
							{
								onAxisXRangeChanged(this, new EventArgs());
								xAuto = false;
							}
						}
					}
					else if (htr.Axis == chart_.ChartAreas[0].AxisY)
					{
						if (!Double.IsNaN(mouseYpressedPoint_))
						{
							this.changeMaximum(htr.Axis, mouseYpressedPoint_, htr.Axis.PixelPositionToValue(e.Y));
							if (onAxisYRangeChanged != null)
							{
								onAxisYRangeChanged(this, new EventArgs());
								yAuto = false;
							}
						}
					}
				}
				catch (Exception)
				{ };
			}


			/// <summary>
			/// The ratio reduces to Maximum × old / new, which puts the pressed value under the
			/// mouse when the minimum is 0. For example, Maximum 360, pressed at 180, mouse now
			/// reading 90 gives 720. Nothing changes while the axis is zoomed, when the new value
			/// is 0, or when the result would not exceed the minimum.
			/// </summary>
			private void changeMaximum(Axis aAxis, double aOldValue, double aNewValue)
			{
				if (aAxis.ScaleView.IsZoomed) return;
				if (aNewValue == 0) return;

				double oldPixelScale = aAxis.Maximum / aOldValue;
				double newPixelScale = aAxis.Maximum / aNewValue;

				if (oldPixelScale == 0) return;

				double newAxisMaximum = aAxis.Maximum * (newPixelScale / oldPixelScale);


				if (newAxisMaximum > aAxis.Minimum)
					aAxis.Maximum = newAxisMaximum;
			}


		}
		#endregion
    }
}
