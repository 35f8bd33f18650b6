using System.Diagnostics;

namespace Obnenex.OM.Logging
{
    /// <summary>
    /// Writes entries to the Windows Event Log.
    /// Entries of the WindowsEventLog category are written to the Vamos event log
    /// with a message-only format.
    /// </summary>
    public class WindowsEventLog
    {
        /// <summary>
        /// These methods route only to the WindowsEventLog category, so entries reach the event log
        /// listener and not the file or the console. The severity is kept for the event entry type.
        /// </summary>
        public static void Error(string text, params object[] list)
        {
            Log.WindowsEventLogWriteLine(TraceEventType.Error, text, list);
        }

        public static void Info(string text, params object[] list)
        {
            Log.WindowsEventLogWriteLine(TraceEventType.Information, text, list);
        }

        public static void Warning(string text, params object[] list)
        {
            Log.WindowsEventLogWriteLine(TraceEventType.Warning, text, list);
        }
    }
}
