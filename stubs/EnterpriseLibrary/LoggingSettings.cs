// Stand-in for Enterprise Library 5 logging (not product code): the logging settings the fluent configuration records.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    /// <summary>
    /// The logging section: categories, the listeners they send to, the default category.
    /// </summary>
    public class LoggingSettings
    {
        public const string SectionName = "loggingConfiguration";

        public LoggingSettings()
        {
            RevertImpersonation = true;
            Categories = new List<TraceSourceData>();
            Listeners = new List<TraceListenerData>();
        }

        /// <summary>
        /// Recorded only: this stand-in never impersonates, so there is nothing to revert.
        /// </summary>
        public bool RevertImpersonation { get; set; }

        /// <summary>The category used for entries that name none.</summary>
        public string DefaultCategory { get; set; }

        public List<TraceSourceData> Categories { get; private set; }

        /// <summary>Every listener, each once, shared by the categories that name it.</summary>
        public List<TraceListenerData> Listeners { get; private set; }
    }

    /// <summary>
    /// A category and the names of the listeners it sends to.
    /// </summary>
    public class TraceSourceData
    {
        public TraceSourceData()
        {
            ListenerNames = new List<string>();
        }

        public string Name { get; set; }
        public List<string> ListenerNames { get; private set; }
    }

    /// <summary>
    /// A text formatter: its name and template.
    /// </summary>
    public class TextFormatterData
    {
        public string Name { get; set; }
        public string Template { get; set; }
    }

    /// <summary>
    /// A listener's settings; it creates the listener.
    /// </summary>
    public abstract class TraceListenerData
    {
        public string Name { get; set; }

        /// <summary>The formatter of the listener's entries, or null to write them as they are.</summary>
        public TextFormatterData Formatter { get; set; }

        public abstract TraceListener CreateListener();

        protected ILogFormatter CreateFormatter()
        {
            return Formatter == null ? null : new TextFormatter(Formatter.Template);
        }
    }

    /// <summary>
    /// A listener of a class of the caller's, derived from CustomTraceListener.
    /// </summary>
    public class CustomTraceListenerData : TraceListenerData
    {
        public Type Type { get; set; }

        public override TraceListener CreateListener()
        {
            var listener = (CustomTraceListener) Activator.CreateInstance(Type);
            listener.Name = Name;
            listener.Formatter = CreateFormatter();
            return listener;
        }
    }

    /// <summary>
    /// A flat file that rolls to a time-stamped archive after a size.
    /// </summary>
    public class RollingFlatFileTraceListenerData : TraceListenerData
    {
        public string FileName { get; set; }

        /// <summary>The size in KB after which the file rolls; 0 never rolls.</summary>
        public int RollSizeKB { get; set; }

        /// <summary>The DateTime format of the time stamp in an archive's name.</summary>
        public string TimeStampPattern { get; set; }

        public RollFileExistsBehavior RollFileExistsBehavior { get; set; }

        /// <summary>How many archives are kept; 0 keeps all.</summary>
        public int MaxArchivedFiles { get; set; }

        public string Header { get; set; }
        public string Footer { get; set; }

        public override TraceListener CreateListener()
        {
            return new RollingFlatFileTraceListener(this, CreateFormatter()) { Name = Name };
        }
    }

    /// <summary>
    /// An event log and the source its entries are written under.
    /// </summary>
    public class FormattedEventLogTraceListenerData : TraceListenerData
    {
        public string Log { get; set; }
        public string Source { get; set; }

        public override TraceListener CreateListener()
        {
            return new FormattedEventLogTraceListener(Log, Source, CreateFormatter()) { Name = Name };
        }
    }
}
