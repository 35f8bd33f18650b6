/*
 * Holds one process-wide logger in the static s_instance, which every static method reaches
 * through CheckInstance; the first call creates it with an empty name if Initialize was not
 * called. Building an instance picks a file name, resolves the log folder from the registry or
 * CommonApplicationData, and builds the Enterprise Library configuration in code. It then installs
 * that configuration as the current container and writes a header block. Each entry becomes a
 * LogEntry tagged with the names of the flag categories it matches, and Logger.Write routes it to
 * file, console or event log listeners. DisabledMode or TestMode must run before the first call,
 * because a TestableLog placed in s_instance stops CheckInstance from building a real Log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;
using Microsoft.Win32;

namespace Obnenex.OM.Logging
{
    /// <summary>
    /// Data categories
    /// 
    /// Use outside this Logging library only these parts:
    /// Log .Initialize(), GetLogFullFileName(), clear log file and Error(), Info(), Warning() and Fatal()
    /// </summary>
    [Flags]
    public enum LoggingCategory
    {
        // Entlib categories
        Fatal = 1, Error = 2, Warning = 4, Info = 8, Debug = 16, Console = 32,
        // Windows Logging Category
        WindowsEventLog = 64
    };

    /// <summary>
    /// Application log system (use the ENTLIB logging framework)
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Every LoggingCategory value, read once per instance; WriteEntry tests each one against
        /// the requested flags.
        /// </summary>
        private readonly Array m_loggingCategories = Enum.GetValues(typeof (LoggingCategory));

        private const string CATEGORY_WINDOWS_EVENT_LOG = "WindowsEventLog";
        private const string WINDOWS_EVENT_LOG_NAME = "Vamos";
        private const string DEFAULT_EXT = ".log";
        /// <summary>
        /// Appended to CommonApplicationData when the registry gives no logging path.
        /// </summary>
        private static readonly string LOG_FILE_DIRECTORY = Path.Combine("Obnenex", "Logging");
        /// <summary>
        /// The {0} receives the AppDomain friendly name when there is no entry assembly and no name
        /// was passed.
        /// </summary>
        private const string DEFAULT_NAME = "vamos_{0}";

        /// <summary>
        /// Assigned by Initialize or by the TestableLog constructor; the last assignment wins.
        /// </summary>
        protected static Log s_instance;

        /// <summary>
        /// When false, the base WriteEntry returns before building an entry; the TestableLog
        /// override does not check it.
        /// </summary>
        public bool Enabled { get; set; }

        public string LogFullFileName { get; private set; }
        public string LogFileName { get; private set; }

        protected Log()
        {
        }

        /// <summary>
        /// The order matters: the full path needs the cleaned file name, the configuration needs
        /// the full path and name, and the header can only reach the file once the container is
        /// installed.
        /// </summary>
        private Log(string proposedLogFileName)
        {
            Enabled = true;

            LogFileName = GetValidLogFileName(proposedLogFileName);
            LogFullFileName = GetLogFullFileName(LogFileName);

            InitializeEntlibLogging();

            AddHeader();
        }

        /// <summary>
        /// A second call replaces the instance, installs a fresh container and writes another
        /// header.
        /// </summary>
        public static void Initialize(string applicationName)
        {
            s_instance = new Log(applicationName);
        }

        public static void Error(string text, params object[] list)
        {
            CheckInstance();
            s_instance.WriteEntry(LoggingCategory.Error, text, list);
        }

        public static void Info(string text, params object[] list)
        {
            CheckInstance();
            s_instance.WriteEntry(LoggingCategory.Info, text, list);
        }

        public static void Warning(string text, params object[] list)
        {
            CheckInstance();
            s_instance.WriteEntry(LoggingCategory.Warning, text, list);
        }

        public static void Fatal(string text, params object[] list)
        {
            CheckInstance();
            s_instance.WriteEntry(LoggingCategory.Fatal, text, list);
        }

        public static void Debug(string text, params object[] list)
        {
        }

        public static void Console(string text, params object[] list)
        {
            CheckInstance();
            s_instance.WriteEntry(LoggingCategory.Console, text, list);
        }

        /// <summary>
        /// The category may combine flags: Error | Console tags the entry with both "Error" and
        /// "Console".
        /// </summary>
        public static void WriteLine(LoggingCategory cat, string text, params object[] list)
        {
            CheckInstance();
            s_instance.WriteEntry(cat, text, list);
        }

        /// <summary>
        /// The WindowsEventLog category maps only to the event log listener, so these entries are
        /// not written to the file.
        /// </summary>
        public static void WindowsEventLogWriteLine(TraceEventType type, string text, object[] list)
        {
            CheckInstance();
            s_instance.WriteEntry(type, LoggingCategory.WindowsEventLog, text, list);
        }

        public static string GetLogFullFileName()
        {
            CheckInstance();
            return s_instance.LogFullFileName;
        }

        public static string GetLogFileName()
        {
            CheckInstance();
            return s_instance.LogFileName;
        }

        /// <summary>
        /// Disables the logging. Must be called before the first use of Log
        /// </summary>
        public static void DisabledMode()
        {
            // The constructor registers the new object as the singleton, so no reference needs to
            // be kept.
            new TestableLog(new TestableLog.DisabledLogger());
        }

        /// <summary>
        /// Will route all log data to the specified ILogger.
        /// Must be called before the first use of Log
        /// </summary>
        public static void TestMode(TestableLog.ILogger logger)
        {
            new TestableLog(logger);
        }

        /// <summary>
        /// Logger.Reset releases the rolling listener's handle on the file so the delete can
        /// succeed. If no instance exists yet, one is created first, so its header is written
        /// before the reset.
        /// </summary>
        public static void ClearLog()
        {
            CheckInstance();
            // make sure the log file is not locked by ENTLIB
            Logger.Reset();

            try
            {
                File.Delete(GetLogFullFileName());
            }
            catch (Exception ex)
            {
                // The failure is written as an Error entry instead of being thrown to the caller.
                Error("Failed to delete this log file, message: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Reads LoggingPath from the local machine hive and returns null when the key or the value
        /// is missing.
        /// </summary>
        public static string GetLoggingPath()
        {
            string loggingPath = null;
            using (RegistryKey obnenexKey = Registry.LocalMachine.OpenSubKey(@"Software\Obnenex\", false))
            {
                if (obnenexKey != null)
                {
                    object regValue = obnenexKey.GetValue("LoggingPath");
                    if (regValue != null)
                        loggingPath = regValue.ToString();
                }
            }
            return loggingPath;
        }

        private static void CheckInstance()
        {
            // The empty name makes GetValidLogFileName fall back to the product name or the
            // AppDomain name.
            if (s_instance == null) Initialize(string.Empty);
        }

        private void AddHeader()
        {
            // Without an entry assembly there is no version info to read, so the AppDomain name is
            // logged instead.
            var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
            if (null != entryAssembly)
            {
                FileVersionInfo verInfo = FileVersionInfo.GetVersionInfo(entryAssembly.Location);

                WriteEntry(LoggingCategory.Info, "-------------------------");
                WriteEntry(LoggingCategory.Info, "Assembly:       {0}",
                    entryAssembly.Location);
                WriteEntry(LoggingCategory.Info, "Running Path:   {0}",
                    Environment.CurrentDirectory);
                WriteEntry(LoggingCategory.Info, "Product Name:   {0}",
                    verInfo.ProductName);
                WriteEntry(LoggingCategory.Info, "ProductVersion: {0}",
                    verInfo.ProductVersion);
                WriteEntry(LoggingCategory.Info, "Machine Name:   {0}",
                    Environment.MachineName);
                WriteEntry(LoggingCategory.Info, "OS Version:     {0}",
                    Environment.OSVersion);
                WriteEntry(LoggingCategory.Info, "-------------------------");
            }
            else
            {
                WriteEntry(LoggingCategory.Info, "-------------------------");
                WriteEntry(LoggingCategory.Info, "Assembly:\t\t\tUnknown");
                WriteEntry(LoggingCategory.Info, "AppDomain:\t\t\t{0}",
                    AppDomain.CurrentDomain.FriendlyName);
                WriteEntry(LoggingCategory.Info, "-------------------------");
            }
        }

        /// <summary>
        /// Writes the entry to every specific category
        /// </summary>
        protected void WriteEntry(LoggingCategory cat, string text, params object[] list)
        {
            WriteEntry(TraceEventType.Information, cat, text, list);
        }

        /// <summary>
        /// A category is added when all of its bits are in cat; every value is a single bit, so
        /// this is an exact flag test. For cat = 34, Error (2) and Console (32) match while Fatal
        /// (1) gives 0 and is skipped. Only ConfigurationErrorsException is swallowed, which drops
        /// the entry; a FormatException from mismatched placeholders reaches the caller.
        /// </summary>
        protected virtual void WriteEntry(TraceEventType severity, LoggingCategory cat, string text, params object[] list)
        {
            if (!Enabled)
                return;

            try
            {
                // The event id and priority are always 1, and the timestamp is local time.
                LogEntry log = new LogEntry
                                   {
                                       EventId = 1, 
                                       Priority = 1, 
                                       TimeStamp = DateTime.Now, 
                                       Message = string.Format(text, list), 
                                       Severity = severity
                                   };

                foreach (var loggingCategory in m_loggingCategories) 
                {
                    if (((LoggingCategory) loggingCategory & cat) == (LoggingCategory) loggingCategory) 
                        log.Categories.Add(((LoggingCategory) loggingCategory).ToString());
                }

                Logger.Write(log);
            }
            catch (ConfigurationErrorsException)
            {
            }
        }

        /// <summary>
        /// The configuration is built in memory and never read from the application config file.
        /// Replacing the current container is what makes the static Logger facade use it.
        /// </summary>
        private void InitializeEntlibLogging()
        {
            var logConfig = CreateLoggingConfiguration();

            DictionaryConfigurationSource source = new DictionaryConfigurationSource();
            logConfig.UpdateConfigurationWithReplace(source);

            EnterpriseLibraryContainer.Current = EnterpriseLibraryContainer.CreateDefaultContainer(source);
        }

        /// <summary>
        /// Fatal, Error and Warning go to the rolling file and the console. Info is the default
        /// category and defines RollingListener: it writes to LogFullFileName, rolls after size
        /// 10000, keeps at most 10 archives, dates archive names and increments the number when a
        /// name is taken. Debug goes to the console only. The Console category defines
        /// ConsoleListener with its own template. WindowsEventLog writes the bare message to the
        /// named event log, using LogFileName as the event source.
        /// </summary>
        private ConfigurationSourceBuilder CreateLoggingConfiguration()
        {
            var source = new ConfigurationSourceBuilder();

            source.ConfigureLogging()
                .WithOptions.DoNotRevertImpersonation()
                .LogToCategoryNamed(LoggingCategory.Fatal.ToString())
                .SendTo.SharedListenerNamed("RollingListener")
                .SendTo.SharedListenerNamed("ConsoleListener")
                .LogToCategoryNamed(LoggingCategory.Error.ToString())
                .SendTo.SharedListenerNamed("RollingListener")
                .SendTo.SharedListenerNamed("ConsoleListener")
                .LogToCategoryNamed(LoggingCategory.Warning.ToString())
                .SendTo.SharedListenerNamed("RollingListener")
                .SendTo.SharedListenerNamed("ConsoleListener")
                .LogToCategoryNamed(LoggingCategory.Info.ToString())
                .WithOptions.SetAsDefaultCategory()
                .SendTo.RollingFile("RollingListener")
                .FormatWith(new FormatterBuilder().TextFormatterNamed("DefaultFormatter")
                    .UsingTemplate("{timestamp(yyyy-MM-dd HH:mm:ss.fff)}{tab}({win32ThreadId}){tab}[{category}]{tab}{message}"))
                .ToFile(LogFullFileName)
                .CleanUpArchivedFilesWhenMoreThan(10)
                .RollAfterSize(10000)
                .UseTimeStampPattern("yyyy-MM-dd")
                .WhenRollFileExists(RollFileExistsBehavior.Increment)
                .WithFooter(string.Empty)
                .WithHeader(string.Empty)
                .SendTo.SharedListenerNamed("ConsoleListener")
                .LogToCategoryNamed(LoggingCategory.Debug.ToString())
                .SendTo.SharedListenerNamed("ConsoleListener")
                .LogToCategoryNamed(LoggingCategory.Console.ToString())
                .SendTo.Custom<VamosConsoleTraceListener>("ConsoleListener")
                .FormatWith(new FormatterBuilder().TextFormatterNamed("ConsoleFormatter")
                    .UsingTemplate("{timestamp(yyyy-MM-dd HH:mm:ss.fff)}{tab}({win32ThreadId}) [{category}]{tab}{message}"))
                .LogToCategoryNamed(CATEGORY_WINDOWS_EVENT_LOG)
                .SendTo.EventLog("WindowsEventLogListener")
                .FormatWith(new FormatterBuilder().TextFormatterNamed(CATEGORY_WINDOWS_EVENT_LOG).UsingTemplate("{message}"))
                .ToLog(WINDOWS_EVENT_LOG_NAME).UsingEventLogSource(LogFileName);

            return source;
        }

        /// <summary>
        /// A null or empty name becomes the entry assembly's product name, or "vamos_" plus the
        /// AppDomain name. Every invalid file-name character is then replaced by '_', so "My:App"
        /// becomes "My_App".
        /// </summary>
        private string GetValidLogFileName(string proposedLogFileName)
        {
            string logFileName = proposedLogFileName;
            if (string.IsNullOrEmpty(logFileName))
            {
                var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
                logFileName = (null == entryAssembly)
                    ? string.Format(DEFAULT_NAME, AppDomain.CurrentDomain.FriendlyName)
                    : FileVersionInfo.GetVersionInfo(entryAssembly.Location).ProductName;
            }

            return Path.GetInvalidFileNameChars().Aggregate(logFileName, (current, chr) => current.Replace(chr, '_'));
        }

        /// <summary>
        /// Failures to create the directory are swallowed and the path is returned anyway. For
        /// example, "App" with no registry value gives
        /// CommonApplicationData\Obnenex\Logging\App.log.
        /// </summary>
        private string GetLogFullFileName(string applicationName)
        {
            var loggingPath = GetLoggingPath();
            try
            {
                if (string.IsNullOrEmpty(loggingPath))
                {
                    loggingPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), LOG_FILE_DIRECTORY);
                }

                // Does nothing when the folder already exists.
                Directory.CreateDirectory(loggingPath);
            }
            catch (Exception)
            {
            }

            // The extension is always ".log", so "App" becomes App.log inside the chosen folder.
            return Path.Combine(loggingPath, applicationName + DEFAULT_EXT);
        }
    }
}
