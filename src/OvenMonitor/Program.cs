using System;
using System.Windows.Forms;

namespace OvenMonitor
{
    static class Program
    {
        /// <summary>
        /// The serial port of the oven is the first argument (default COM1).
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "COM1";
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(port));
        }
    }
}
