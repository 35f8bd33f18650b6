/*
 * Adapts one shared detector to the IArcsAutoDetect contract. The constructor initialises the
 * process-wide LantedorDetector with the settings and the information object. StartDetecting
 * attaches to its DeviceDetected event and starts scanning, and StopDetecting detaches and stops
 * it. Each detected device passes through an overridable hook before it is raised again.
 */
using System;
using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.UPnP;

namespace Obnenex.SA.ArcsDriver.Lantedor
{
    /// <summary>
    /// Wraps the shared LantedorDetector instance and re-raises its DeviceDetected events with this
    /// object as sender.
    /// </summary>
    public class ArcsAutoDetect : IArcsAutoDetect
    {
        public event EventHandler<DeviceDetectedEventArgs> DeviceDetected;

        public event EventHandler DetectingFinished;

        /// <summary>
        /// Keeps subscriptions from doubling: a second StartDetecting while busy does nothing, so
        /// OnDeviceDetected is attached at most once per start.
        /// </summary>
        private bool m_isBusyDetecting;
        private ArcsSettings m_settings;
        private LantedorDetector m_detector;

        public ArcsAutoDetect(ArcsSettings settings, IArcsInformation arcsInformation)
        {
            m_settings = settings;

            // The detector instance is shared, so each construction re-initialises that same
            // detector with its own settings.
            m_detector = LantedorDetectorSingleton.Instance;
            m_detector.Initialize(settings, arcsInformation);
        }

        public void StartDetecting(TimeSpan scanInterval)
        {
            if (!m_isBusyDetecting)
            {
                m_detector.DeviceDetected += OnDeviceDetected;
                m_detector.StartDetecting(scanInterval);
                m_isBusyDetecting = true;
            }
        }

        public void StopDetecting()
        {
            if (m_isBusyDetecting)
            {
                m_detector.DeviceDetected -= OnDeviceDetected;
                m_detector.StopDetecting();
                m_isBusyDetecting = false;
            }

            // This is raised on every call, including when no detection was running.
            if (DetectingFinished != null)
            {
                DetectingFinished(this, EventArgs.Empty);
            }
        }

        private void OnDeviceDetected(object sender, DeviceDetectedEventArgs e)
        {
            HandleDetectedDevice(e);
        }

        protected virtual void HandleDetectedDevice(DeviceDetectedEventArgs e)
        {
            if (DeviceDetected != null)
            {
                DeviceDetected(this, e);
            }
        }
    }
}
