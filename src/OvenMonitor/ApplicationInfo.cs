/*
 * Reads the version and descriptive metadata from assembly attributes through static properties.
 * Each property asks the assembly that called it, not this one, so the result depends on the
 * caller. A missing attribute yields an empty string, except for Title, which falls back to a file
 * name.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace OvenMonitor{
    public static class ApplicationInfo { 
        public static Version Version
        {
            // AppCfg.Init stores this value under the Version registry value on first run.
            get { return Assembly.GetCallingAssembly().GetName().Version; }
        }

        public static string Title {
            get {
                // Only the first title attribute is used, and an empty title counts as absent.
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0) {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title.Length > 0) {
                        return titleAttribute.Title;
                    }
                }
                // The fallback is the file name, without extension, of the assembly that holds
                // this class rather than of the caller, taken from its CodeBase location.
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }
        public static string ProductName {
            get {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0) {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }
        public static string Description {
            get {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0) {
                    return "";
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }
        public static string CopyrightHolder {
            get {
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0) {
                    return "";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }
        public static string CompanyName {
            get {
                // Takes the first company attribute's value, or an empty string when the attribute
                // is absent.
                object[] attributes = Assembly.GetCallingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0) {
                    return "";
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
    }
}
