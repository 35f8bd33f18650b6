using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Obnenex.SA.ArcsDriver.Common;

namespace Obnenex.SA.ArcsDriver.RenvoTec
{
    /// <summary>
    /// Detects BC/FD devices over the OEM broadcast: a "detect" request goes to UDP port 6666
    /// of every host, and each device answers with its details to port 6667 of the asking host
    /// (message format: OemBroadcastMessage). Sockets are opened by StartDetecting only.
    /// </summary>
    public class CommsHandler : ICommsHandler
    {
        #region Member Variables

        private IPAddress m_localInterface = IPAddress.Any;
        private UdpClient m_receiver;
        private Timer m_scanTimer;

        #endregion Member Variables

        #region Events

        public event EventHandler<DeviceDetectedEventArgs> OnDeviceDetected;

        public event EventHandler OnDetectingFinished;

        #endregion Events

        #region Public Methods

        /// <summary>
        /// Listens for answers on port 6667 of the local interface and sends a detection request
        /// now and then every scanInterval.
        /// </summary>
        /// <param name="localInterface">Address of the interface to detect on; null for any.</param>
        /// <param name="scanInterval">Time between two detection requests.</param>
        public void StartDetecting(IPAddress localInterface, TimeSpan scanInterval)
        {
            m_localInterface = localInterface ?? IPAddress.Any;
            m_receiver = new UdpClient(new IPEndPoint(m_localInterface, OemBroadcastMessage.REPLY_PORT));
            UdpClient receiver = m_receiver;
            new Thread(() => Receive(receiver)) { IsBackground = true, Name = "OEM broadcast detection" }.Start();

            string request = OemBroadcastMessage.Format(new Dictionary<string, object>
            {
                { OemBroadcastMessage.KEY_MESSAGE, OemBroadcastMessage.MESSAGE_DETECT }
            });
            m_scanTimer = new Timer(state => SendRequestOverBroadcast(request), null, TimeSpan.Zero, scanInterval);
        }

        /// <summary>
        /// Stops the requests, closes the listening socket and raises OnDetectingFinished.
        /// </summary>
        public void StopDetecting()
        {
            m_scanTimer.Dispose();
            m_receiver.Close();
            if (OnDetectingFinished != null)
            {
                OnDetectingFinished(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sends the request to UDP port 6666 of every host, from the detection interface if
        /// detection was started.
        /// </summary>
        /// <param name="request">Message text (OemBroadcastMessage).</param>
        public void SendRequestOverBroadcast(string request)
        {
            using (UdpClient sender = new UdpClient(new IPEndPoint(m_localInterface, 0)))
            {
                sender.EnableBroadcast = true;
                byte[] bytes = Encoding.UTF8.GetBytes(request);
                sender.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Broadcast, OemBroadcastMessage.REQUEST_PORT));
            }
        }

        #endregion Public Methods

        #region Utility Methods

        /// <summary>
        /// Reports every "device" answer until the socket is closed.
        /// </summary>
        private void Receive(UdpClient receiver)
        {
            try
            {
                while (true)
                {
                    IPEndPoint source = new IPEndPoint(IPAddress.Any, 0);
                    Dictionary<string, string> fields = OemBroadcastMessage.Parse(receiver.Receive(ref source));
                    if (OemBroadcastMessage.MESSAGE_DEVICE == Value(fields, OemBroadcastMessage.KEY_MESSAGE))
                    {
                        try
                        {
                            ReportDevice(fields);
                        }
                        catch (FormatException)
                        {
                            // An answer with a malformed address is dropped.
                        }
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void ReportDevice(Dictionary<string, string> fields)
        {
            ArcsDeviceBE device = new ArcsDeviceBE(Guid.NewGuid());
            device.IPAddress = IPAddress.Parse(Value(fields, OemBroadcastMessage.KEY_IP));
            device.MACAddress = Value(fields, OemBroadcastMessage.KEY_MAC);
            device.Name = Value(fields, OemBroadcastMessage.KEY_NAME);
            device.Subnet = IPAddress.Parse(Value(fields, OemBroadcastMessage.KEY_SUBNET));
            device.Gateway = IPAddress.Parse(Value(fields, OemBroadcastMessage.KEY_GATEWAY));
            device.Brand = Value(fields, OemBroadcastMessage.KEY_BRAND);
            device.Model = Value(fields, OemBroadcastMessage.KEY_MODEL);
            device.Firmware = Value(fields, OemBroadcastMessage.KEY_FIRMWARE);
            device.SerialNumber = Value(fields, OemBroadcastMessage.KEY_SERIAL);
            device.Project = Value(fields, OemBroadcastMessage.KEY_PROJECT);
            device.DeviceType = ArcsDeviceType.DEVICE_TYPE_OEM;
            if (OnDeviceDetected != null)
            {
                OnDeviceDetected(this, new DeviceDetectedEventArgs(device, ArcsErrorCode.None));
            }
        }

        /// <summary>
        /// The field's value; an empty string when the message lacks it.
        /// </summary>
        private static string Value(Dictionary<string, string> fields, string key)
        {
            string value;
            return fields.TryGetValue(key, out value) ? value : string.Empty;
        }

        #endregion Utility Methods
    }
}
