/*
 * Starts the application. It first picks the edition from the command line or the install path. It
 * then allows only one running instance by using a named mutex; a second launch brings the
 * existing window forward and exits. Otherwise it applies the configured culture, initializes
 * logging and runs the main form until it closes.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Linq;
using Obnenex.OM.Logging;

namespace DordaNex
{
    static class Program
    {
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private const int SW_SHOWNORMAL = 1;

        public static DeviceManagerVersion DeviceManagerVersion;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            SetDeviceManagerVersion(args);

            bool createdNew;
            // The mutex name is shared across processes, so createdNew is false when another
            // instance already created it.
            Mutex mtx = new Mutex(false, "DordaNex", out createdNew);

            if (createdNew == false)
            {
                Process process = Process.GetCurrentProcess();
                // If no other process with the same name is found, for example because it has just
                // exited, startup continues despite the existing mutex.
                Process otherProcess = Process.GetProcesses().Where(p => p.Id != process.Id && p.ProcessName.Equals(process.ProcessName, StringComparison.Ordinal)).FirstOrDefault();
                if (otherProcess != null)
                {
                    ShowWindow(otherProcess.MainWindowHandle, SW_SHOWNORMAL);
                    return;                    
                }
            }
            SetCurrentCulture();
            InitializeLog();
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            System.Windows.Forms.Application.Run(new DeviceManagerMainForm());
            // Keeps the mutex reachable until Run returns, so it cannot be collected and its name
            // released while the form is open.
            GC.KeepAlive(mtx);
        }

        static private void SetCurrentCulture()
        {
            string locale = DordaNex.Properties.Settings.Default.Locale;
            // An empty Locale setting leaves the thread's culture as it is.
            if (locale != "")
            {
                System.Globalization.CultureInfo selectedCulture = new System.Globalization.CultureInfo(locale);
                System.Threading.Thread.CurrentThread.CurrentCulture = selectedCulture;
                System.Threading.Thread.CurrentThread.CurrentUICulture = selectedCulture;
                // The resources culture is also set, so resource lookups use the selected
                // language, not just formatting.
                DordaNex.Properties.Resources.Culture = selectedCulture;
            }
        }

        static private void InitializeLog()
        {
            Log.Initialize(System.Windows.Forms.Application.ProductName);
        }

        private static void SetDeviceManagerVersion(string[] args)
        {
            // The path is lowercased, so any casing of "lorrifen" in the install path selects that
            // edition.
            var location = System.Reflection.Assembly.GetEntryAssembly().Location.ToLower();
            // The argument check is case-sensitive: only a single argument exactly "lorrifen"
            // selects that edition. Any other arguments fall back to the path check, and then to
            // Obnenex.
            if ((args != null && args.Length == 1 && String.Compare(args[0], "lorrifen") == 0) ||
                location.Contains("lorrifen"))
            {
                DeviceManagerVersion = DeviceManagerVersion.Lorrifen;
            }
            else
            {
                DeviceManagerVersion = DeviceManagerVersion.Obnenex;
            }
        }
    }
}
