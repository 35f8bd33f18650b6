using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.HTTP;

namespace Obnenex.SA.ArcsDriver.Lantedor
{
    /// <summary>
    ///		Creates the HTTP event listeners the EventListenerManager uses.
    /// </summary>
    public interface IEventListenerFactory
    {
        IArcsHTTPEventListener CreateListener(IArcsLogging log);
    }
}
