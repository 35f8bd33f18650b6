using System;

namespace Obnenex.SA.ArcsDriver.Common
{
    /// <summary>
    /// Whether a device is online.
    /// </summary>
    public interface IArcsStatus
    {
        event EventHandler<RequestStatusAsyncCompletedEventArgs> AsyncRequestStatusCompleted;
        ArcsDeviceStatus RequestStatus(ArcsDeviceBE device);
        /// <summary>
        /// Results arrive through AsyncRequestStatusCompleted. The same taskID is what CancelAsync
        /// takes.
        /// </summary>
        void AsyncRequestStatus(ArcsDeviceBE device, object taskID);
        void CancelAsync(object taskID);
    }
}
