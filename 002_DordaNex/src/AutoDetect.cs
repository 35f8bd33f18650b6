/*
 * Runs several device discoveries side by side and funnels the reports they accept into the single
 * OnDetectedDevice event. These are an OEM broadcast driver, an SC56x driver scanning by UPnP, an
 * MXIP broadcast detector and SADP. StartDetection first probes whether broadcast send and receive
 * work on the chosen local interface. It then creates each detector once, starts scanning only
 * where the settings and probes allow, and sends unicast probes to an optional target list.
 * Accepted reports pass through FireDeviceDetectedEvent, which drops addresses outside the target
 * list and trims the serial number. StopDetection tears down and clears every detector, so a later
 * start builds them anew.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Obnenex.OM.Logging;
using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.CalmeBex;
using Obnenex.SA.ArcsDriver.Lantedor;
using Obnenex.SA.ArcsDriver.Sadp;
using DordaNex.Properties;
using OemArcsDriver = Obnenex.SA.ArcsDriver.CalmeBex.ArcsDriver;
using Sc56xArcsDriver = Obnenex.SA.ArcsDriver.Lantedor.ArcsDriver;

namespace DordaNex
{
    public class AutoDetect
    {
        /// <summary>
        /// Detection Method.
        /// </summary>
        public enum DetectionMethod { UNKNOWN = -1, IRC = 0, MXIP, UPNP, MAX, SADP }

        /// <summary>
        /// Auto detect devices event handler.
        /// </summary>
        /// <param name="info">
        /// Device data.
        /// </param>
        public delegate void DeviceDetectedHandler(ArcsDeviceBE info, DetectionMethod method, ArcsSettings settings);

        /// <summary>
        /// Event handler for receiving detected devices.
        /// </summary>
        public event DeviceDetectedHandler OnDetectedDevice;
        private OemArcsDriver m_oemDetection;
        /// <summary>
        /// Records whether StartDetecting was called on the OEM driver, so StopOemDetection calls
        /// StopDetecting only in that case; the driver object exists whether or not scanning began.
        /// </summary>
        private bool m_oemDetectStarted;
        private Sc56xArcsDriver m_sc56xDetection;
        private MxIpDetection m_mxipDetection;
        private SadpDetection m_sadpDetector;
        private ArcsSettings m_settings;
        /// <summary>
        /// Set by the broadcast probes in StartDetection, and set to true again whenever the
        /// matching detector delivers a device.
        /// </summary>
        private bool m_oemDetectionAvailable;
        private bool m_mxipDetectionAvailable;
        /// <summary>
        /// Re-scan intervals handed to each detector's start call: 74, 75 and 76 seconds.
        /// </summary>
        private static TimeSpan DetectIntervalMxIp = TimeSpan.FromSeconds(74);
        private static TimeSpan DetectIntervalOem = TimeSpan.FromSeconds(75);
        private static TimeSpan DetectIntervalSc56x = TimeSpan.FromSeconds(76);
        /// <summary>
        /// Null means no filtering; otherwise it is the same list instance the caller passed to
        /// StartDetection, not a copy.
        /// </summary>
        private List<IPAddress> m_targetDevices;

        // Fields to access local resources
        private readonly ResourceManager m_resourceManager = new ResourceManager(
            "DordaNex.LocalizationStrings",
            Assembly.GetExecutingAssembly());

        /// <summary>
        /// Constructor.
        /// </summary>
        public AutoDetect()
        {
            m_mxipDetectionAvailable = false;
            m_oemDetectionAvailable = false;
            m_settings.Log = new ArcsLogging();
        }

        /// <summary>
        /// What network interface (IP address) to use for detection.
        /// </summary>
        public IPAddress LocalAddress
        {
            // Only updates the stored settings; the Start methods skip detectors that already
            // exist, so those are not rebuilt until StopDetection has cleared them.
            set { m_settings.LocalInterface = value; }
        }

        /// <summary>
        /// What network interface (Netmask) to use for detection.
        /// </summary>
        public IPAddress LocalNetmask
        {
            set { m_settings.LocalMask = value; }
        }

        /// <summary>
        /// Start to detecting devices.
        /// </summary>        
        public void StartDetection(List<IPAddress> targetDevices = null)
        {
            Log.Info("Using network interface '{0}' (Netmask: {1})", m_settings.LocalInterface, m_settings.LocalMask);
            bool broadcastCheckFailed = false;
            // Both broadcast detectors share the Binary_autodetect setting, and a probe runs only
            // when that setting is on, so a disabled setting never leads to the warning below.
            bool mxipDetectionPossible = Settings.Default.Binary_autodetect;
            if (mxipDetectionPossible && !IsMXIPDetectionPossible())
            {
                mxipDetectionPossible = false;
                broadcastCheckFailed = true;
            }
            bool oemDetectionPossible = Settings.Default.Binary_autodetect;
            if (oemDetectionPossible && !IsOemDetectionPossible())
            {
                oemDetectionPossible = false;
                broadcastCheckFailed = true;
            }

            // One warning covers either or both failed probes; MessageBox.Show is modal, so no
            // detector starts until the user dismisses it.
            if (broadcastCheckFailed)
            {
                String localizedString = m_resourceManager.GetString("Broadcast detection is not possible.");
                String title = m_resourceManager.GetString("Warning");
                MessageBox.Show(localizedString, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Stored before any detector starts, so FilterOnIp drops every device, broadcast
            // replies included, whose address is not in this list. A start without targets clears
            // it and reports every detected address.
            m_targetDevices = targetDevices != null && targetDevices.Count > 0 ? targetDevices : null;

            // Detectors are created and their handlers attached even when their broadcast scan is
            // off; the flag only decides whether periodic scanning starts.
            StartOemDetection(oemDetectionPossible);
            StartSc56xDetection();
            StartMxIpDetection(mxipDetectionPossible);

            if (Settings.Default.SADP_autodetect)
            {
                StartSadpDetection();
            }

            if (m_targetDevices != null)
            {
                // MXIP unicast is sent only when the MXIP probe passed, whereas the SSDP unicast
                // discovery goes to the targets whatever the settings say.
                if (mxipDetectionPossible)
                    m_mxipDetection.DetectUnicast(targetDevices);
                SSDPTranceiver tranceiver = new SSDPTranceiver(m_settings.LocalInterface);
                tranceiver.SendUnicastDiscoverMessageAsync(targetDevices);
            }
        }

        /// <summary>
        /// Stop to detecting devices.
        /// </summary>
        public void StopDetection()
        {
            StopOemDetection();
            StopMxIpDetection();
            StopSc56xDetection();
            StopSadpDetection();
        }

        /// <summary>
        /// Start MXIP detection.
        /// </summary>
        private void StartMxIpDetection(bool startMXIPDetect)
        {            
            // An existing detector is reused untouched, so a second StartDetection neither
            // re-initializes it nor changes whether it scans.
            if (m_mxipDetection == null)
            {
                m_mxipDetection = new MxIpDetection();
                m_mxipDetection.Initialize(m_settings.LocalInterface);
                m_mxipDetection.DeviceDetected += OnDeviceDetectedByMxIpDetector;
                if (startMXIPDetect)
                {
                    m_mxipDetection.StartDetection(DetectIntervalMxIp);
                }
            }

        }

        /// <summary>
        /// Stop MXIP detection.
        /// </summary>
        private void StopMxIpDetection()
        {
            if (m_mxipDetection != null)
            {
                // Scanning stops before the handler is detached and the detector torn down;
                // clearing the field lets the next start create a fresh one.
                m_mxipDetection.StopDetection();
                m_mxipDetection.DeviceDetected -= OnDeviceDetectedByMxIpDetector;
                m_mxipDetection.Teardown();
                m_mxipDetection = null;
            }
        }

        /// <summary>
        /// Start SC56x detection.
        /// </summary>
        private void StartSc56xDetection()
        {
            if (m_sc56xDetection == null)
            {
                m_sc56xDetection = new Sc56xArcsDriver(m_settings);
                m_sc56xDetection.Initialize();
                m_sc56xDetection.AutoDetect.DeviceDetected += OnDeviceDetectedBySc56xOemDetector;
                // The SC56x driver is always created, but its periodic scan runs only when
                // UPNP_autodetect is on.
                bool upnpDetectionPossible = Settings.Default.UPNP_autodetect;
                if (upnpDetectionPossible)
                {
                    // UPnP scanning depends only on its own
                    // setting and not on the broadcast checks.
                    m_sc56xDetection.AutoDetect.StartDetecting(DetectIntervalSc56x);
                }                               
            }
        }

        /// <summary>
        /// Stop SC56x detection.
        /// </summary>
        private void StopSc56xDetection()
        {
            if (m_sc56xDetection != null)
            {
                m_sc56xDetection.AutoDetect.StopDetecting();
                m_sc56xDetection.AutoDetect.DeviceDetected -= OnDeviceDetectedBySc56xOemDetector;
                m_sc56xDetection.Teardown();
                m_sc56xDetection = null;
            }
        }

        /// <summary>
        /// Start OEM detection.
        /// </summary>
        private void StartOemDetection(bool startOEMDetect)
        {
            if (m_oemDetection == null)
            {
                m_oemDetection = new OemArcsDriver(m_settings);
                m_oemDetection.Initialize();
                m_oemDetection.AutoDetect.DeviceDetected += OnDeviceDetectedByOemDetector;
                if(startOEMDetect){
                    m_oemDetection.AutoDetect.StartDetecting(DetectIntervalOem);
                }
                // Stored whether or not scanning began, so StopOemDetection knows if StopDetecting
                // is needed.
                m_oemDetectStarted = startOEMDetect;
            }
        }

        /// <summary>
        /// Stop OEM detection.
        /// </summary>
        private void StopOemDetection()
        {
            if (m_oemDetection != null)
            {
                if (m_oemDetectStarted)
                {
                    m_oemDetection.AutoDetect.StopDetecting();
                    m_oemDetectStarted = false;
                }
                m_oemDetection.AutoDetect.DeviceDetected -= OnDeviceDetectedByOemDetector;
                m_oemDetection.Teardown();
                m_oemDetection = null;
            }
        }

        /// <summary>
        /// Start SADP detection
        /// </summary>
        private void StartSadpDetection()
        {
            if (m_sadpDetector == null)
            {
                m_sadpDetector = new SadpDetection();
                m_sadpDetector.StartDetecting();
                m_sadpDetector.DeviceDetected += OnDeviceDetectedBySadp;
            }
        }

        /// <summary>
        /// Stop SADP detection
        /// </summary>
        private void StopSadpDetection()
        {
            if (m_sadpDetector != null)
            {
                // The handler is detached before the detector is stopped, so reports are no longer
                // forwarded during shutdown.
                m_sadpDetector.DeviceDetected -= OnDeviceDetectedBySadp;
                m_sadpDetector.StopDetecting();
                m_sadpDetector = null;
            }
        }

        /// <summary>
        /// Check detection through OEM broadcast is possible.
        /// </summary>
        private bool IsOemDetectionPossible()
        {             
            // Receives on port 6667 and transmits on 6666; the result is also kept in
            // m_oemDetectionAvailable.
            m_oemDetectionAvailable = IsProprietaryDetectionPossible(m_settings.LocalInterface, 6666, 6667);
            return m_oemDetectionAvailable;
        }

        /// <summary>
        /// Check detection through MXIP broadcast is possible.
        /// </summary>
        private bool IsMXIPDetectionPossible()
        {            
            // MXIP both sends and receives on port 8655.
            m_mxipDetectionAvailable = IsProprietaryDetectionPossible(m_settings.LocalInterface, 8655, 8655);
            return m_mxipDetectionAvailable;
        }
        #region Device detected event handlers

        /// <summary>
        /// Reports are forwarded only while the SC56x driver field is set. Any exception, including
        /// one thrown by an OnDetectedDevice subscriber, is logged with its message and not
        /// rethrown.
        /// </summary>
        private void OnDeviceDetectedByMxIpDetector(object sender, DeviceDetectedEventArgs e)
        {
            try
            {
                if (m_sc56xDetection != null)
                {
                    m_mxipDetectionAvailable = true;
                    FireDeviceDetectedEvent(e.DetectedDevice, DetectionMethod.MXIP);
                }
            }
            catch (Exception ex)
            {
                Log.Error("OnDeviceDetectedByMxIpDetector (): An exception occured: {0}", ex.Message);
            }            
        }

        private void OnDeviceDetectedByOemDetector(object sender, DeviceDetectedEventArgs e)
        {
            // Either success code is accepted here. The brand is overwritten with the fixed value
            // before the driver check, so the device object is changed even when it is not
            // forwarded.
            if (e.DetectionError == ArcsErrorCode.ARCS_IO_Success || e.DetectionError == ArcsErrorCode.ARCS_Driver_Success)
            {
                e.DetectedDevice.Brand = "obnenex";
                if (m_oemDetection != null)
                {
                    m_oemDetectionAvailable = true;
                    FireDeviceDetectedEvent(e.DetectedDevice, DetectionMethod.IRC);
                }
            }
        }

        private void OnDeviceDetectedBySc56xOemDetector(object sender, DeviceDetectedEventArgs e)
        {
            // Only ARCS_Driver_Success is accepted; the OEM support check decides the result only
            // after the SC56x driver field has been cleared.
            if (e.DetectionError == ArcsErrorCode.ARCS_Driver_Success)
            {
                var isVerified = false;
                if (m_sc56xDetection != null)
                {
                    isVerified = true;
                }
                else if ((m_oemDetection != null) && m_oemDetection.Information.IsSupported(e.DetectedDevice))
                {
                    isVerified = true;
                }

                if (isVerified)
                {
                    FireDeviceDetectedEvent(e.DetectedDevice, DetectionMethod.UPNP);
                }
            }
        }

        private void OnDeviceDetectedBySadp(object sender, SadpDeviceDetectedEventArgs e)
        {
            try
            {
                // The serial is split on the "CCWR" marker and the text after the first marker is
                // kept. "AB12CCWR3456" gives "3456", and "XCCWRYCCWRZ" gives "Y". Without a
                // marker, the whole serial is kept.
                String[] serialParts = e.Device.SerialNO.Split(new string[] { "CCWR" }, StringSplitOptions.None);
                String serialNumber = "";
                if (serialParts.Length < 2)
                {
                    serialNumber = e.Device.SerialNO;
                }
                else
                {
                    serialNumber = serialParts[1];
                }

                // IPAddress.Parse throws FormatException on a malformed address text; the catch
                // below then drops this device silently.
                ArcsDeviceBE detectedDevice = new ArcsDeviceBE(Guid.NewGuid())
                {
                    Subnet = IPAddress.Parse(e.Device.IPv4SubnetMask),
                    Gateway = IPAddress.Parse(e.Device.IPv4Gateway),
                    Firmware = e.Device.DeviceSoftwareVersion,
                    SerialNumber = serialNumber,
                    Brand = e.Device.OEMinfo,
                    Status = ArcsDeviceStatus.ARCS_Device_Status_Detected,
                    Model = e.Device.DevDesc,
                    IPAddress = IPAddress.Parse(e.Device.IPv4Address),
                    DeviceType = ArcsDeviceType.ARCS_Device_Type_Camera,
                    MACAddress = e.Device.MAC,
                    HttpPort = e.Device.HttpPort,
                    Port = (ushort)e.Device.Port
                    
                };
                FireDeviceDetectedEvent(detectedDevice, DetectionMethod.SADP);
            }
            catch (FormatException)
            {
            }

        }
        #endregion
        #region Utilities

        /// <summary>
        /// Check broadcasting transmitting and receiving on toBeChecked address is possible.
        /// </summary>
        private bool IsProprietaryDetectionPossible(IPAddress toBeChecked, int txPort, int rxPort)
        {
            bool status = false;
            using (MxIpTranceiver tranceiver = new MxIpTranceiver(toBeChecked))
            {
                // Receiving must start on rxPort before transmitting is tried; the && skips the
                // transmit test when receiving failed, and the using block disposes the tranceiver
                // either way.
                status = tranceiver.StartReceiving(rxPort);
                tranceiver.StopReceiving();
                status = status && tranceiver.TestTransmitMessage(txPort);
            }
            return status;
        }

        /// <summary>
        /// Firing Device detected events and filters on detected device
        /// </summary>
        /// <param name="device">
        /// Detected device.
        /// </param>
        /// <param name="method">
        /// Detection method you are using, for example: OEM broadcasting.
        /// </param>
        private void FireDeviceDetectedEvent(ArcsDeviceBE device, DetectionMethod method)
        {
            // A device outside the target list is dropped, and so is every device while no
            // subscriber is attached; the serial is trimmed only for devices that are reported.
            if (FilterOnIp(device.IPAddress) && OnDetectedDevice != null)
            {
                // Trims the device object's own SerialNumber, so the caller's instance is changed,
                // not a copy.
                device.SerialNumber = RemoveTrailerInSerialNumber(device.SerialNumber);
                OnDetectedDevice(device, method, m_settings);
            }
        }

        private bool FilterOnIp(IPAddress address)
        {
            // IPAddress.Equals compares the address value, so a separately parsed address still
            // matches a target entry.
            return m_targetDevices == null || m_targetDevices.Exists(x => x.Equals(address));
        }

        private static string RemoveTrailerInSerialNumber(string SerialNumber)
        {
            string serial = SerialNumber;
            if (SerialNumber != null)
            {
                // Cuts at the last "-0". "AB12-0001" becomes "AB12", and "A-01-02" becomes "A-01".
                // A serial starting with "-0", where the index is 0, stays unchanged, as does one
                // without "-0"; null is returned as null.
                int index = SerialNumber.LastIndexOf("-0");
                if (index > 0)
                    serial = SerialNumber.Substring(0, index);
            }
            return serial;
        }
        #endregion
    }
}
