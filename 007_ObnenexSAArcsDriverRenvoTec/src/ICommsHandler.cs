using System;
using System.Net;

using Obnenex.SA.ArcsDriver.Common;

namespace Obnenex.SA.ArcsDriver.RenvoTec
{
    /// <summary>
    /// Detection of BC/FD devices over the OEM broadcast.
    /// </summary>
    public interface ICommsHandler
    {
        /// <summary>
        /// Raised for every device that answers a detection request.
        /// </summary>
        event EventHandler<DeviceDetectedEventArgs> OnDeviceDetected;

        /// <summary>
        /// Raised when detection has stopped.
        /// </summary>
        event EventHandler OnDetectingFinished;

        /// <summary>
        /// Sends a detection request on the given interface now and then every scanInterval, and
        /// reports the answers until StopDetecting.
        /// </summary>
        void StartDetecting(IPAddress localInterface, TimeSpan scanInterval);

        void StopDetecting();

        /// <summary>
        /// Sends one request text to every device on the network.
        /// </summary>
        void SendRequestOverBroadcast(string request);
    }
}
