// Stand-in for Enterprise Library 5 logging (not product code): the fluent logging configuration that 003's Log calls; it records the settings.
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>
    /// Any point of the chain from which a new category can be started.
    /// </summary>
    public interface ILoggingConfigurationContd
    {
        ILoggingConfigurationCustomCategoryStart LogToCategoryNamed(string categoryName);
    }

    /// <summary>
    /// The start of the logging configuration.
    /// </summary>
    public interface ILoggingConfigurationStart : ILoggingConfigurationContd
    {
        ILoggingConfigurationOptions WithOptions { get; }
    }

    public interface ILoggingConfigurationOptions
    {
        ILoggingConfigurationStart DoNotRevertImpersonation();
    }

    /// <summary>
    /// A category being configured: more listeners for it, or the next category.
    /// </summary>
    public interface ILoggingConfigurationCategoryContd : ILoggingConfigurationContd
    {
        ILoggingConfigurationSendTo SendTo { get; }
    }

    /// <summary>
    /// A category just started: its options, its listeners.
    /// </summary>
    public interface ILoggingConfigurationCustomCategoryStart : ILoggingConfigurationCategoryContd
    {
        ILoggingConfigurationCategoryOptions WithOptions { get; }
    }

    public interface ILoggingConfigurationCategoryOptions
    {
        /// <summary>Entries that name no category go to this one.</summary>
        ILoggingConfigurationCustomCategoryStart SetAsDefaultCategory();
    }

    /// <summary>
    /// Adds a listener to the current category: one defined elsewhere in the chain by name, or a
    /// new one defined here.
    /// </summary>
    public interface ILoggingConfigurationSendTo
    {
        ILoggingConfigurationCategoryContd SharedListenerNamed(string listenerName);
        ILoggingConfigurationSendToRollingFileTraceListener RollingFile(string listenerName);
        ILoggingConfigurationSendToCustomTraceListener Custom<TCustomListenerType>(string listenerName)
            where TCustomListenerType : CustomTraceListener;
        ILoggingConfigurationSendToEventLogTraceListener EventLog(string listenerName);
    }

    public interface ILoggingConfigurationSendToRollingFileTraceListener : ILoggingConfigurationCategoryContd
    {
        ILoggingConfigurationSendToRollingFileTraceListener FormatWith(IFormatterBuilder formatBuilder);
        ILoggingConfigurationSendToRollingFileTraceListener ToFile(string fileName);
        ILoggingConfigurationSendToRollingFileTraceListener CleanUpArchivedFilesWhenMoreThan(int maximumArchivedFiles);
        /// <summary>The size is in KB.</summary>
        ILoggingConfigurationSendToRollingFileTraceListener RollAfterSize(int rollSizeInKB);
        ILoggingConfigurationSendToRollingFileTraceListener UseTimeStampPattern(string timeStampPattern);
        ILoggingConfigurationSendToRollingFileTraceListener WhenRollFileExists(RollFileExistsBehavior behavior);
        ILoggingConfigurationSendToRollingFileTraceListener WithFooter(string footer);
        ILoggingConfigurationSendToRollingFileTraceListener WithHeader(string header);
    }

    public interface ILoggingConfigurationSendToCustomTraceListener : ILoggingConfigurationCategoryContd
    {
        ILoggingConfigurationSendToCustomTraceListener FormatWith(IFormatterBuilder formatBuilder);
    }

    public interface ILoggingConfigurationSendToEventLogTraceListener : ILoggingConfigurationCategoryContd
    {
        ILoggingConfigurationSendToEventLogTraceListener FormatWith(IFormatterBuilder formatBuilder);
        ILoggingConfigurationSendToEventLogTraceListener ToLog(string logName);
        ILoggingConfigurationSendToEventLogTraceListener UsingEventLogSource(string source);
    }

    /// <summary>
    /// Starts the logging section of a ConfigurationSourceBuilder.
    /// </summary>
    public static class LoggingConfigurationSourceBuilderExtensions
    {
        public static ILoggingConfigurationStart ConfigureLogging(this ConfigurationSourceBuilder configurationSourceBuilder)
        {
            var settings = new LoggingSettings();
            configurationSourceBuilder.AddSection(LoggingSettings.SectionName, settings);
            return new LoggingConfigurationBuilder(settings);
        }
    }

    /// <summary>
    /// The start of the chain, and the place where each category is added.
    /// </summary>
    internal class LoggingConfigurationBuilder : ILoggingConfigurationStart, ILoggingConfigurationOptions
    {
        private readonly LoggingSettings m_settings;

        public LoggingConfigurationBuilder(LoggingSettings settings)
        {
            m_settings = settings;
        }

        public ILoggingConfigurationOptions WithOptions
        {
            get { return this; }
        }

        public ILoggingConfigurationStart DoNotRevertImpersonation()
        {
            m_settings.RevertImpersonation = false;
            return this;
        }

        public ILoggingConfigurationCustomCategoryStart LogToCategoryNamed(string categoryName)
        {
            var category = new TraceSourceData { Name = categoryName };
            m_settings.Categories.Add(category);
            return new CategoryBuilder(this, m_settings, category);
        }
    }

    /// <summary>
    /// One category: its options and the listeners it sends to.
    /// </summary>
    internal class CategoryBuilder : ILoggingConfigurationCustomCategoryStart, ILoggingConfigurationCategoryOptions,
        ILoggingConfigurationSendTo
    {
        private readonly LoggingConfigurationBuilder m_start;
        private readonly LoggingSettings m_settings;
        private readonly TraceSourceData m_category;

        public CategoryBuilder(LoggingConfigurationBuilder start, LoggingSettings settings, TraceSourceData category)
        {
            m_start = start;
            m_settings = settings;
            m_category = category;
        }

        public ILoggingConfigurationCustomCategoryStart LogToCategoryNamed(string categoryName)
        {
            return m_start.LogToCategoryNamed(categoryName);
        }

        public ILoggingConfigurationSendTo SendTo
        {
            get { return this; }
        }

        public ILoggingConfigurationCategoryOptions WithOptions
        {
            get { return this; }
        }

        public ILoggingConfigurationCustomCategoryStart SetAsDefaultCategory()
        {
            m_settings.DefaultCategory = m_category.Name;
            return this;
        }

        public ILoggingConfigurationCategoryContd SharedListenerNamed(string listenerName)
        {
            m_category.ListenerNames.Add(listenerName);
            return this;
        }

        public ILoggingConfigurationSendToRollingFileTraceListener RollingFile(string listenerName)
        {
            return new RollingFileBuilder(this, AddListener(new RollingFlatFileTraceListenerData { Name = listenerName }));
        }

        public ILoggingConfigurationSendToCustomTraceListener Custom<TCustomListenerType>(string listenerName)
            where TCustomListenerType : CustomTraceListener
        {
            return new CustomBuilder(this, AddListener(new CustomTraceListenerData { Name = listenerName, Type = typeof(TCustomListenerType) }));
        }

        public ILoggingConfigurationSendToEventLogTraceListener EventLog(string listenerName)
        {
            return new EventLogBuilder(this, AddListener(new FormattedEventLogTraceListenerData { Name = listenerName }));
        }

        /// <summary>
        /// Defines the listener and sends this category to it.
        /// </summary>
        private T AddListener<T>(T listener) where T : TraceListenerData
        {
            m_settings.Listeners.Add(listener);
            m_category.ListenerNames.Add(listener.Name);
            return listener;
        }
    }

    /// <summary>
    /// A listener just defined: the chain goes on with its category.
    /// </summary>
    internal abstract class ListenerBuilder<TData> : ILoggingConfigurationCategoryContd where TData : TraceListenerData
    {
        private readonly CategoryBuilder m_category;
        protected readonly TData m_data;

        protected ListenerBuilder(CategoryBuilder category, TData data)
        {
            m_category = category;
            m_data = data;
        }

        public ILoggingConfigurationSendTo SendTo
        {
            get { return m_category.SendTo; }
        }

        public ILoggingConfigurationCustomCategoryStart LogToCategoryNamed(string categoryName)
        {
            return m_category.LogToCategoryNamed(categoryName);
        }
    }

    internal class RollingFileBuilder : ListenerBuilder<RollingFlatFileTraceListenerData>,
        ILoggingConfigurationSendToRollingFileTraceListener
    {
        public RollingFileBuilder(CategoryBuilder category, RollingFlatFileTraceListenerData data)
            : base(category, data)
        {
        }

        /// <summary>
        /// In this stub the listener data holds the formatter's settings itself, as do the other
        /// FormatWith methods below. Enterprise Library instead adds the formatter to the logging
        /// settings' formatters and gives the listener only the formatter's name.
        /// </summary>
        public ILoggingConfigurationSendToRollingFileTraceListener FormatWith(IFormatterBuilder formatBuilder)
        {
            m_data.Formatter = formatBuilder.GetFormatterData();
            return this;
        }

        public ILoggingConfigurationSendToRollingFileTraceListener ToFile(string fileName)
        {
            m_data.FileName = fileName;
            return this;
        }

        public ILoggingConfigurationSendToRollingFileTraceListener CleanUpArchivedFilesWhenMoreThan(int maximumArchivedFiles)
        {
            m_data.MaxArchivedFiles = maximumArchivedFiles;
            return this;
        }

        public ILoggingConfigurationSendToRollingFileTraceListener RollAfterSize(int rollSizeInKB)
        {
            m_data.RollSizeKB = rollSizeInKB;
            return this;
        }

        public ILoggingConfigurationSendToRollingFileTraceListener UseTimeStampPattern(string timeStampPattern)
        {
            m_data.TimeStampPattern = timeStampPattern;
            return this;
        }

        public ILoggingConfigurationSendToRollingFileTraceListener WhenRollFileExists(RollFileExistsBehavior behavior)
        {
            m_data.RollFileExistsBehavior = behavior;
            return this;
        }

        public ILoggingConfigurationSendToRollingFileTraceListener WithFooter(string footer)
        {
            m_data.Footer = footer;
            return this;
        }

        public ILoggingConfigurationSendToRollingFileTraceListener WithHeader(string header)
        {
            m_data.Header = header;
            return this;
        }
    }

    internal class CustomBuilder : ListenerBuilder<CustomTraceListenerData>, ILoggingConfigurationSendToCustomTraceListener
    {
        public CustomBuilder(CategoryBuilder category, CustomTraceListenerData data)
            : base(category, data)
        {
        }

        public ILoggingConfigurationSendToCustomTraceListener FormatWith(IFormatterBuilder formatBuilder)
        {
            m_data.Formatter = formatBuilder.GetFormatterData();
            return this;
        }
    }

    internal class EventLogBuilder : ListenerBuilder<FormattedEventLogTraceListenerData>, ILoggingConfigurationSendToEventLogTraceListener
    {
        public EventLogBuilder(CategoryBuilder category, FormattedEventLogTraceListenerData data)
            : base(category, data)
        {
        }

        public ILoggingConfigurationSendToEventLogTraceListener FormatWith(IFormatterBuilder formatBuilder)
        {
            m_data.Formatter = formatBuilder.GetFormatterData();
            return this;
        }

        public ILoggingConfigurationSendToEventLogTraceListener ToLog(string logName)
        {
            m_data.Log = logName;
            return this;
        }

        public ILoggingConfigurationSendToEventLogTraceListener UsingEventLogSource(string source)
        {
            m_data.Source = source;
            return this;
        }
    }
}
