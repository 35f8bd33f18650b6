using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.HTTP;

namespace Obnenex.SA.ArcsDriver.Lantedor
{
    /// <summary>
    ///		Creates TCP HTTP event listeners.
    /// </summary>
    public class EventListenerFactory : IEventListenerFactory
    {
        public IArcsHTTPEventListener CreateListener(IArcsLogging log)
        {
            // Each call returns a new listener that writes to the given log.
            return new ArcsHTTPEventListener(log);
        }
    }
}
