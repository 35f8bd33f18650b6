using System;
using System.Net;

namespace Obnenex.SA.ArcsDriver.HTTP
{
    /// <summary>
    /// Holds a device's event stream open and raises HttpEventReceived once per event document.
    /// </summary>
    public interface IArcsHTTPEventListener
    {
        event EventHandler<HTTPEventEventArgs> HttpEventReceived;
        void Initialize(Guid producerID, IPAddress address, string userName, string password, string eventRequest, string httpRequestTemplate);
        void Teardown();
        string GetCurrentEventState(string uri, string userName, string password, string delimiter);
    }
}
