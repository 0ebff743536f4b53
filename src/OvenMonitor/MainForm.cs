/*
 * Windows Forms window that connects to the oven over Modbus, reads its device and soft
 * descriptors, checks the licence file against the device, and then polls four temperature
 * registers once a second into the chart. Control runs as a chain: connect sends the
 * device-descriptor read, and each reply, brought back to the UI thread by BeginInvoke, picks the
 * next step in registersRead. Any failure before monitoring disconnects, while a failed
 * temperature read is skipped. Profiles are opened, saved, exported and printed through the chart,
 * and the unit stored in AppCfg drives the chart's display unit.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using License;
using Modbus;
using OvenMonitor.Registers;
using OvenMonitor.Tools;

namespace OvenMonitor
{
    /// <summary>
    /// Main window: the chart, the menu and the status line. It reads the oven's descriptors,
    /// checks the licence against them and only then monitors the temperatures.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Start register of the temperatures; the descriptors start at 0 and 16, so all three
        /// start registers differ and registersRead's switch can tell the replies apart by start
        /// register alone.
        /// </summary>
        private const ushort TEMPERATURE_REGISTER = 32;
        /// <summary>
        /// Also the number of chart series created in the constructor and the length of each sample
        /// array.
        /// </summary>
        private const ushort TEMPERATURE_COUNT = 4;

        private string portName_;
        private AppCfg appCfg_;
        private ModbusConnection connection_ = null;
        private ModbusClient client_ = null;
        /// <summary>
        /// Set from the device-descriptor reply and read by checkLicense; connect clears it before
        /// each new chain.
        /// </summary>
        private DeviceDescriptor device_ = null;
        /// <summary>
        /// Counts samples since startMonitoring; each sample's timestamp is that many seconds after
        /// DateTime(0), so the third sample shows as 00:00:03.
        /// </summary>
        private int sampleNo_ = 0;

        internal ChartControl chart_;
        private System.ComponentModel.IContainer components = null;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileMenu;
        private ToolStripMenuItem openMenuItem;
        private ToolStripMenuItem saveMenuItem;
        private ToolStripMenuItem exportMenuItem;
        private ToolStripMenuItem printMenuItem;
        private ToolStripMenuItem exitMenuItem;
        private ToolStripMenuItem deviceMenu;
        private ToolStripMenuItem connectMenuItem;
        private ToolStripMenuItem disconnectMenuItem;
        private ToolStripMenuItem optionsMenu;
        private ToolStripMenuItem celsiusMenuItem;
        private ToolStripMenuItem fahrenheitMenuItem;
        private ToolStripMenuItem licenseMenuItem;
        private ToolStripMenuItem helpMenu;
        private ToolStripMenuItem aboutMenuItem;
        private StatusStrip statusStrip1;
        internal ToolStripStatusLabel statusLabel;
        private Timer timer1;

        public MainForm(string aPortName)
        {
            portName_ = aPortName;
            InitializeComponent();
            this.Text = ApplicationInfo.Title;
            appCfg_ = new AppCfg();
            appCfg_.onDataChanged += appCfg_onDataChanged;
            ChartControl chart = new ChartControl();
            chart.createSeries(TEMPERATURE_COUNT);
            setChart(chart);
            // Needs chart_ to be set, so it has to come after setChart.
            updateTemperatureUnit();
        }

        #region chart

        /// <summary>
        /// Swaps in a new chart and disposes the old one; the cursor handler is subscribed on each
        /// new instance.
        /// </summary>
        private void setChart(ChartControl aChart)
        {
            if (chart_ != null)
            {
                this.Controls.Remove(chart_);
                chart_.Dispose();
            }
            chart_ = aChart;
            chart_.Dock = DockStyle.Fill;
            chart_.onCursorPosChanged += chart_onCursorPosChanged;
            this.Controls.Add(chart_);
            // Docked controls fill the space the others leave only when they are frontmost, so
            // this keeps the chart clear of the menu and status strip.
            chart_.BringToFront();
        }

        /// <summary>
        /// The chart reports the cursor values in °C, whatever unit it shows.
        /// </summary>
        void chart_onCursorPosChanged(object sender, ChartControl.DataChangedEventArgs e)
        {
            // Shows the time, then each value with one decimal, for example 00:00:03   181.5 °C
            // 182.0 °C.
            setStatus(e.time_.ToString("HH:mm:ss") + "   " + string.Join("   ", e.data_.Select(v => v.ToString("F1") + " °C")));
        }

        void appCfg_onDataChanged(object sender, EventArgs e)
        {
            updateTemperatureUnit();
        }

        private void updateTemperatureUnit()
        {
            // Runs from the constructor and on every AppCfg change, keeping the chart and both
            // menu checks in step with the configured unit.
            Temperature.Unit unit = appCfg_.getTemperatureUnit();
            chart_.setTemperatureUnit(unit);
            celsiusMenuItem.Checked = unit == Temperature.Unit.Celsius;
            fahrenheitMenuItem.Checked = unit == Temperature.Unit.Fahrenheit;
        }

        internal void setStatus(string aText)
        {
            statusLabel.Text = aText;
        }

        #endregion

        #region device

        internal void openConnection()
        {
            // connect calls disconnect first, so the previous connection is closed before this
            // field is overwritten.
            connection_ = new ModbusConnection();
            connection_.open(portName_);
            client_ = new ModbusClient();
            client_.assignModbusConnection(connection_);
            // Subscribed before connect sends its first request, so the first reply has a handler.
            client_.onHoldingRegistersRead += client_onHoldingRegistersRead;
            client_.onTranslateExceptionCode += client_onTranslateExceptionCode;
        }

        /// <summary>
        /// Reads the device descriptor; its reply asks for the soft descriptor, whose reply checks
        /// the licence.
        /// </summary>
        internal void connect()
        {
            // Stops earlier polling and closes the previous port so the same port can be opened
            // again.
            disconnect();
            device_ = null;
            try
            {
                openConnection();
                // The reply to this read continues the chain in registersRead.
                client_.readHoldingRegisters(DeviceDescriptor.FIRST_REGISTER, DeviceDescriptor.REGISTER_COUNT);
                setStatus("Connecting to " + portName_);
            }
            catch (Exception ex)
            {
                setStatus(portName_ + ": " + ex.Message);
                // Closes a connection that opened but whose first request failed; if opening
                // itself failed, connection_ is still null and only the timer stops.
                disconnect();
            }
        }

        internal void disconnect()
        {
            timer1.Stop();
            if (connection_ != null)
            {
                // close clears the transaction queue, so reads still waiting there are not sent.
                connection_.close();
                connection_ = null;
            }
        }

        /// <summary>
        /// Only a licence that validates PASS for the connected oven starts monitoring.
        /// </summary>
        private void checkLicense()
        {
            LicenseKey key = new LicenseKey();
            LicenseKey.ValidationResult result;
            try
            {
                // The path comes from AppCfg; a missing or unreadable file throws into the catch
                // below, which disconnects.
                using (FileStream stream = new FileStream(appCfg_.getLicenseKeyPath(), FileMode.Open, FileAccess.Read))
                {
                    key.load(stream);
                }
                // Binds the key to the type, model and serial number from the device descriptor
                // read earlier in the chain.
                key.setDevice(new LicenseKey.Device(device_.type, device_.model, device_.serialNo));
                result = key.validateAny();
            }
            catch (Exception ex)
            {
                // Any exception from loading, binding or validating ends up here, not only file
                // errors.
                setStatus("Licence file cannot be read (" + ex.GetType().Name + "): " + ex.Message);
                disconnect();
                return;
            }
            // Any result other than PASS is shown by name and ends the connection before the timer
            // starts.
            if (result != LicenseKey.ValidationResult.PASS)
            {
                setStatus("Licence: " + result);
                disconnect();
                return;
            }
            startMonitoring();
        }

        internal void startMonitoring()
        {
            // Clears earlier data and restarts the sample count, so timestamps begin again at one
            // second.
            chart_.clear();
            sampleNo_ = 0;
            timer1.Start();
            setStatus("Monitoring " + portName_);
        }

        void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                // Called on every tick without waiting for the previous reply.
                client_.readHoldingRegisters(TEMPERATURE_REGISTER, TEMPERATURE_COUNT);
            }
            catch (Exception ex)
            {
                setStatus(ex.Message);
            }
        }

        // Client events arrive on the connection's thread.
        void client_onHoldingRegistersRead(object sender, MultipleRegistersAccessEventArgs e)
        {
            // Moves the work to the UI thread, since registersRead touches the chart, the timer
            // and the status label; BeginInvoke does not block the worker.
            BeginInvoke(new Action(() => registersRead(e)));
        }

        void client_onTranslateExceptionCode(object sender, TranslateExceptionCodeEventArgs e)
        {
            // Same thread hand-over as for register reads; only the translated text is used.
            BeginInvoke(new Action(() => setStatus(e.text_)));
        }

        private void registersRead(MultipleRegistersAccessEventArgs e)
        {
            // A missing reply or one with a bad checksum leaves reply_ at a value other than
            // NORMAL_REPLY.
            if (e.info_.reply_ != ServerReply.NORMAL_REPLY)
            {
                // A failed descriptor read ends the connection; a failed temperature read is
                // skipped and the next tick tries again.
                if (e.startRegister_ != TEMPERATURE_REGISTER)
                    disconnect();
                return;
            }
            // The start register tells which step of the chain this reply belongs to.
            switch (e.startRegister_)
            {
                case DeviceDescriptor.FIRST_REGISTER:
                    device_ = new DeviceDescriptor(e.registers_);
                    chart_.setDeviceDescriptor(device_);
                    // Requested only after device_ is stored, because checkLicense, two steps on,
                    // needs it.
                    client_.readHoldingRegisters(SoftDescriptor.FIRST_REGISTER, SoftDescriptor.REGISTER_COUNT);
                    break;
                case SoftDescriptor.FIRST_REGISTER:
                    chart_.setSoftDescriptor(new SoftDescriptor(e.registers_));
                    // Reached only after both descriptors have been read, in that order.
                    checkLicense();
                    break;
                case TEMPERATURE_REGISTER:
                    double[] values = new double[TEMPERATURE_COUNT];
                    for (int i = 0; i < values.Length; i++)
                    {
                        // The cast to short makes the value signed: 0xFFF6 becomes -10 and gives
                        // -1.0 °C, while 1815 gives 181.5 °C.
                        values[i] = (short)e.registers_[i] / 10.0;          // signed tenths of °C
                    }
                    chart_.addData(new DateTime(0).AddSeconds(++sampleNo_), values);
                    break;
            }
        }

        #endregion

        #region files

        internal void openProfile(string aFileName)
        {
            // Loads into a new chart first, so a failed open leaves the current chart and
            // connection untouched.
            ChartControl chart = new ChartControl();
            try
            {
                chart.Open(aFileName);
            }
            catch (Exception ex)
            {
                chart.Dispose();
                setStatus("Open profile: " + ex.Message);
                return;
            }
            disconnect();                                                       // live data would mix into the profile
            setChart(chart);
            // Applies the configured unit to the newly loaded chart.
            updateTemperatureUnit();
            setStatus(aFileName);
        }

        internal void saveProfile(string aFileName)
        {
            try
            {
                chart_.Save(aFileName);
                setStatus(aFileName);
            }
            catch (Exception ex)
            {
                setStatus("Save profile: " + ex.Message);
            }
        }

        internal void exportToExcel(string aFileName)
        {
            try
            {
                chart_.exportToExcel(aFileName);
                setStatus(aFileName);
            }
            catch (Exception ex)
            {
                setStatus("Export to Excel: " + ex.Message);
            }
        }

        private string askFileName(FileDialog aDialog, string aFilter)
        {
            aDialog.Filter = aFilter;
            // Null when the dialog is cancelled, which callers treat as doing nothing.
            return aDialog.ShowDialog(this) == DialogResult.OK ? aDialog.FileName : null;
        }

        private bool saveProfileAs()
        {
            string file = askFileName(new SaveFileDialog(), "All files (*.*)|*.*");
            if (file != null) saveProfile(file);
            // Reports only whether a file was chosen; saveProfile reports its own errors in the
            // status line.
            return file != null;
        }

        #endregion

        #region menu

        void openMenuItem_Click(object sender, EventArgs e)
        {
            string file = askFileName(new OpenFileDialog(), "All files (*.*)|*.*");
            if (file != null) openProfile(file);
        }

        void saveMenuItem_Click(object sender, EventArgs e)
        {
            saveProfileAs();
        }

        void exportMenuItem_Click(object sender, EventArgs e)
        {
            string file = askFileName(new SaveFileDialog(), "Excel workbook (*.xlsx)|*.xlsx");
            if (file != null) exportToExcel(file);
        }

        void printMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                chart_.print();
            }
            catch (Exception ex)
            {
                setStatus("Print: " + ex.Message);
            }
        }

        void exitMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        void connectMenuItem_Click(object sender, EventArgs e)
        {
            connect();
        }

        void disconnectMenuItem_Click(object sender, EventArgs e)
        {
            disconnect();
            setStatus("Disconnected");
        }

        void celsiusMenuItem_Click(object sender, EventArgs e)
        {
            appCfg_.setTemperatureUnit(Temperature.Unit.Celsius);
            // The menu checks are not set here; updateTemperatureUnit sets them when AppCfg raises
            // onDataChanged.
            appCfg_.update();
        }

        void fahrenheitMenuItem_Click(object sender, EventArgs e)
        {
            appCfg_.setTemperatureUnit(Temperature.Unit.Fahrenheit);
            appCfg_.update();
        }

        void licenseMenuItem_Click(object sender, EventArgs e)
        {
            string file = askFileName(new OpenFileDialog(), "Licence file (*.lic)|*.lic|All files (*.*)|*.*");
            // Only stores the path; the file is read at the next licence check during connect.
            if (file != null) appCfg_.setLicenseKeyPath(file);
        }

        void aboutMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show(this, aboutText(), "About " + Text);
        }

        internal string aboutText()
        {
            return ApplicationInfo.ProductName + Environment.NewLine +
                "Version " + ApplicationInfo.Version + Environment.NewLine +
                ApplicationInfo.Description + Environment.NewLine +
                ApplicationInfo.CopyrightHolder + Environment.NewLine +
                ApplicationInfo.CompanyName;
        }

        /// <summary>
        /// Unsaved data asks once whether to save it first.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Asks only when the chart reports unsaved data; Yes followed by a cancelled save
            // dialog also keeps the window open.
            if (!chart_.isSaved())
            {
                DialogResult answer = MessageBox.Show(this, "The profile is not saved. Save it before closing?", Text,
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (answer == DialogResult.Cancel || (answer == DialogResult.Yes && !saveProfileAs()))
                    e.Cancel = true;
            }
            // Only a close that goes ahead disconnects, so a cancelled close keeps monitoring.
            if (!e.Cancel)
                disconnect();
            base.OnFormClosing(e);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the menus, the status strip and the one-second timer; the chart is not part of
        /// this and is added by setChart.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip1 = new MenuStrip();
            this.fileMenu = new ToolStripMenuItem();
            this.openMenuItem = new ToolStripMenuItem();
            this.saveMenuItem = new ToolStripMenuItem();
            this.exportMenuItem = new ToolStripMenuItem();
            this.printMenuItem = new ToolStripMenuItem();
            this.exitMenuItem = new ToolStripMenuItem();
            this.deviceMenu = new ToolStripMenuItem();
            this.connectMenuItem = new ToolStripMenuItem();
            this.disconnectMenuItem = new ToolStripMenuItem();
            this.optionsMenu = new ToolStripMenuItem();
            this.celsiusMenuItem = new ToolStripMenuItem();
            this.fahrenheitMenuItem = new ToolStripMenuItem();
            this.licenseMenuItem = new ToolStripMenuItem();
            this.helpMenu = new ToolStripMenuItem();
            this.aboutMenuItem = new ToolStripMenuItem();
            this.statusStrip1 = new StatusStrip();
            this.statusLabel = new ToolStripStatusLabel();
            this.timer1 = new Timer(this.components);
            this.menuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
                this.fileMenu,
                this.deviceMenu,
                this.optionsMenu,
                this.helpMenu});
            this.menuStrip1.Name = "menuStrip1";
            this.fileMenu.DropDownItems.AddRange(new ToolStripItem[] {
                this.openMenuItem,
                this.saveMenuItem,
                this.exportMenuItem,
                this.printMenuItem,
                new ToolStripSeparator(),
                this.exitMenuItem});
            this.fileMenu.Text = "&File";
            this.openMenuItem.Text = "&Open profile...";
            this.openMenuItem.Click += new EventHandler(this.openMenuItem_Click);
            this.saveMenuItem.Text = "&Save profile...";
            this.saveMenuItem.Click += new EventHandler(this.saveMenuItem_Click);
            this.exportMenuItem.Text = "&Export to Excel...";
            this.exportMenuItem.Click += new EventHandler(this.exportMenuItem_Click);
            this.printMenuItem.Text = "&Print...";
            this.printMenuItem.Click += new EventHandler(this.printMenuItem_Click);
            this.exitMenuItem.Text = "E&xit";
            this.exitMenuItem.Click += new EventHandler(this.exitMenuItem_Click);
            this.deviceMenu.DropDownItems.AddRange(new ToolStripItem[] {
                this.connectMenuItem,
                this.disconnectMenuItem});
            this.deviceMenu.Text = "&Device";
            this.connectMenuItem.Text = "&Connect";
            this.connectMenuItem.Click += new EventHandler(this.connectMenuItem_Click);
            this.disconnectMenuItem.Text = "&Disconnect";
            this.disconnectMenuItem.Click += new EventHandler(this.disconnectMenuItem_Click);
            this.optionsMenu.DropDownItems.AddRange(new ToolStripItem[] {
                this.celsiusMenuItem,
                this.fahrenheitMenuItem,
                new ToolStripSeparator(),
                this.licenseMenuItem});
            this.optionsMenu.Text = "&Options";
            this.celsiusMenuItem.Text = "°&C";
            this.celsiusMenuItem.Click += new EventHandler(this.celsiusMenuItem_Click);
            this.fahrenheitMenuItem.Text = "°&F";
            this.fahrenheitMenuItem.Click += new EventHandler(this.fahrenheitMenuItem_Click);
            this.licenseMenuItem.Text = "&Licence file...";
            this.licenseMenuItem.Click += new EventHandler(this.licenseMenuItem_Click);
            this.helpMenu.DropDownItems.AddRange(new ToolStripItem[] {
                this.aboutMenuItem});
            this.helpMenu.Text = "&Help";
            this.aboutMenuItem.Text = "&About...";
            this.aboutMenuItem.Click += new EventHandler(this.aboutMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
                this.statusLabel});
            this.statusStrip1.Name = "statusStrip1";
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Spring = true;
            this.statusLabel.TextAlign = ContentAlignment.MiddleLeft;
            this.statusLabel.Text = "Not connected";
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 600);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
