/*
 * Changes a detected device's IP address, subnet mask, gateway and DHCP flag, then reports the
 * outcome through two events that are raised on the GUI thread. The caller builds the object with
 * the local address, the device and the list of detected devices, subscribes to the events and
 * calls SendNewNetworkSettings. That method stores the requested values in m_newDeviceSettings,
 * which every send path and both raise helpers read, and then picks one of four transports. The
 * OEM and SADP paths report before returning, and the HTTP path reports from its completion
 * callback. The MXIP path starts detection plus a 30-second timer, and whichever of the device's
 * IP-changed event or the timer tick comes first ends the wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Obnenex.SA.ArcsDriver.Sadp;
using System.Windows.Forms;

namespace DordaNex
{
    public class ChangeIpAddressFormUPC : IDisposable // PMS2528 7.1.0
    {
        /// <summary>
        /// The value is in milliseconds for a Windows Forms timer, so 30000 is 30 seconds. If no
        /// IpChanged arrives by then, the change is reported as failed, even though detection was
        /// started for 60 seconds.
        /// </summary>
        private const int MXIP_RESPONSE_DELAY = 30000;

        /// <summary>
        /// Built with this object as the sender; both events pass through it so that subscribers
        /// run on the GUI thread.
        /// </summary>
        private readonly EventRaiser m_eventRaiser;
        /// <summary>
        /// Read only by SendNewNetworkSettings, to decide whether the SADP path applies.
        /// </summary>
        private List<Device> m_detectedDevices;
        private Device m_device;
        private readonly System.Resources.ResourceManager m_resource = new System.Resources.ResourceManager("DordaNex.LocalizationStrings", System.Reflection.Assembly.GetExecutingAssembly());
        private IPAddress m_localAddress;
        /// <summary>
        /// Null until SendNewNetworkSettings runs, and both raise helpers and every send path
        /// dereference it, so nothing may report before a send.
        /// </summary>
        private NewDeviceSettings m_newDeviceSettings;
        /// <summary>
        /// Non-null only while an MXIP change is waiting for the device's reply; Dispose checks
        /// this to know whether a wait must be ended.
        /// </summary>
        private MxIpDetection m_mxipDetect;
        /// <summary>
        /// Lives for the whole object; SendNewNetworkSettings uses it for SADP sends, and
        /// LastSadpError is read after a failed send.
        /// </summary>
        private SadpNetworkConfigurator sadpNetConf;
        /// <summary>
        /// A new timer is created for each MXIP send; it is stopped and unhooked by whichever
        /// handler ends the wait.
        /// </summary>
        private Timer m_responseTimeoutTimer;
        private bool m_disposed;

        public ChangeIpAddressFormUPC(IPAddress localAddress, Device device, List<Device> detectedDevices)
        { 
            m_detectedDevices = detectedDevices;
            m_device = device;
            m_localAddress = localAddress;

            m_eventRaiser = new EventRaiser(this);

            sadpNetConf = new SadpNetworkConfigurator();
        }

        public event EventHandler<NetworkSettingsChangeEventArgs> NetworkSettingsChangeSuccessful;
        public event EventHandler<NetworkSettingsChangeEventArgs> NetworkSettingsChangeFailed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Passes false, so only the disposed flag is set and no managed member is touched from the
        /// finalizer thread.
        /// </summary>
        ~ChangeIpAddressFormUPC()
        {
            Dispose(false);
        }

        public bool DhcpEnabled
        {
            get { return m_device.DHCPOn; }
        }

        public string IpAddress
        {
            get { return GetIpAddressOrDefault(m_device.IPAddress); }
        }

        public string Gateway
        {
            get { return GetIpAddressOrDefault(m_device.Gateway); }
        }

        public string SubnetMask
        {
            get { return GetIpAddressOrDefault(m_device.SubnetMask); }
        }

        public object DeviceName
        {
            get { return m_device.DeviceName; }
        }

        /// <summary>
        /// The first matching branch wins, so a device detected over MXIP uses MXIP even if it also
        /// reports IRC. Every other device falls through to HTTP.
        /// </summary>
        public void SendNewNetworkSettings(IPAddress ipAddress, IPAddress netmask, IPAddress gateway, bool enableDhcp)
        {
            m_newDeviceSettings = new NewDeviceSettings
                                         {
                                             IpAddress = ipAddress,
                                             Netmask = netmask,
                                             Gateway = gateway,
                                             DhcpEnabled = enableDhcp
                                         };

            if (m_device.GetDetectionProtocol(AutoDetect.DetectionMethod.MXIP))
            {
                SendNetworkSettingsOverMxIpProtocol();
            }
            else if (m_device.GetDetectionProtocol(AutoDetect.DetectionMethod.IRC))
            {
                SendNetworkSettingsOverOemProtocol();
            }
            // PMS3205 begin
            else if (m_detectedDevices.Any(dev => dev.IPAddress.Equals(m_device.IPAddress) && string.Compare(dev.SerialNumber, m_device.SerialNumber) != 0 && dev.DeviceType == Obnenex.SA.ArcsDriver.Common.ArcsDeviceType.SC6x
                                                  && m_device.DeviceType == Obnenex.SA.ArcsDriver.Common.ArcsDeviceType.SC6x))
            {
                SendNetworkSettingsOverSadp();
            }
            // PMS3205 end
            else
            {
                SendNetworkSettingsOverHttpProtocol();
            }
        }

        /// <summary>
        /// Safe to call repeatedly: once m_disposed is set, later calls return at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }

            if (disposing)
            {
                if (m_mxipDetect != null)
                {
                    // REQ 7125024. Dispose responsibility taken overfrom GUI class DeviceManagerForm which is cleared-up via Dispose(bool).
                    // Still waiting for the device's reply: the wait ends here as on its timeout.
                    m_responseTimeoutTimer.Stop();
                    m_responseTimeoutTimer.Tick -= WaitForMxIpResponse_Tick;
                    StopMxIpDetection();
                }
                // The SADP session the configurator opened is released now, not at some later
                // garbage collection.
                sadpNetConf.Dispose();
            }

            // Set on both the explicit and the finalizer path, so Dispose followed by finalization
            // does no second cleanup.
            m_disposed = true;
        }

        /// <summary>
        /// StartMxIpDetection subscribes to IpChanged before ChangeIpAddress is sent, so a reply
        /// that arrives quickly still reaches the handler. The serial number gets "-0" appended,
        /// for example "A1" becomes "A1-0".
        /// </summary>
        private void SendNetworkSettingsOverMxIpProtocol()
        {
            StartMxIpDetection();
            m_mxipDetect.ChangeIpAddress(m_newDeviceSettings.IpAddress, m_newDeviceSettings.Netmask, m_newDeviceSettings.Gateway, m_device.SerialNumber + "-0",
                                         m_newDeviceSettings.DhcpEnabled);

            m_responseTimeoutTimer = new Timer { Interval = MXIP_RESPONSE_DELAY };
            m_responseTimeoutTimer.Tick += WaitForMxIpResponse_Tick;
            m_responseTimeoutTimer.Start();
        }


        /// <summary>
        /// instantiate MXIP Detection
        /// </summary>
        private void StartMxIpDetection()
        {
            // Initialize receives the local address before the handler is attached and detection
            // starts.
            m_mxipDetect = new MxIpDetection();
            m_mxipDetect.Initialize(m_localAddress);
            m_mxipDetect.IpChanged += MxipDetect_IpChanged;
            m_mxipDetect.StartDetection(TimeSpan.FromSeconds(60));
        }

        /// <summary>
        /// Undoes StartMxIpDetection in reverse order. It then clears the field so that Dispose and
        /// the other handler see that no wait is in progress.
        /// </summary>
        private void StopMxIpDetection()
        {
            m_mxipDetect.IpChanged -= MxipDetect_IpChanged;
            m_mxipDetect.StopDetection();
            m_mxipDetect.Teardown();
            m_mxipDetect = null;
        }

        /// <summary>
        /// No reply is awaited over this broadcast: success is reported right after
        /// SendIPAddressInfo returns.
        /// </summary>
        private void SendNetworkSettingsOverOemProtocol()
        {
            Obnenex.SA.ArcsDriver.RenvoTec.ArcsTransmitChannel OEMBroadcastChannel = new Obnenex.SA.ArcsDriver.RenvoTec.ArcsTransmitChannel();

            // send new IP address via OEM protocol
            OEMBroadcastChannel.SendIPAddressInfo(
                                                    m_device.DeviceModel,
                                                    m_device.OEMProject,
                                                    m_device.DeviceName,
                                                    m_newDeviceSettings.IpAddress,
                                                    m_newDeviceSettings.Netmask,
                                                    m_newDeviceSettings.Gateway,
                                                    m_device.MACAddress, m_newDeviceSettings.DhcpEnabled);

            string message = m_resource.GetString("The change of the network settings was successful");
            RaiseNetworkSettingsChangeSuccessful(message);
        }

        /// <summary>
        /// The handler is attached before IpAddressSet so that its completion cannot be missed. Any
        /// exception from GetHttpApi or IpAddressSet is reported as invalid input.
        /// </summary>
        private void SendNetworkSettingsOverHttpProtocol()
        {
            try
            {
                HttpApiParameter param = m_device.GetHttpApi();
                param.RequestCompleted += OnHttpRequestCompleted;
                param.IpAddressSet(m_device, m_newDeviceSettings.IpAddress, m_newDeviceSettings.Netmask, m_newDeviceSettings.Gateway, m_newDeviceSettings.DhcpEnabled);

                // For FD6x, success is reported as soon as the request is issued, and
                // OnHttpRequestCompleted reports only a failure. Other device types report the
                // outcome from OnHttpRequestCompleted.
                if (m_device.DeviceType == Obnenex.SA.ArcsDriver.Common.ArcsDeviceType.FD6x)
                {
                    // this is done in OnHttpRequestCompleted method for SC5x Devices
                    string message = m_resource.GetString("The change of the network settings was successful");
                    RaiseNetworkSettingsChangeSuccessful(message);
                }
            }
            catch (Exception)
            {
                string message = m_resource.GetString("The new settings are invalid. Please check your input and try again.");
                RaiseNetworkSettingsChangeFailed(message);
            }
        }
        /// <summary>
        /// The new settings are sent as strings, DHCP as byte 1 or 0, and the device's current HTTP
        /// port and port are kept.
        /// </summary>
        private void SendNetworkSettingsOverSadp()
        {
            SadpDevNetParam NewParameters = new SadpDevNetParam();

            NewParameters.IPv4Address = m_newDeviceSettings.IpAddress.ToString();
            NewParameters.IPv4SubNetMask = m_newDeviceSettings.Netmask.ToString();
            NewParameters.IPv4Gateway = m_newDeviceSettings.Gateway.ToString();
            NewParameters.DhcpEnable = m_newDeviceSettings.DhcpEnabled ? (byte)1 : (byte)0;
            NewParameters.HttpPort = m_device.HttpPort;
            NewParameters.Port = m_device.Port;			

            // The device is addressed by MAC with hyphens, e.g. "00:11:22:33:44:55" becomes
            // "00-11-22-33-44-55".
            string specificMac = m_device.MACAddress.Replace(":", "-");
            if (sadpNetConf.SendNewNetworkSettings(NewParameters, specificMac, m_device.Password))  
            {
                string message = m_resource.GetString("The change of the network settings was successful");
                RaiseNetworkSettingsChangeSuccessful(message);
            }
            else
            {
                // The SADP error code is appended to the localized text, so the user sees why the
                // device rejected the change.
                string message = m_resource.GetString("The new settings are invalid. Please check your input and try again.")+ " Sadp error code = " + sadpNetConf.LastSadpError();
                RaiseNetworkSettingsChangeFailed(message);
            }
        }

        /// <summary>
        /// Writes the new values into the shared Device object before the event fires, so handlers
        /// already see the updated device.
        /// </summary>
        private void RaiseNetworkSettingsChangeSuccessful(string message)
        {
            if (m_newDeviceSettings.DhcpEnabled)
            {
                m_device.IPAddress = IPAddress.Parse("0.0.0.0");
                m_device.SubnetMask = IPAddress.Parse("0.0.0.0");
                m_device.Gateway = IPAddress.Parse("0.0.0.0");
            }
            else
            {
                m_device.IPAddress = m_newDeviceSettings.IpAddress;
                m_device.SubnetMask = m_newDeviceSettings.Netmask;
                m_device.Gateway = m_newDeviceSettings.Gateway;
            }

            // <REQ 6136264>  
            // HTTP operation are  asynchronous Raise network setting at end of async operation.</REQ 6136264>
            NetworkSettingsChangeEventArgs args = new NetworkSettingsChangeEventArgs(m_newDeviceSettings.IpAddress, m_newDeviceSettings.Netmask, m_newDeviceSettings.Gateway, message);

            m_eventRaiser.RaiseEventOnGuiThread(NetworkSettingsChangeSuccessful, args); 
        }

        private void RaiseNetworkSettingsChangeFailed(string message)
        {
            // Carries the device's current fields, which a failed attempt leaves unchanged because
            // only the success helper writes them.
            NetworkSettingsChangeEventArgs args = new NetworkSettingsChangeEventArgs(m_device.IPAddress, m_device.SubnetMask, m_device.Gateway, message);
            m_eventRaiser.RaiseEventOnGuiThread(NetworkSettingsChangeFailed, args);
        }

        /// <summary>
        /// Timeout path: it runs on the GUI thread, ends detection and reports failure.
        /// </summary>
        private void WaitForMxIpResponse_Tick(object sender, EventArgs e)
        {
            m_responseTimeoutTimer.Stop();
            m_responseTimeoutTimer.Tick -= WaitForMxIpResponse_Tick;
            StopMxIpDetection();

            string message = m_resource.GetString("A change of network settings failed"); // REQ 7812808
            RaiseNetworkSettingsChangeFailed(message);
        }

        /// <summary>
        /// Reply path: unhooking the tick before stopping ensures the timeout handler cannot also
        /// report for the same attempt.
        /// </summary>
        private void MxipDetect_IpChanged(object sender, EventIpChangedArgs e)
        {
            m_responseTimeoutTimer.Tick -= WaitForMxIpResponse_Tick;
            m_responseTimeoutTimer.Stop();
            StopMxIpDetection();

            string message = m_resource.GetString("The network settings are sent to the device using a broadcast. Check for device availability on the new port in one minute.");
            RaiseNetworkSettingsChangeSuccessful(message);
        }

        private void OnHttpRequestCompleted(HttpApiParameter sender)
        {
            // unsubscribe from event
            sender.RequestCompleted -= OnHttpRequestCompleted;
            var message = string.Empty;

            // Only the IP-set request types get a failure message. Other request types leave it
            // empty, so their failures raise with an empty message.
            if (sender.RequestType == HttpApiParameter.OpType.IPADDRESSSET || sender.RequestType == HttpApiParameter.OpType.BOOTDEVICEAFTERIPADDRESSSET)
            {
                // The device is treated as answering unless it was unreachable, didn't implement
                // the call, or was incompatible. For SERVICE_UNAVAILABLE the IP error is cleared
                // but the missing trigger is kept.
                if(sender.Error != ErrorCode.NOT_REACHABLE && sender.Error != ErrorCode.NOT_IMPLEMENTED && sender.Error != ErrorCode.INCOMPATIBLE_DEVICE)
                {
                    m_device.Status_ipError = false;
                    // REQ 7855384 & 7900594: Checking for b.MissingDevice will not work for ALC-Coders
                    if (sender.Error != ErrorCode.SERVICE_UNAVAILABLE)
                    {
                        m_device.ClearMissingTrigger();
                    }
                }

                // Picked even when Error is NONE (falling to default), but in that case the text
                // is replaced by the success message below.
                switch (sender.Error)
                {
                    case ErrorCode.UNAUTHORIZED:
                        // let user know that the action failed due to incorrect credentials
                        message = string.Format(m_resource.GetString("The change of the network settings failed of device {0} because the device credentials are incorrect"), sender.Target.IPAddress);
                        break;
                    case ErrorCode.INCOMPATIBLE_DEVICE:
                        message = string.Format(m_resource.GetString("The change of the network settings failed of device {0} because this operation is incompatible with this device"), sender.Target);
                        break;
                    // PMS2164 : Updated failure cause message
                    default:
                        message = string.Format(m_resource.GetString("The change of the network settings failed of device {0}: cause unknown"), sender.Target.IPAddress);
                        break;
                }
            }

            // The outcome is decided by Error alone, regardless of RequestType.
            if (sender.Error == ErrorCode.NONE)
            {
                // An FD6x device's success was reported when the request was sent.
                if (m_device.DeviceType == Obnenex.SA.ArcsDriver.Common.ArcsDeviceType.FD6x)
                    return;
                // PMS2164 : Updated success message
                message = m_resource.GetString("The change of the network settings was successful");
                RaiseNetworkSettingsChangeSuccessful(message);
            }
            else
            {
                RaiseNetworkSettingsChangeFailed(message);
            }
        }

        // PMS3527 (REQ 7923509)
        private static string GetIpAddressOrDefault(IPAddress ipAddress)
        {
            try
            {
                return ipAddress.ToString();
            }
            catch (Exception)
            {
                return IPAddress.Any.ToString();
            }
        }

        /// <summary>
        /// Holds a single pending request; each call to SendNewNetworkSettings replaces it.
        /// </summary>
        private class NewDeviceSettings
        {
            public IPAddress IpAddress { get; set; }
            public IPAddress Netmask { get; set; }
            public IPAddress Gateway { get; set; }
            public bool DhcpEnabled { get; set; }
        }
    }
}
