/*
 * Drives MainForm end to end against the oven on OvenFixture's ports: start-up, connecting with
 * chosen licence files, monitoring, unit switching, profiles, export, cursor readout and the about
 * text. Each test starts one form, works it through its menus or internal methods, and waits on
 * the status line for results that arrive asynchronously. The constructor records the configured
 * licence path, and Dispose restores it along with the Celsius unit, so settings one test writes
 * do not carry into the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using License;
using OvenMonitor.Tools;
using Xunit;

namespace OvenMonitor.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection run one at a time, so these tests and ModbusTests never
    /// use the oven port at the same moment.
    /// </summary>
    [Collection("oven")]
    public class MainFormTests : IDisposable
    {
        // Under Mono, closing one registry key (a collected AppCfg does) breaks every other key
        // open on the same path, so no AppCfg of the tests is collected during the run.
        private static readonly List<object> keptAlive_ = new List<object>();
        private readonly AppCfg cfg_ = new AppCfg();
        private readonly string licensePath_;
        private readonly string file_ = Path.GetTempFileName();
        private MainForm form_;

        public MainFormTests()
        {
            // Saved so that Dispose can restore the configured path.
            licensePath_ = cfg_.getLicenseKeyPath();
            keptAlive_.Add(cfg_);
        }

        public void Dispose()
        {
            // Every test calls start, which sets form_; Dispose relies on that.
            form_.disconnect();
            form_.Dispose();                                                    // no closing question
            cfg_.setLicenseKeyPath(licensePath_);
            cfg_.setTemperatureUnit(Temperature.Unit.Celsius);
            File.Delete(file_);
        }

        private MainForm start(string aPort = OvenFixture.PORT)
        {
            form_ = new MainForm(aPort);
            keptAlive_.Add(form_);
            form_.Show();
            // Lets the form process its pending messages after Show, so it is loaded before the
            // test acts.
            Application.DoEvents();
            return form_;
        }

        private ToolStripMenuItem menu(string aMenu, string aItem)
        {
            // Items are matched by their text, including the & mnemonic. Single throws if the menu
            // or item is missing or appears twice.
            ToolStripMenuItem top = form_.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == aMenu);
            return top.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == aItem);
        }

        private string connectWithLicence(byte[] aLicence)
        {
            File.WriteAllBytes(file_, aLicence);
            cfg_.setLicenseKeyPath(file_);
            // A fresh AppCfg must read the path back, which shows the setting was stored and not
            // just held in cfg_.
            AppCfg next = new AppCfg();
            keptAlive_.Add(next);
            Assert.Equal(file_, next.getLicenseKeyPath());
            start();
            menu("&Device", "&Connect").PerformClick();
            // Connecting is asynchronous, so this waits up to 5 s for a status that begins with
            // Licence.
            Assert.True(OvenFixture.waitUntil(() => form_.statusLabel.Text.StartsWith("Licence"), 5000), form_.statusLabel.Text);
            OvenFixture.waitUntil(() => false, 1500);                           // no monitoring follows
            Assert.Empty(form_.chart_.CSeries[0].Points);
            return form_.statusLabel.Text;
        }

        private static byte[] licenceWithoutKeys()
        {
            MemoryStream stream = new MemoryStream();
            new LicenseKey().save(stream);
            return stream.ToArray();
        }

        [Fact]
        public void startShowsTitleChartMenuAndStatus()
        {
            start();

            Assert.Equal("X-306 Oven Monitor", form_.Text);
            Assert.Equal(new[] { "&File", "&Device", "&Options", "&Help" }, form_.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));
            Assert.Equal(4, form_.chart_.getSeriesCount());
            Assert.Equal("Not connected", form_.statusLabel.Text);
        }

        [Fact]
        public void connectReadsTheOvenAndRefusesWithoutValidLicence()
        {
            // A licence without keys gives FAIL, yet the device and soft descriptors still hold
            // values read from the oven.
            Assert.Equal("Licence: FAIL", connectWithLicence(licenceWithoutKeys()));
            Assert.NotEqual(0, form_.chart_.getProfileDescriptor().DeviceDesc.SerialNo);
            Assert.NotEqual(0, form_.chart_.getProfileDescriptor().DeviceSoft.RegMapRevision);
        }

        [Fact]
        public void chosenLicenceFileIsReadAndAnUnreadableOneRefused()
        {
            byte[] licence = licenceWithoutKeys();
            // Corrupting the file tag makes the licence unreadable, and the status names the
            // ReadError.
            licence[0] ^= 0x55;

            Assert.Contains("ReadError", connectWithLicence(licence));
        }

        [Fact]
        public void monitoringAddsTheOvenTemperaturesEverySecond()
        {
            start();
            form_.openConnection();
            form_.startMonitoring();

            Assert.True(OvenFixture.waitUntil(() => form_.chart_.CSeries[3].Points.Count >= 2, 5000));
            // Sample times count from DateTime(0), one second apart, so the second sample sits at
            // 2 s (compared to 12 decimals).
            Assert.Equal(new DateTime(0).AddSeconds(2).ToOADate(), form_.chart_.CSeries[0].Points[1].XValue, 12);
            Assert.All(form_.chart_.CSeries, s => Assert.InRange(s.Points[0].YValues[0], 20, 200));
        }

        [Fact]
        public void monitoringWithoutRepliesAddsNothingAndSaysWhy()
        {
            start(OvenFixture.SILENT_PORT);
            form_.openConnection();
            form_.startMonitoring();

            // A port with no replies leaves the status at the unknown error text and adds no
            // points.
            Assert.True(OvenFixture.waitUntil(() => form_.statusLabel.Text == "unknown error", 5000), form_.statusLabel.Text);
            Assert.Empty(form_.chart_.CSeries[0].Points);
        }

        [Fact]
        public void unitMenuSwitchesTheChartAndIsKept()
        {
            start();
            menu("&Options", "°&F").PerformClick();

            Assert.Equal(Temperature.Unit.Fahrenheit, form_.chart_.getTemperatureUnit());
            // A fresh AppCfg confirms that the unit was stored.
            AppCfg next = new AppCfg();
            keptAlive_.Add(next);
            Assert.Equal(Temperature.Unit.Fahrenheit, next.getTemperatureUnit());
            Assert.True(menu("&Options", "°&F").Checked);
        }

        [Fact]
        public void savedProfileOpensInAFreshChart()
        {
            start();
            ChartControl first = form_.chart_;
            first.addData(new DateTime(0).AddSeconds(1), new double[] { 1, 2, 3, 4 });
            form_.saveProfile(file_);
            form_.openProfile(file_);

            // Opening a profile replaces the chart with a new ChartControl instead of refilling
            // the old one.
            Assert.NotSame(first, form_.chart_);
            Assert.Equal(4, form_.chart_.CSeries[3].Points[0].YValues[0]);
            // 2000 bytes of text fail the first header check, the file tag. The form reports this
            // in the status line instead of throwing.
            File.WriteAllText(file_, new string('x', 2000));
            form_.openProfile(file_);
            Assert.Equal("Open profile: FILE_TAG", form_.statusLabel.Text);
        }

        [Fact]
        public void exportHoldsTheShownUnitWithItsSuffix()
        {
            start();
            form_.chart_.addData(new DateTime(0).AddSeconds(1), new double[] { 21, 2, 3, -5.5 });
            menu("&Options", "°&F").PerformClick();
            form_.exportToExcel(file_);

            using (SpreadsheetDocument document = SpreadsheetDocument.Open(file_, false))
            {
                var cells = document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Cell>()
                    .ToDictionary(c => c.CellReference.Value, c => c.CellValue.Text);
                // Row 2 holds the headers with the unit suffix, and row 3 holds the first sample
                // converted to °F with two decimals: 21 °C gives 69.80, and -5.5 °C in column E
                // gives -5.5 × 1.8 + 32 = 22.10.
                Assert.Equal("Front heater [°F]", cells["B2"]);
                Assert.Equal("69.80", cells["B3"]);
                Assert.Equal("22.10", cells["E3"]);
            }
        }

        [Fact]
        public void cursorValuesAreShownInTheStatusLine()
        {
            start();
            for (int n = 1; n <= 600; n++)
            {
                // The front heater value equals the sample's second, so the readout can be checked
                // against the time shown next to it.
                form_.chart_.addData(new DateTime(0).AddSeconds(n), new double[] { n, 2, 3, 4 });
            }
            form_.chart_.Controls.OfType<ToolStrip>().Single().Items[4].PerformClick();
            var plot = form_.chart_.chart1;
            ChartControlTests.mouse(plot, "MouseMove", MouseButtons.None, plot.Width / 2, plot.Height / 2);

            // The status line starts with an hh:mm:ss time. After a three-space separator, the
            // next field must be that many seconds with one decimal and the °C unit.
            int seconds = (int)TimeSpan.Parse(form_.statusLabel.Text.Substring(0, 8)).TotalSeconds;
            Assert.Equal(seconds.ToString("F1") + " °C", form_.statusLabel.Text.Split(new[] { "   " }, StringSplitOptions.None)[1]);
        }

        [Fact]
        public void aboutNamesProductVersionAndMaker()
        {
            string about = start().aboutText();

            Assert.StartsWith("X-306 Oven Monitor" + Environment.NewLine + "Version 2.0.0.0", about);
            Assert.Contains("Lanvilin", about);
            Assert.Contains("Copyright", about);
        }
    }
}
