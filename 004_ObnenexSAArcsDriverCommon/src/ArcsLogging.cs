namespace Obnenex.SA.ArcsDriver.Common
{
  /// <summary>
  /// Logger whose methods all do nothing, so anything written through this instance is discarded;
  /// text and arguments are never formatted, so bad format strings cannot throw here.
  /// </summary>
  public class ArcsLogging : IArcsLogging
  {
    #region IArcsLogging Members

    /// <summary>
    /// Error the specified text.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="list">The list.</param>
    public void Error(string text, params object[] list)
    {
    }

    /// <summary>
    /// Infoes the specified text.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="list">The list.</param>
    public void Info(string text, params object[] list)
    {
    }

    /// <summary>
    /// Warnings the specified text.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="list">The list.</param>
    public void Warning(string text, params object[] list)
    {
    }

    /// <summary>
    /// Debugs the specified text.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="list">The list.</param>
    public void Debug(string text, params object[] list)
    {
    }

    /// <summary>
    /// Fatals the specified text.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="list">The list.</param>
    public void Fatal(string text, params object[] list)
    {
    }

    /// <summary>
    /// Consoles the specified text.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="list">The list.</param>
    public void Console(string text, params object[] list)
    {
    }

    #endregion
  }
}
