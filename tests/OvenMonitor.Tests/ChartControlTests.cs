/*
 * Exercises ChartControl through its public methods and its toolbar, and by reflection through its
 * protected mouse handlers and its private print handler. Most tests build a chart with
 * chartWithData, act on it, and read the result back from the series, from the axes of chart1 or
 * from a saved file. Each test instance gets its own temporary file, which xUnit removes through
 * Dispose after the test. MainFormTests also uses the mouse helper to move the pointer over a
 * chart.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using OvenMonitor.Registers;
using OvenMonitor.Tools;
using Xunit;

namespace OvenMonitor.Tests
{
    public class ChartControlTests : IDisposable
    {
        /// <summary>
        /// Path.GetTempFileName creates an empty file, so Dispose always has a file to delete, even
        /// when a test never saves.
        /// </summary>
        private readonly string file_ = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file_);
        }

        /// <summary>
        /// Builds a chart with four series and aCount samples, one per second starting one second
        /// after DateTime(0). Sample n holds 20+n, 30+n, 40+n and a constant -5.5, so with aCount 3
        /// the first series reads 21, 22, 23. An aCount of 0 leaves every series empty.
        /// </summary>
        internal static ChartControl chartWithData(int aCount)
        {
            ChartControl chart = new ChartControl();
            chart.createSeries(4);
            for (int n = 1; n <= aCount; n++)
            {
                chart.addData(new DateTime(0).AddSeconds(n), new double[] { 20 + n, 30 + n, 40 + n, -5.5 });
            }
            return chart;
        }

        /// <summary>
        /// Calls Control's protected On&lt;aEvent&gt; handler by reflection, so a test can feed a
        /// mouse event without a real pointer. aEvent must name such a handler, for example
        /// MouseDown or MouseMove; otherwise GetMethod returns null and the Invoke call throws.
        /// </summary>
        internal static void mouse(Control aControl, string aEvent, MouseButtons aButton, int aX, int aY)
        {
            typeof(Control).GetMethod("On" + aEvent, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(aControl, new object[] { new MouseEventArgs(aButton, 0, aX, aY, 0) });
        }

        [Fact]
        public void profileKeepsChannelsValuesDateAndDescriptor()
        {
            ChartControl chart = chartWithData(3);
            // The descriptor words are 100, 200 … 1600, so the assertions below tie SerialNo to
            // the seventh word (700) and Date1 to the sixteenth (1600). The soft descriptor's Id
            // is its third word, 9.
            chart.setDeviceDescriptor(new DeviceDescriptor(Enumerable.Range(1, 16).Select(i => (ushort)(i * 100)).ToArray()));
            chart.setSoftDescriptor(new SoftDescriptor(new ushort[] { 7, 8, 9, 10 }));
            chart.Save(file_);

            // In the saved file, the first series' legend text sits at byte 1280 as ASCII followed
            // by a NUL.
            Assert.Equal("Front heater\0", Encoding.ASCII.GetString(File.ReadAllBytes(file_), 1280, 13));
            ChartControl opened = new ChartControl();
            opened.Open(file_);
            Assert.Equal(new[] { "Front heater", "Rear heater", "TC-T", "TC-B" }, opened.CSeries.Select(s => s.LegendText));
            Assert.Equal(new[] { 21.0, 22.0, 23.0 }, opened.CSeries[0].Points.Select(p => p.YValues[0]));
            Assert.Equal(-5.5, opened.CSeries[3].Points[2].YValues[0]);
            Assert.Equal(new DateTime(0).AddSeconds(3).ToOADate(), opened.CSeries[0].Points[2].XValue);
            ChartControl.ProfileDescription description = opened.getProfileDescriptor();
            // The save time survives the round trip, compared as OADate.
            Assert.Equal(chart.getProfileDescriptor().DateTime_.ToOADate(), description.DateTime_.ToOADate());
            Assert.Equal(700, description.DeviceDesc.SerialNo);
            Assert.Equal(1600, description.DeviceDesc.Date1);
            Assert.Equal(9, description.DeviceSoft.Id);

            chart.Open(file_);                                                  // in place of the chart's own series
            // Opening replaces the series rather than appending to them: there are still four
            // series with three points each, not six.
            Assert.Equal(4, chart.getSeriesCount());
            Assert.Equal(3, chart.CSeries[0].Points.Count);
        }

        /// <summary>
        /// Flipping bits with XOR 0x55 in one header field must make Open throw a plain Exception
        /// named after that field: offset 0 is the tag, 4 the magic number, 8 the file type.
        /// Assert.Throws needs the exact type Exception, not a subclass.
        /// </summary>
        [Theory]
        [InlineData(0, "FILE_TAG")]
        [InlineData(8, "FILE_TYPE")]
        [InlineData(4, "FILE_MAGIC_NO")]
        public void fileThatIsNoProfileIsRefused(int aOffset, string aMessage)
        {
            chartWithData(1).Save(file_);
            byte[] bytes = File.ReadAllBytes(file_);
            bytes[aOffset] ^= 0x55;
            File.WriteAllBytes(file_, bytes);

            Assert.Equal(aMessage, Assert.Throws<Exception>(() => new ChartControl().Open(file_)).Message);
        }

        [Fact]
        public void printedPageHoldsTheChart()
        {
            ChartControl chart = chartWithData(3);
            chart.setXAxisAuto();
            chart.setYAxisAuto();
            using (Bitmap page = new Bitmap(850, 1100))
            using (Graphics graphics = Graphics.FromImage(page))
            {
                graphics.Clear(Color.White);
                // pd_PrintPage receives empty margin and page bounds and a landscape page. The
                // page is a white 850 by 1100 bitmap, so the pixels it draws can be counted.
                PrintPageEventArgs e = new PrintPageEventArgs(graphics, Rectangle.Empty, Rectangle.Empty, new PageSettings { Landscape = true });
                // The print handler is private, so it is invoked by reflection with a null sender.
                typeof(ChartControl).GetMethod("pd_PrintPage", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(chart, new object[] { null, e });

                // Pure red pixels count as the front heater's line; more than 100 of them show
                // that the plotted data reached the page.
                int red = 0;
                for (int x = 0; x < page.Width; x++)
                    for (int y = 0; y < page.Height; y++)
                        if (page.GetPixel(x, y).ToArgb() == Color.Red.ToArgb()) red++;
                Assert.True(red > 100, red + " pixels of the front heater's line");
            }
        }

        [Fact]
        public void unitSwitchShowsFahrenheitValues()
        {
            ChartControl chart = chartWithData(1);
            // 21 °C becomes 21 × 9 / 5 + 32 = 69.8 °F, compared to nine decimals. Switching back
            // must give exactly 21 again.
            chart.setTemperatureUnit(Temperature.Unit.Fahrenheit);

            Assert.Equal(69.8, chart.chart1.Series[0].Points[0].YValues[0], 9);
            Assert.EndsWith("°F", chart.chart1.ChartAreas[0].AxisY.LabelStyle.Format);
            chart.setTemperatureUnit(Temperature.Unit.Celsius);
            Assert.Equal(21, chart.chart1.Series[0].Points[0].YValues[0]);
        }

        [Fact]
        public void axisRangesFallBackToDefaultsWithoutData()
        {
            // With no data, auto ranges cannot come from points. setXAxisAuto and setYAxisAuto
            // then fall back to a 10-minute X axis and a Y maximum of 360, whatever range was set
            // before, and both report that they are not auto. Once a point exists at 30 minutes,
            // both become auto and the X maximum follows that time.
            ChartControl chart = chartWithData(0);
            Axis x = chart.chart1.ChartAreas[0].AxisX;
            chart.setXAxisRange(TimeSpan.FromMinutes(20));
            chart.setYAxisRange(500);
            chart.setXAxisAuto();
            chart.setYAxisAuto();

            Assert.Equal(new DateTime(0).AddMinutes(10).ToOADate(), x.Maximum);
            Assert.Equal(360, chart.chart1.ChartAreas[0].AxisY.Maximum);
            Assert.False(chart.isXAuto() || chart.isYAuto());
            chart.addData(new DateTime(0).AddMinutes(30), new double[] { 400, 0, 0, 0 });
            chart.setXAxisAuto();
            chart.setYAxisAuto();
            Assert.True(chart.isXAuto() && chart.isYAuto());
            Assert.Equal(new DateTime(0).AddMinutes(30).ToOADate(), x.Maximum, 9);
        }

        [Fact]
        public void unsavedDataIsNotedUntilSaved()
        {
            ChartControl chart = chartWithData(0);
            Assert.True(chart.isSaved());
            chart.addData(new DateTime(0).AddSeconds(1), new double[] { 1, 2, 3, 4 });
            Assert.False(chart.isSaved());
            chart.Save(file_);
            Assert.True(chart.isSaved());

            chart.addData(new DateTime(0).AddSeconds(2), new double[] { 5, 6 });     // fewer values than series
            Assert.Equal(6, chart.CSeries[1].Points[1].YValues[0]);
            // A series beyond the given values gets no point, so the third series still holds only
            // its first one.
            Assert.Single(chart.CSeries[2].Points);
        }

        [Fact]
        public void toolbarZoomsGridsAndViewsAll()
        {
            ChartControl chart = chartWithData(0);
            ToolStripItemCollection tools = chart.Controls.OfType<ToolStrip>().Single().Items;
            Axis x = chart.chart1.ChartAreas[0].AxisX;
            Axis y = chart.chart1.ChartAreas[0].AxisY;
            // This is the default X maximum with no data; the zoom steps below are scaled from it.
            double span = x.Maximum;

            tools[1].PerformClick();                                            // zoom in
            // One zoom in shows three quarters of each axis: the Y default of 360 gives 270.
            Assert.Equal(span * 0.75, x.ScaleView.ViewMaximum, 9);
            Assert.Equal(270, y.ScaleView.ViewMaximum, 9);
            tools[1].PerformClick();
            tools[2].PerformClick();                                            // zoom out
            // Two zoom-ins followed by one zoom-out land back at the one-step view.
            Assert.Equal(span * 0.75, x.ScaleView.ViewMaximum, 9);
            Assert.Equal(270, y.ScaleView.ViewMaximum, 9);

            tools[3].PerformClick();                                            // grid off
            Assert.False(x.MajorGrid.Enabled || y.MajorGrid.Enabled);

            chart.addData(new DateTime(0).AddMinutes(30), new double[] { 400, 0, 0, 0 });
            tools[0].PerformClick();                                            // view all
            // View all rescales to the data, so the 400 point sets the Y maximum.
            Assert.Equal(400, y.Maximum, 9);
        }

        [Fact]
        public void draggingAxisLabelsRescalesTheAxis()
        {
            ChartControl chart = chartWithData(0);
            Form form = new Form();
            form.Controls.Add(chart);
            chart.Dock = DockStyle.Fill;
            // The chart must be laid out on a shown form before HitTest and the pixel conversions
            // return real positions.
            form.Show();
            Application.DoEvents();
            Chart plot = chart.chart1;
            Axis y = plot.ChartAreas[0].AxisY;
            // Scans from the left, at mid-height, for the first pixel that hits the Y axis labels;
            // a drag there grabs the axis.
            int left = Enumerable.Range(0, plot.Width).First(i => plot.HitTest(i, plot.Height / 2, ChartElementType.AxisLabels).Axis == y);
            int from = plot.Height / 2, to = plot.Height / 2 + 40;
            // Dragging 40 pixels down from the middle must stretch the axis so that its maximum
            // becomes 360 times the value at the press divided by the value at the release. The
            // lower pixel holds the smaller value, so the ratio is above 1 and the axis grows.
            double ratio = y.PixelPositionToValue(from) / y.PixelPositionToValue(to);

            mouse(plot, "MouseDown", MouseButtons.Left, left, from);
            mouse(plot, "MouseMove", MouseButtons.Left, left, to);

            Assert.Equal(360 * ratio, y.Maximum, 6);
            // An axis rescaled by dragging no longer counts as auto.
            Assert.False(chart.isYAuto());
            form.Close();
        }
    }
}
