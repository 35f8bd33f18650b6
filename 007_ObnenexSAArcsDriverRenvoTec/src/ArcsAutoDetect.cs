/*
 * Reports devices found on the network to this driver's listeners through a handler shared across
 * the process. Initialize fetches the shared handler and subscribes to it. StartDetecting and
 * StopDetecting pass straight through to that handler. Each detection is re-raised with colons in
 * the MAC address replaced by hyphens. DetectingFinished goes directly to the shared handler, so
 * Initialize must run before anything subscribes to it.
 */
using System;

using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.HTTP;

namespace Obnenex.SA.ArcsDriver.RenvoTec
{
    public class ArcsAutoDetect : IArcsAutoDetect
    {
        #region Member Variables

        private ArcsSettings m_settings;
        private IArcsInformation m_information;
        /// <summary>
        /// Comes from the singleton, so its detection state is shared by every instance rather than
        /// owned by this one.
        /// </summary>
        private BC_FD_CommsHandler m_commsHandler;

        #endregion Member Variables

        #region Events

        public event EventHandler<DeviceDetectedEventArgs> DeviceDetected;

        public event EventHandler DetectingFinished
        {
            add { m_commsHandler.DetectingFinished += value; }
            remove { m_commsHandler.DetectingFinished -= value; }
        }

        #endregion Events

        #region Constructors & Destructor

        public ArcsAutoDetect(ArcsSettings settings)
        {
            m_settings = settings;
        }

        ~ArcsAutoDetect()
        {
        }

        #endregion Constructors & Destructor

        #region Public Methods

        public void Initialize(IArcsInformation information)
        {
            m_information = information;
            m_commsHandler = BC_FD_CommsHandlerSingleton.Instance;
            m_commsHandler.Initialize(m_settings.Log);
            // Each call adds another subscription, so calling Initialize twice makes each
            // detection be forwarded twice.
            m_commsHandler.DeviceDetected += new System.EventHandler<DeviceDetectedEventArgs>(OnDeviceDetected);
        }

        public void Teardown()
        {
            // A new delegate for the same method on the same target compares equal, so this
            // removes the subscription added in Initialize.
            m_commsHandler.DeviceDetected -= new System.EventHandler<DeviceDetectedEventArgs>(OnDeviceDetected);
        }

        public void StartDetecting(System.TimeSpan scanInterval)
        {
            m_commsHandler.StartDetecting(m_settings.LocalInterface, scanInterval);
        }

        public void StopDetecting()
        {
            m_commsHandler.StopDetecting();
        }

        #endregion Public Methods

        #region Event Handlers

        private void OnDeviceDetected(object sender, DeviceDetectedEventArgs e)
        {
            HandleDetectedDevice(e);
        }

        #endregion Event Handlers

        #region Utility Methods

        /// <summary>
        /// Handle a device detected event
        /// </summary>
        /// <param name="e"></param>
        private void HandleDetectedDevice(DeviceDetectedEventArgs e)
        {
            ArcsDeviceBE device = e.DetectedDevice;
            // A value such as "01:02" becomes "01-02"; the device object taken from the incoming
            // args is changed in place.
            device.MACAddress = device.MACAddress.Replace(':', '-');
            if (DeviceDetected != null)
            {
                // Listeners always receive error code None, and the sender is this wrapper rather
                // than the shared handler.
                DeviceDetected(this, new DeviceDetectedEventArgs(device, ArcsErrorCode.None));
            }
        }

        #endregion Utility Methods
    }
}
