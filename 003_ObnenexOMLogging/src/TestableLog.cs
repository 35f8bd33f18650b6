using System.Diagnostics;

namespace Obnenex.OM.Logging
{
    /// <summary>
    /// Testable logging implementation with interfaces
    /// to allow mocking of the Log class and data sent to the log.
    /// </summary>
    public class TestableLog : Log
    {
        private readonly ILogger m_logger;

        /// <summary>
        /// Representation of a logging framework
        /// </summary>
        public interface ILogger
        {
            void WriteEntry(TraceEventType severity, LoggingCategory cat, string text, params object[] list);
        }

        /// <summary>
        /// An implementation of ILogger that will ignore all log entries
        /// </summary>
        public class DisabledLogger : ILogger
        {
            public void WriteEntry(TraceEventType severity, LoggingCategory cat, string text, params object[] list)
            {
            }
        }

        /// <summary>
        /// Created the Log singleton and adds the ILogger provided to the logging framework
        /// </summary>
        public TestableLog(ILogger logger)
        {
            // Registers itself as the singleton, so later static calls do not create a real Log.
            // The protected base constructor skips the Entlib setup.
            s_instance = this;
            m_logger = logger;
        }

        /// <summary>
        /// Every entry the static Log methods write while this is the singleton comes here.
        /// </summary>
        protected override void WriteEntry(TraceEventType severity, LoggingCategory cat, string text, params object[] list)
        {
            m_logger.WriteEntry(severity, cat, text, list);
        }
    }
}
