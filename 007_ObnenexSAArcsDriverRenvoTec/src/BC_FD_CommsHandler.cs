/*
 * Shares one underlying ICommsHandler among all callers and counts detection requests. Scanning
 * starts with the first StartDetecting and stops when the matching StopDetecting brings the count
 * back to zero. While scanning, detections from the underlying handler are re-raised as
 * DeviceDetected with this object as sender. DetectingFinished subscriptions go straight to the
 * underlying handler. Initialize must run first, because it creates that handler through the
 * overridable InternalInitialize.
 */
using System;
using System.Linq;

using Obnenex.SA.ArcsDriver.Common;
using System.Net;

namespace Obnenex.SA.ArcsDriver.RenvoTec
{
    public class BC_FD_CommsHandler
    {
        #region Data members

        /// <summary>
        /// Number of outstanding StartDetecting calls. Only the moves from 0 to 1 and from 1 to 0
        /// touch the underlying handler.
        /// </summary>
        private int m_subscribers;

        private bool m_initialized;

        private ICommsHandler m_commsHandler;

        #endregion Data members

        #region Events

        public event EventHandler<DeviceDetectedEventArgs> DeviceDetected;

        public event EventHandler DetectingFinished
        {
            add { m_commsHandler.OnDetectingFinished += value; }
            remove { m_commsHandler.OnDetectingFinished -= value; }
        }

        #endregion Events

        #region Public methods

        public void Initialize(IArcsLogging log)
        {
            // Later calls are ignored, and the log argument is not used here.
            if (!m_initialized)
            {
                m_initialized = true;
                InternalInitialize();
            }
        }

        public void StartDetecting(IPAddress localInterface, TimeSpan scanInterval)
        {
            m_subscribers++;

            // Example: the first caller raises the count to 1 and starts scanning with its
            // interface and interval. A second caller only raises it to 2, so its interface and
            // interval are ignored.
            if (1 == m_subscribers)
            {
                m_commsHandler.OnDeviceDetected += new EventHandler<DeviceDetectedEventArgs>(OnDeviceDetected);
                m_commsHandler.StartDetecting(localInterface, scanInterval);
            }
        }

        public void StopDetecting()
        {
            m_subscribers--;

            // An unmatched StopDetecting takes the count below zero. After that, the next
            // StartDetecting does not reach 1 and does not start scanning.
            if (m_subscribers == 0)
            {
                m_commsHandler.OnDeviceDetected -= new EventHandler<DeviceDetectedEventArgs>(OnDeviceDetected);
                m_commsHandler.StopDetecting();
            }
        }

        #endregion Public methods

        #region Internal methods

        #region Event Handers

        /// <summary>
        /// Forwards the OnDeviceDetected event from devices
        /// </summary>
        /// <param name="sender">Sender of event</param>
        /// <param name="e">Event data</param>
        private void OnDeviceDetected(object sender, DeviceDetectedEventArgs e)
        {
            if (DeviceDetected != null)
            {
                // Rebuilds the args with error code None, so any error code on the incoming args
                // is not passed on.
                DeviceDetected(this, new DeviceDetectedEventArgs(e.DetectedDevice, ArcsErrorCode.None));
            }
        }

        #endregion Event Handers

        #endregion Internal methods

        #region Seams

        public ICommsHandler Seam_Detection
        {
            set
            {
                m_commsHandler = value;
            }
        }

        public int Seam_Subscribers
        {
            set
            {
                m_subscribers = value;
            }
        }

        #endregion Seams

        protected virtual void InternalInitialize()
        {
            m_commsHandler = new CommsHandler();
        }

        /// <summary>
        /// Broadcasts through the underlying handler whatever the subscriber count is; it needs
        /// Initialize to have created that handler.
        /// </summary>
        public void SendRequest(string request)
        {
            m_commsHandler.SendRequestOverBroadcast(request);
        }

    }
}
