/*
 * Wraps one AutoDetect for a device list: start and stop are guarded by a started flag, and a
 * start is refused while the interface is 0.0.0.0. The target list is remembered for
 * RestartDetection. Each detected device is added to the list, and then its address is raised on
 * the list's GUI thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Obnenex.SA.ArcsDriver.Common;

namespace DordaNex
{
    public class DeviceDetector
    {
        public delegate void DeviceDetectedHandler(IPAddress address);
        
        public event DeviceDetectedHandler DeviceDetected;

        private readonly AutoDetect m_autoDeviceDetection = new AutoDetect();

        private readonly DeviceListData m_deviceList;

        private bool m_detectionStarted;

        private bool m_hasInvalidNetworkInterface;
        private List<IPAddress> m_targetDevices;

        public DeviceDetector(DeviceListData deviceList)
        {
            m_deviceList = deviceList;
        }

        public void ChangeNetworkInterface(IPAddress address, IPAddress netmask)
        {
            m_hasInvalidNetworkInterface = address.Equals(IPAddress.Any) || netmask.Equals(IPAddress.Any);

            m_autoDeviceDetection.LocalAddress = address;
            m_autoDeviceDetection.LocalNetmask = netmask;
        }

        public void StartDetection(List<IPAddress> targetDevices = null)
        {
            // Local network interface not available, do not start
            if (m_hasInvalidNetworkInterface)
                return;

            // A start while already running is ignored, including any new target list.
            if (!m_detectionStarted)
            {
                m_targetDevices = targetDevices;
                // Subscribing before AutoDetect.StartDetection ensures no early detection is
                // missed.
                m_autoDeviceDetection.OnDetectedDevice += OnDeviceDetected;
                m_autoDeviceDetection.StartDetection(targetDevices);
                m_detectionStarted = true;
            }
        }

        public void StopDetection()
        {
            if (m_detectionStarted)
            {
                m_autoDeviceDetection.OnDetectedDevice -= OnDeviceDetected;
                m_autoDeviceDetection.StopDetection();
                m_detectionStarted = false;
            }
        }

        /// <summary>
        /// With an invalid interface this stops detection and then leaves it stopped, because
        /// StartDetection returns early.
        /// </summary>
        public void RestartDetection()
        {
            StopDetection();
            StartDetection(m_targetDevices);
        }

        private void OnDeviceDetected(ArcsDeviceBE info, AutoDetect.DetectionMethod usedMethod, ArcsSettings settings)
        {
            // The list is updated before DeviceDetected is raised, so subscribers already find the
            // device in the list: both run on the list's window thread, the add first.
            m_deviceList.AddDeviceFromAutoDetect(info, usedMethod, settings);

            // The subscriber check runs when the queued action executes, not when the device
            // arrives.
            m_deviceList.RunOnGuiThread(() =>
            {
                if (DeviceDetected != null)
                {
                    DeviceDetected(info.IPAddress);
                }
            });
        }
    }
}
