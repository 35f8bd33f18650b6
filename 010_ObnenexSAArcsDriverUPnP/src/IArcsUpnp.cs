/*
 * Declares the contract for UPnP device detection: setup and teardown, starting and stopping
 * detection, and events for found, changed and removed devices and for the end of detection.
 */
using System;

namespace Obnenex.SA.ArcsDriver.UPnP
{
    public interface IArcsUPnP
    {
        #region Events

        event EventHandler<UpnpDeviceDetectedEventArgs> DeviceDetected;

        event EventHandler<UpnpDeviceDetectedEventArgs> DeviceRemoved;

        event EventHandler<UpnpDeviceDetectedEventArgs> DeviceChanged;

        event EventHandler DetectingFinished;
        #endregion

        #region Methods

        void Initialize();

        void Teardown();

        void StartDetecting(TimeSpan scanInterval);

        void StopDetecting();

        #endregion

    }
}
