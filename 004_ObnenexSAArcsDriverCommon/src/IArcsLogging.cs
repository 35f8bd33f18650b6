namespace Obnenex.SA.ArcsDriver.Common
{
    /// <summary>
    /// Logging the host offers to a driver.
    /// </summary>
    public interface IArcsLogging
    {
        void Error(string text, params object[] list);
        void Info(string text, params object[] list);
        void Warning(string text, params object[] list);
        void Debug(string text, params object[] list);
        void Fatal(string text, params object[] list);
        void Console(string text, params object[] list);
    }
}
