/*
 * Starts the serial test environment: one socat pty pair linking PORT to the oven stub, and a
 * second pair whose far end nobody opens. All tests in the "oven" collection share one instance,
 * with test parallelization switched off. The constructor finds the repository root, waits for the
 * socat links, then starts the stub and waits for its first output line. Dispose kills the three
 * processes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OvenMonitor.Tests
{
    /// <summary>
    /// The serial line (a socat pty pair) and the oven stand-in from its build output, stopped by
    /// their process ids.
    /// </summary>
    public class OvenFixture : IDisposable
    {
        /// <summary>
        /// Tests open PORT; the oven stub listens on its partner, DEVICE_PORT.
        /// </summary>
        public const string PORT = "/tmp/ttyOvenTest";
        public const string SILENT_PORT = "/tmp/ttyNobodyTest";                 // no oven on its other end
        private const string DEVICE_PORT = "/tmp/ttyOvenTestDevice";
        private readonly Process socat_;
        private readonly Process silentSocat_;
        private readonly Process oven_;

        public OvenFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            socat_ = Process.Start("socat", "pty,rawer,link=" + PORT + " pty,rawer,link=" + DEVICE_PORT);
            silentSocat_ = Process.Start("socat", "pty,rawer,link=" + SILENT_PORT + " pty,rawer");
            // socat makes the link files asynchronously, so the oven starts only once all three
            // exist.
            Assert.True(waitUntil(() => File.Exists(PORT) && File.Exists(DEVICE_PORT) && File.Exists(SILENT_PORT), 5000), "socat gave no pty pair");
            ProcessStartInfo oven = new ProcessStartInfo("dotnet", Path.Combine(root, "stubs/OvenDevice/bin/Debug/net10.0/OvenDevice.dll") + " " + DEVICE_PORT);
            oven.UseShellExecute = false;
            oven.RedirectStandardOutput = true;
            oven_ = Process.Start(oven);
            // Blocks until the stub writes its first line.
            oven_.StandardOutput.ReadLine();                                    // its start line: serving
        }

        public void Dispose()
        {
            foreach (Process process in new[] { oven_, socat_, silentSocat_ })
            {
                Process.GetProcessById(process.Id).Kill();
                process.WaitForExit(2000);
            }
        }

        /// <summary>
        /// Pumps the form messages (client events are marshalled with BeginInvoke) until aCondition holds.
        /// </summary>
        public static bool waitUntil(Func<bool> aCondition, int aMilliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!aCondition())
            {
                // The condition is checked before the clock, so one already true returns true even
                // with zero milliseconds.
                if (watch.ElapsedMilliseconds > aMilliseconds) return false;
                // Runs queued BeginInvoke callbacks on this thread so the condition can change.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }
    }

    /// <summary>
    /// Every test class marked Collection("oven") gets this single OvenFixture.
    /// </summary>
    [CollectionDefinition("oven")]
    public class OvenCollection : ICollectionFixture<OvenFixture>
    {
    }
}
