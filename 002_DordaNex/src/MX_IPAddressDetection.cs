using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace DordaNex
{
    /// <summary>
    /// Event arguments for IP changed.
    /// </summary>
    public class EventIpChangedArgs : EventArgs
    {
        /// <summary>
        /// Describes one requested or reported IP change of a device identified by serial number.
        /// </summary>
        private IPAddress m_CurrentIp;
        private IPAddress m_NewIp;
        private IPAddress m_NewNetMask;
        private IPAddress m_NewGateWay;
        private string m_SerialNumber;
        private bool m_UseDhcp;

        /// <summary>
        /// Constructor of the EventIpChangedArgs.
        /// </summary>
        public EventIpChangedArgs(IPAddress currentIp, IPAddress newIp, IPAddress newNetMask, IPAddress newGateWay, string serialNumber, bool useDhcp)
        {
            m_CurrentIp = currentIp;
            m_NewIp = newIp;
            m_NewNetMask = newNetMask;
            m_NewGateWay = newGateWay;
            m_SerialNumber = serialNumber;
            m_UseDhcp = useDhcp;
        }

        /// <summary>
        /// Constructor of the EventIpChangedArgs.
        /// </summary>
        public EventIpChangedArgs()
        {
            m_CurrentIp = IPAddress.Parse("0.0.0.0");
            m_NewIp = IPAddress.Parse("0.0.0.0");
            m_NewNetMask = IPAddress.Parse("0.0.0.0");
            m_NewGateWay = IPAddress.Parse("0.0.0.0");
            m_SerialNumber = "";
            m_UseDhcp = false;
        }

        /// <summary>
        /// Get/Set property for the current ip address.
        /// </summary>
        public IPAddress CurrentIp
        {
            get { return m_CurrentIp; }
            set { m_CurrentIp = value; }
        }

        /// <summary>
        /// Get/Set property for the new ip address.
        /// </summary>
        public IPAddress NewIp
        {
            get { return m_NewIp; }
            set { m_NewIp = value; }
        }

        /// <summary>
        /// Get/Set property for the new net mask.
        /// </summary>
        public IPAddress NewNetMask
        {
            get { return m_NewNetMask; }
            set { m_NewNetMask = value; }
        }

        /// <summary>
        /// Get/Set property for the new gate way.
        /// </summary>
        public IPAddress NewGateWay
        {
            get { return m_NewGateWay; }
            set { m_NewGateWay = value; }
        }

        /// <summary>
        /// Get/Set property for the serial number.
        /// </summary>
        public string SerialNumber
        {
            get { return m_SerialNumber; }
            set { m_SerialNumber = value; }
        }

        /// <summary>
        /// Get/Set property so that the device will use DHCP instead.
        /// </summary>
        public bool Dhcp
        {
            get { return m_UseDhcp; }
            set { m_UseDhcp = value; }
        }
    }

    /// <summary>
    /// Class for detecting MX & IP address.
    /// Provides functions for detecting IP address from 
    /// Multicast packets.
    /// </summary>
    public class MxIpDetection
    {
        /// <summary>
        /// This member holds the number of instances
        /// of this Mx and Ip detector.
        /// </summary>
        private static int m_instances;

        /// <summary>
        /// This member holds the Mx and Ip detector class.
        /// </summary>
        private static MxIpDetector m_detector;

        /// <summary>
        /// Set while this instance holds a start of the shared detector.
        /// </summary>
        private bool m_started;

        /// <summary>
        /// Delegate and event required for registration of event handler. 
        /// Generated whenever a device has been detected.
        /// </summary>
        public event EventHandler<Obnenex.SA.ArcsDriver.Common.DeviceDetectedEventArgs> DeviceDetected;

        /// <summary>
        /// Delegate and event required for registration of event handler. 
        /// Generated when the ip address is changed.
        /// </summary>
        public event EventHandler<EventIpChangedArgs> IpChanged;
        /// <summary>
        /// Initializes the MxIpDetection.
        /// </summary>
        public void Initialize(IPAddress localAddress)
        {
            // The count is not synchronized, so Initialize and Teardown must be called from one
            // thread.
            m_instances++;
            if (1 == m_instances)
            {
                // Only the first instance creates the detector; its localAddress is used, and
                // later instances' addresses are ignored.
                m_detector = new MxIpDetector(localAddress);
            }
        }

        /// <summary>
        /// Teardown the MxIpDetection.
        /// </summary>
        public void Teardown()
        {
            m_instances--;
            if (0 == m_instances)
            {
                // Detection calls after the last Teardown, or before any Initialize, find a null
                // detector.
                m_detector = null;
            }
        }


        /// <summary>
        /// Starts the detection.
        /// </summary>
        /// <param name="scanInterval">The time to wait between scanning 
        /// for devices in the subnet</param>
        public void StartDetection(TimeSpan scanInterval)
        {
            // Every instance subscribes to the shared detector, so each starting instance gets the
            // shared events.
            m_detector.DeviceDetected += RaiseDeviceDetected;
            m_detector.IpChanged += RaiseIpChanged;
            m_detector.Start(scanInterval);
            m_started = true;
        }

        /// <summary>
        /// Stops the MX & IP detection.
        /// </summary>
        public void StopDetection()
        {
            // Releases only a start this instance holds; the shared detector stops with the last
            // started instance.
            if (!m_started)
                return;
            m_started = false;
            m_detector.Stop();
            m_detector.DeviceDetected -= RaiseDeviceDetected;
            m_detector.IpChanged -= RaiseIpChanged;
        }

        /// <summary>
        /// Starts the detection for multiple specific devices.
        /// </summary>
        public void DetectUnicast(List<IPAddress> addresses)
        {
            // An empty list starts no thread.
            if (0 == addresses.Count)
                return;

            // Runs on a separate thread so the caller is not blocked; events raised from it arrive
            // on that thread.
            Thread thread = new Thread(() => { m_detector.StartUnicast(addresses); });
            thread.Start();
        }

        /// <summary>
        /// Changes the IP address for a specific device.
        /// </summary>
        public void ChangeIpAddress(IPAddress address, IPAddress netMask, IPAddress gateway, string serialNumber, bool hasDhcp)
        {
            m_detector.ChangeIpAddress(address, netMask, gateway, serialNumber, hasDhcp);
        }

        /// <summary>
        /// Raise Device Detected Event.
        /// </summary>
        protected void RaiseDeviceDetected(object sender, Obnenex.SA.ArcsDriver.Common.DeviceDetectedEventArgs args)
        {
            // The event is read once, so a handler removed on another thread cannot leave it null.
            var handler = DeviceDetected;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Raise IP Changed Event.
        /// </summary>
        protected void RaiseIpChanged(object sender, EventIpChangedArgs args)
        {
            var handler = IpChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
