using System;

namespace Obnenex.SA.ArcsDriver.Common
{
    /// <summary>
    /// Detection of the devices a driver supports.
    /// </summary>
    public interface IArcsAutoDetect
    {
        event EventHandler<DeviceDetectedEventArgs> DeviceDetected;
        event EventHandler DetectingFinished;
        void StartDetecting(TimeSpan scanInterval);
        void StopDetecting();
    }
}
