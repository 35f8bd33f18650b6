// Stand-in for SadpWrapper, the binding of the camera vendor's native SADP library (not product code):
// the library cannot be had, so this finds devices and changes their network parameters over UDP in
// the plain format below (answered by stubs/DeviceStandIn, family "hik"), not in the vendor's protocol.
//
// Wire format: UDP port 37020, one UTF-8 datagram per message, one key=value per line; the keys are
// the field names of DeviceInfo and SadpDevNetParam.
//   Type=Inquiry   sent to the broadcast address of every local IPv4 subnet, at Start and then every
//                  InquiryInterval.
//   Type=Found     a device's answer to the sender: SerialNO, MAC (with dashes), IPv4Address,
//                  IPv4SubnetMask, IPv4Gateway, DeviceSoftwareVersion, OEMinfo, DevDesc, HttpPort,
//                  Port, DhcpEnabled.
//   Type=Modify    broadcast like the inquiry: MAC (with dashes), Password, and the SadpDevNetParam
//                  fields that have a value (IPv4Address, IPv4SubNetMask, IPv4Gateway, Port,
//                  IPv6MaskLen, DhcpEnable, HttpPort).
//   Type=Modified  the answer of the device with that MAC to the sender: MAC, Result (0 = applied,
//                  otherwise the device's error code: 1 = wrong password, 2 = invalid parameter).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Obnenex.SA.ArcsDriver.Sadp
{
    /// <summary>
    /// One SADP session at a time: Start opens it (with or without a device-found callback), Stop
    /// closes it. Running is the callers' own flag and is not touched here.
    /// </summary>
    public static class SadpWrapper
    {
        /// <summary>UDP port the devices listen on.</summary>
        public const int SadpPort = 37020;
        /// <summary>GetLastError after ModifyDeviceNetParam when no device with the MAC answered.</summary>
        public const uint ErrorNoAnswer = 3;

        static readonly TimeSpan InquiryInterval = TimeSpan.FromSeconds(15);
        static readonly TimeSpan ModifyTimeout = TimeSpan.FromSeconds(3);

        static readonly object m_lock = new object();
        static UdpClient m_socket;
        static Timer m_inquiryTimer;
        static uint m_lastError;
        static string m_logFile;
        static int m_logLevel;

        /// <summary>Set by the callers while a detection session is running.</summary>
        public static bool Running { get; set; }

        /// <summary>
        /// Opens a session (closing one still open): sends an inquiry now and every
        /// InquiryInterval, and hands each device that answers to deviceFind (when not null).
        /// </summary>
        /// <param name="mode">Unused (the callers pass 0).</param>
        public static bool Start(OnDeviceFind deviceFind, int mode, IntPtr userData)
        {
            lock (m_lock)
            {
                Stop();
                UdpClient socket = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true };
                m_socket = socket;
                new Thread(() => Receive(socket, deviceFind, userData)) { IsBackground = true, Name = "SADP receive" }.Start();
                m_inquiryTimer = new Timer(state => Broadcast(socket, "Type=Inquiry\n"), null, TimeSpan.Zero, InquiryInterval);
                return true;
            }
        }

        public static bool Stop()
        {
            lock (m_lock)
            {
                if (m_inquiryTimer != null)
                {
                    m_inquiryTimer.Dispose();
                    m_inquiryTimer = null;
                }
                if (m_socket != null)
                {
                    m_socket.Close();
                    m_socket = null;
                }
                return true;
            }
        }

        /// <summary>
        /// Logs every message sent and received (level 3 and up) or only failures (level 1 and 2) to
        /// SadpWrapper.log in directory.
        /// </summary>
        /// <param name="autoDelete">Unused (the callers pass 0).</param>
        /// <returns>False, logging nothing, when the directory cannot be made.</returns>
        public static bool SetLogToFile(int level, string directory, int autoDelete)
        {
            try
            {
                Directory.CreateDirectory(directory);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
            m_logFile = Path.Combine(directory, "SadpWrapper.log");
            m_logLevel = level;
            return true;
        }

        /// <summary>
        /// Asks the device with this MAC (with dashes) to take the new parameters; true when it
        /// answers that it did, otherwise GetLastError gives its error code (or ErrorNoAnswer).
        /// </summary>
        public static bool ModifyDeviceNetParam(string mac, string password, ref SadpDevNetParam netParam)
        {
            StringBuilder request = new StringBuilder();
            request.AppendFormat("Type=Modify\nMAC={0}\nPassword={1}\n", mac, password);
            foreach (FieldInfo field in typeof(SadpDevNetParam).GetFields())
            {
                object value = field.GetValue(netParam);
                if (value != null)
                {
                    request.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}\n", field.Name, value);
                }
            }

            using (UdpClient socket = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true })
            {
                Broadcast(socket, request.ToString());
                DateTime deadline = DateTime.UtcNow + ModifyTimeout;
                try
                {
                    while (DateTime.UtcNow < deadline)
                    {
                        socket.Client.ReceiveTimeout = Math.Max(1, (int)(deadline - DateTime.UtcNow).TotalMilliseconds);
                        IPEndPoint from = null;
                        Dictionary<string, string> answer = Parse(socket.Receive(ref from), from);
                        string type, answerMac, result;
                        if (answer.TryGetValue("Type", out type) && type == "Modified"
                            && answer.TryGetValue("MAC", out answerMac) && string.Equals(answerMac, mac, StringComparison.OrdinalIgnoreCase)
                            && answer.TryGetValue("Result", out result))
                        {
                            m_lastError = uint.Parse(result, CultureInfo.InvariantCulture);
                            return m_lastError == 0;
                        }
                    }
                }
                catch (SocketException)
                {
                }
                m_lastError = ErrorNoAnswer;
                Log(1, "no answer from " + mac);
                return false;
            }
        }

        /// <summary>The error code of the last failed ModifyDeviceNetParam (0 after a success).</summary>
        public static uint GetLastError()
        {
            return m_lastError;
        }

        static void Receive(UdpClient socket, OnDeviceFind deviceFind, IntPtr userData)
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    Dictionary<string, string> answer = Parse(socket.Receive(ref from), from);
                    string type;
                    if (deviceFind != null && answer.TryGetValue("Type", out type) && type == "Found")
                    {
                        object device = new DeviceInfo();
                        foreach (KeyValuePair<string, string> pair in answer)
                        {
                            FieldInfo field = typeof(DeviceInfo).GetField(pair.Key);
                            if (field != null)
                            {
                                field.SetValue(device, Convert.ChangeType(pair.Value, field.FieldType, CultureInfo.InvariantCulture));
                            }
                        }
                        deviceFind((DeviceInfo)device, userData);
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

        /// <summary>Sends the message to the broadcast address of every local IPv4 subnet.</summary>
        static void Broadcast(UdpClient socket, string message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            IEnumerable<UnicastIPAddressInformation> addresses = NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(nic => nic.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork && a.IPv4Mask != null);
            foreach (UnicastIPAddressInformation address in addresses)
            {
                byte[] broadcast = address.Address.GetAddressBytes();
                byte[] mask = address.IPv4Mask.GetAddressBytes();
                for (int i = 0; i < broadcast.Length; i++)
                {
                    broadcast[i] |= (byte)~mask[i];
                }
                IPEndPoint target = new IPEndPoint(new IPAddress(broadcast), SadpPort);
                try
                {
                    socket.Send(bytes, bytes.Length, target);
                    Log(3, "to " + target + ": " + message);
                }
                catch (SocketException e)
                {
                    Log(1, "to " + target + ": " + e.Message);
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        static Dictionary<string, string> Parse(byte[] datagram, IPEndPoint from)
        {
            string text = Encoding.UTF8.GetString(datagram);
            Log(3, "from " + from + ": " + text);
            return text.Split('\n').Where(line => line.Contains('=')).Select(line => line.Split(new[] { '=' }, 2))
                .GroupBy(pair => pair[0]).ToDictionary(g => g.Key, g => g.Last()[1].TrimEnd('\r'));
        }

        static void Log(int level, string text)
        {
            string logFile = m_logFile;
            if (logFile != null && level <= m_logLevel)
            {
                lock (m_lock)
                {
                    File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + text.TrimEnd('\n').Replace('\n', ' ') + Environment.NewLine);
                }
            }
        }
    }
}
