// Stand-in for Enterprise Library 5 logging (not product code): log entries, the Logger facade that routes them by category, the text formatter.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    /// <summary>
    /// One entry to log. The time stamp and the thread are taken when it is created.
    /// </summary>
    public class LogEntry
    {
        public LogEntry()
        {
            Categories = new List<string>();
            TimeStamp = DateTime.Now;
            Message = string.Empty;
            Severity = TraceEventType.Information;
            // The Windows id of the creating thread; other systems have none, and the managed id is used.
            Win32ThreadId = (Environment.OSVersion.Platform == PlatformID.Win32NT
                ? AppDomain.GetCurrentThreadId()
                : System.Threading.Thread.CurrentThread.ManagedThreadId).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The category names the entry goes to; none means the default category.</summary>
        public ICollection<string> Categories { get; set; }

        public int EventId { get; set; }
        public int Priority { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Message { get; set; }
        public TraceEventType Severity { get; set; }
        public string Win32ThreadId { get; set; }
    }

    /// <summary>
    /// Writes entries through the listeners of the current container's configuration.
    /// </summary>
    public static class Logger
    {
        private static readonly object s_sync = new object();
        private static LogWriter s_writer;
        private static EnterpriseLibraryContainer s_writerContainer;

        /// <summary>
        /// Sends the entry to every listener of its categories, each listener once. The listeners
        /// are built at the first write after the container was set or after Reset.
        /// Throws ConfigurationErrorsException when there is no logging configuration.
        /// </summary>
        public static void Write(LogEntry log)
        {
            lock (s_sync)
            {
                var container = EnterpriseLibraryContainer.Current;
                if (s_writer == null || s_writerContainer != container)
                {
                    Reset();
                    var settings = container == null
                        ? null
                        : container.ConfigurationSource.GetSection(LoggingSettings.SectionName) as LoggingSettings;
                    if (settings == null)
                        throw new ConfigurationErrorsException("No logging configuration has been set.");
                    s_writer = new LogWriter(settings);
                    s_writerContainer = container;
                }
                s_writer.Write(log);
            }
        }

        /// <summary>
        /// Closes the listeners (so their files are released). The next Write builds them again.
        /// </summary>
        public static void Reset()
        {
            lock (s_sync)
            {
                if (s_writer != null)
                    s_writer.Dispose();
                s_writer = null;
                s_writerContainer = null;
            }
        }
    }

    /// <summary>
    /// The listeners of one configuration and the categories that send to them.
    /// </summary>
    internal class LogWriter : IDisposable
    {
        private readonly List<TraceListener> m_listeners = new List<TraceListener>();
        private readonly Dictionary<string, List<TraceListener>> m_categories = new Dictionary<string, List<TraceListener>>();
        private readonly string m_defaultCategory;

        public LogWriter(LoggingSettings settings)
        {
            var listeners = new Dictionary<string, TraceListener>();
            foreach (var listenerData in settings.Listeners)
            {
                var listener = listenerData.CreateListener();
                listeners[listenerData.Name] = listener;
                m_listeners.Add(listener);
            }
            foreach (var category in settings.Categories)
            {
                m_categories[category.Name] = category.ListenerNames.Select(name => listeners[name]).ToList();
            }
            m_defaultCategory = settings.DefaultCategory;
        }

        /// <summary>
        /// Category names that are not configured are passed over. A listener that fails (a file
        /// that cannot be opened, an event log that cannot be written) is reported to
        /// System.Diagnostics.Trace and keeps neither the other listeners nor the caller from going on.
        /// </summary>
        public void Write(LogEntry log)
        {
            var categories = log.Categories.Count > 0 ? log.Categories : new[] { m_defaultCategory };
            var listeners = categories
                .Where(c => c != null && m_categories.ContainsKey(c))
                .SelectMany(c => m_categories[c])
                .Distinct();
            foreach (var listener in listeners)
            {
                try
                {
                    listener.TraceData(new TraceEventCache(), string.Join(", ", categories), log.Severity, log.EventId, log);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Logging listener '{0}' failed: {1}", listener.Name, ex.Message);
                }
            }
        }

        public void Dispose()
        {
            foreach (var listener in m_listeners)
            {
                listener.Dispose();
            }
        }
    }

    /// <summary>
    /// Turns an entry into text.
    /// </summary>
    public interface ILogFormatter
    {
        string Format(LogEntry log);
    }

    /// <summary>
    /// Fills a template. Tokens: {timestamp} or {timestamp(DateTime format)}, {win32ThreadId},
    /// {category} (the entry's categories, comma separated), {message}, {tab}. Other text is kept.
    /// </summary>
    internal class TextFormatter : ILogFormatter
    {
        private static readonly Regex s_token = new Regex(@"\{(?<name>\w+)(\((?<arg>[^)]*)\))?\}");

        private readonly string m_template;

        public TextFormatter(string template)
        {
            m_template = template ?? string.Empty;
        }

        public string Format(LogEntry log)
        {
            return s_token.Replace(m_template, match =>
            {
                var arg = match.Groups["arg"];
                switch (match.Groups["name"].Value)
                {
                    case "timestamp":
                        return arg.Success ? log.TimeStamp.ToString(arg.Value) : log.TimeStamp.ToString();
                    case "win32ThreadId":
                        return log.Win32ThreadId;
                    case "category":
                        return string.Join(", ", log.Categories);
                    case "message":
                        return log.Message;
                    case "tab":
                        return "\t";
                    default:
                        return match.Value;
                }
            });
        }
    }
}
