/*
 * Keeps the user's license file path and temperature unit in a writable per-user registry key,
 * which the constructor opens or creates and the finalizer closes. Init copies each value into a
 * field, writing a default first when it is missing, so the getters just return fields. The
 * setters write to the registry and update the field, but they raise no event; onDataChanged
 * subscribers are notified only when update is called.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using ApplicationInfo = OvenMonitor.ApplicationInfo;
using OvenMonitor.Tools;


namespace OvenMonitor
{
    public class AppCfg
    {
        private EventHandler onDataChanged_ = null;
        private const string TEMPERATURE_UNIT = "Temperature unit";
        private const string LICENSE_PATH = "License path";

        private const Temperature.Unit DEFAULT_TEMP_UNIT = Temperature.Unit.Celsius; // default Celcius

        /// <summary>
        /// Open for writing after Init; the setters check it for null before writing to it.
        /// </summary>
        private RegistryKey register_ = null;
        private string licensePath_ = "";
        private Temperature.Unit temperatureUnit_;

        public AppCfg()
        {
            // Any exception from Init is rethrown as a plain Exception with this fixed message.
            try
            {
                Init();
            }
            catch
            {
                throw new Exception("Requested registry access is not allowed");
            }

        }
        public void Init()
        {
            // Opening with write access first, and creating the key only when it is absent, keeps
            // existing values and lets later SetValue calls succeed.
            register_ = Registry.CurrentUser.OpenSubKey(@"Software\Lanvilin\Oven Monitor\2.0", true);
            if (register_ == null)
                register_ = Registry.CurrentUser.CreateSubKey(@"Software\Lanvilin\Oven Monitor\2.0");
            // Version is written only on first run, and an existing value is never overwritten.
            if (register_.GetValue("Version") == null)
                register_.SetValue("Version", ApplicationInfo.Version);

            var path = (string)register_.GetValue(LICENSE_PATH);
            if (path == null)
            {
                path = getDefaultLicensePath();
                register_.SetValue(LICENSE_PATH, path);
            }
            licensePath_ = path;

            // Stored as a QWord, 0 for Celsius and 1 for Fahrenheit; when it is absent, val
            // becomes a boxed long so the cast below still works.
            object val = register_.GetValue(TEMPERATURE_UNIT);
            if (val == null)
            {
                val = 0L;
                setTemperatureUnit(Temperature.Unit.Celsius);
                register_.SetValue(TEMPERATURE_UNIT, val, RegistryValueKind.QWord);
            }
            var val64 = (long)val;
            // Any nonzero value maps to Fahrenheit, so a stored 1 or 5 both read as Fahrenheit.
            temperatureUnit_ = val64 == 0 ? Temperature.Unit.Celsius : Temperature.Unit.Fahrenheit;
        }

        /// <summary>
        /// Add and remove build a new delegate from the current one and retry the compare-and-swap
        /// if another thread replaced the field in between, so concurrent subscriptions are not
        /// lost and no lock is needed.
        /// </summary>
        public event EventHandler onDataChanged
        {
            add
            {
                EventHandler previous;
                EventHandler current = this.onDataChanged_;
                do
                {
                    previous = current;
                    EventHandler updated = (EventHandler)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.onDataChanged_, updated, previous);
                }
                while ((Object)current != previous);
            }
            remove
            {
                EventHandler previous;
                EventHandler current = this.onDataChanged_;
                do
                {
                    previous = current;
                    EventHandler updated = (EventHandler)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.onDataChanged_, updated, previous);
                }
                while ((Object)current != previous);
            }
        }
        public void update()
        {
            if (onDataChanged_ != null)
            {
                onDataChanged_(this, new EventArgs());
            }
        }

        ~AppCfg()
        {
            if (register_ != null)
                register_.Close();
        }

        public string getLicenseKeyPath()
        {
            return licensePath_;
        }

        public Temperature.Unit getTemperatureUnit()
        {
            return temperatureUnit_;
        }

        /// <summary>
        /// The QWord kind stores 0 or 1 as a 64-bit value, which Init reads back as a long; the
        /// field changes even when no key is open.
        /// </summary>
        public void setTemperatureUnit(Temperature.Unit aUnit)
        {
            if (register_ != null)
            {
                int val = aUnit == Temperature.Unit.Celsius ? 0 : 1;
                register_.SetValue(TEMPERATURE_UNIT, val, RegistryValueKind.QWord);
            }
            temperatureUnit_ = aUnit;
        }
        private string getDefaultLicensePath()
        {
            // Fixed file under the machine-wide application data folder, used only when the
            // registry holds no license path.
            string commonApplicationDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "";
            commonApplicationDataFolder += "\\X-306 Oven Monitor\\License\\key.lic";
            return commonApplicationDataFolder;
        }

        /// <summary>
        /// A null path is ignored, and unlike setTemperatureUnit, the field changes only when the
        /// key is open.
        /// </summary>
        public void setLicenseKeyPath(string aPath)
        {
            if (aPath == null) return;
            if (register_ != null)
            {
                register_.SetValue(LICENSE_PATH, aPath);
                licensePath_ = aPath;
            }
        }
    }
}
