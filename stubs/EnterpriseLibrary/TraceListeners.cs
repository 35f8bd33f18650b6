// Stand-in for Enterprise Library 5 logging (not product code): the base of custom listeners, the rolling flat file and the event log listener.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners
{
    /// <summary>
    /// What a rolling file does when the archive name it rolls to is taken.
    /// </summary>
    public enum RollFileExistsBehavior
    {
        /// <summary>The archive of that name is replaced.</summary>
        Overwrite,
        /// <summary>The archive name gets the next free number: name.stamp.1.ext, name.stamp.2.ext, …</summary>
        Increment
    }

    /// <summary>
    /// Base of a listener class of the caller's. It gets the LogEntry as data in TraceData, and
    /// the formatter configured for it.
    /// </summary>
    public abstract class CustomTraceListener : TraceListener
    {
        public ILogFormatter Formatter { get; set; }
    }

    /// <summary>
    /// Appends each formatted entry as a line to a file. Before a write, a file that has reached
    /// the roll size is moved to an archive named name.stamp[.n].ext beside it, and the oldest
    /// archives past the allowed count are deleted.
    /// </summary>
    internal class RollingFlatFileTraceListener : TraceListener
    {
        private readonly Configuration.RollingFlatFileTraceListenerData m_data;
        private readonly ILogFormatter m_formatter;
        private StreamWriter m_writer;

        public RollingFlatFileTraceListener(Configuration.RollingFlatFileTraceListenerData data, ILogFormatter formatter)
        {
            m_data = data;
            m_formatter = formatter;
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            RollIfNeeded();
            if (!string.IsNullOrEmpty(m_data.Header))
                WriteLine(m_data.Header);
            WriteLine(data is LogEntry && m_formatter != null ? m_formatter.Format((LogEntry) data) : data.ToString());
            if (!string.IsNullOrEmpty(m_data.Footer))
                WriteLine(m_data.Footer);
        }

        public override void Write(string message)
        {
            Open().Write(message);
        }

        public override void WriteLine(string message)
        {
            Open().WriteLine(message);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                CloseFile();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The file is opened for appending and shared, so it can be read (and deleted where the
        /// system allows) while it is open. Each line is flushed at once.
        /// </summary>
        private StreamWriter Open()
        {
            if (m_writer == null)
            {
                var stream = new FileStream(m_data.FileName, FileMode.Append, FileAccess.Write,
                    FileShare.ReadWrite | FileShare.Delete);
                m_writer = new StreamWriter(stream) { AutoFlush = true };
            }
            return m_writer;
        }

        private void CloseFile()
        {
            if (m_writer != null)
                m_writer.Dispose();
            m_writer = null;
        }

        private void RollIfNeeded()
        {
            var file = new FileInfo(m_data.FileName);
            if (m_data.RollSizeKB <= 0 || !file.Exists || file.Length < m_data.RollSizeKB * 1024L)
                return;

            CloseFile();
            string directory = file.DirectoryName;
            string name = Path.GetFileNameWithoutExtension(file.Name);
            string extension = file.Extension;
            string stamped = name + "." + DateTime.Now.ToString(m_data.TimeStampPattern, CultureInfo.InvariantCulture);

            string archive = Path.Combine(directory, stamped + extension);
            if (m_data.RollFileExistsBehavior == RollFileExistsBehavior.Increment)
            {
                int number = 1;
                while (File.Exists(archive = Path.Combine(directory, stamped + "." + number + extension)))
                    number++;
            }
            else
            {
                File.Delete(archive);
            }
            File.Move(file.FullName, archive);

            CleanUpArchives(directory, name, extension);
        }

        /// <summary>
        /// Archives are the files name.stamp[.n].ext whose stamp reads back with the time stamp
        /// pattern; the newest MaxArchivedFiles of them (by stamp, then number) are kept.
        /// </summary>
        private void CleanUpArchives(string directory, string name, string extension)
        {
            if (m_data.MaxArchivedFiles <= 0)
                return;

            var archiveName = new Regex("^" + Regex.Escape(name) + @"\.(?<stamp>.+?)(\.(?<number>\d+))?" +
                Regex.Escape(extension) + "$");
            var archives = Directory.GetFiles(directory, name + ".*" + extension)
                .Select(path => new { Path = path, Match = archiveName.Match(Path.GetFileName(path)) })
                .Select(a =>
                {
                    DateTime stamp = DateTime.MinValue;
                    bool isArchive = a.Match.Success && DateTime.TryParseExact(a.Match.Groups["stamp"].Value,
                        m_data.TimeStampPattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out stamp);
                    return new
                    {
                        a.Path, IsArchive = isArchive, Stamp = stamp,
                        Number = a.Match.Groups["number"].Success ? int.Parse(a.Match.Groups["number"].Value) : 0
                    };
                })
                .Where(a => a.IsArchive)
                .OrderByDescending(a => a.Stamp).ThenByDescending(a => a.Number)
                .ToList();

            foreach (var archive in archives.Skip(m_data.MaxArchivedFiles))
            {
                File.Delete(archive.Path);
            }
        }
    }

    /// <summary>
    /// Writes each formatted entry to an event log under a source, creating the source in that
    /// log if it does not exist. The entry type follows the severity.
    /// </summary>
    internal class FormattedEventLogTraceListener : TraceListener
    {
        private readonly string m_log;
        private readonly string m_source;
        private readonly ILogFormatter m_formatter;

        public FormattedEventLogTraceListener(string log, string source, ILogFormatter formatter)
        {
            m_log = log;
            m_source = source;
            m_formatter = formatter;
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            string message = data is LogEntry && m_formatter != null ? m_formatter.Format((LogEntry) data) : data.ToString();
            EventLogEntryType entryType = EventLogEntryType.Information;
            if (eventType == TraceEventType.Critical || eventType == TraceEventType.Error)
                entryType = EventLogEntryType.Error;
            else if (eventType == TraceEventType.Warning)
                entryType = EventLogEntryType.Warning;
            WriteEntry(message, entryType, id);
        }

        public override void Write(string message)
        {
            WriteEntry(message, EventLogEntryType.Information, 0);
        }

        public override void WriteLine(string message)
        {
            WriteEntry(message, EventLogEntryType.Information, 0);
        }

        private void WriteEntry(string message, EventLogEntryType entryType, int eventId)
        {
            if (!EventLog.SourceExists(m_source))
                EventLog.CreateEventSource(m_source, m_log);
            using (var eventLog = new EventLog(m_log, ".", m_source))
            {
                eventLog.WriteEntry(message, entryType, eventId);
            }
        }
    }
}
