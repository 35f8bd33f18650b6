/*
 * A listener with the same TraceData path as the console listener: a LogEntry is formatted when a
 * formatter is set, and other data is turned into its ToString text. Because Write and WriteLine
 * do nothing, the formatting cost is still paid but no text reaches any output. The configuration
 * built in Log does not register this type.
 */
using System.Diagnostics;
using System.Reflection;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Obnenex.OM.Logging
{
    /// <summary>
    /// This class derives from System.Diagnostics.TraceListener; it formats
    /// the entries it receives and discards the output.
    /// </summary>
    [ConfigurationElementType(typeof(CustomTraceListenerData))]
    [Obfuscation(Exclude = true)]
    public class VamosDebugTraceListener : CustomTraceListener
    {
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            if (data is LogEntry && Formatter != null)
            {
                WriteLine(Formatter.Format(data as LogEntry));
            }
            else
            {
                WriteLine(data.ToString());
            }
        }

        public override void Write(string message)
        {
            // Left empty so that every message passed here, formatted or not, is dropped.
            ;
        }
        public override void WriteLine(string message)
        {
            ;
        }
    }
}
