/*
 * Writes formatted log entries to standard output. The Console category in Log's configuration
 * registers this listener as ConsoleListener with the ConsoleFormatter template, and Fatal, Error,
 * Warning, Info and Debug entries also reach it. A LogEntry becomes one formatted line when a
 * formatter is set; any other data, or a missing formatter, is written using its ToString text.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Obnenex.OM.Logging
{
	/// <summary>
	/// This class derives from System.Diagnostics.TraceListener to write messages to the console.
	/// </summary>
	[ConfigurationElementType(typeof (CustomTraceListenerData))]
    [Obfuscation(Exclude = true)]
	public class VamosConsoleTraceListener : CustomTraceListener
	{
		// Methods
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            if (data is LogEntry && Formatter != null)
            {
                WriteLine(Formatter.Format(data as LogEntry));
            }
            else
            {
                // Also taken for a LogEntry when no formatter is configured, which prints the
                // entry's own ToString text.
                WriteLine(data.ToString());
            }
        }

		public override void Write(string message)
		{
            Console.Write(message);
		}

        public override void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
	}
}
