// Stand-in for the ManagedUPnP library (not product code): SSDP discovery of UPnP root devices.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ManagedUPnP.Components
{
    /// <summary>
    /// Finds UPnP root devices: sends an SSDP M-SEARCH when activated and listens for NOTIFY
    /// announcements on 239.255.255.250:1900. Each device's description is read once per UDN and
    /// reported with DeviceAdded; a byebye reports DeviceRemoved.
    /// </summary>
    public class UPnPDiscovery
    {
        const int SSDP_PORT = 1900;
        static readonly IPAddress SSDP_GROUP = IPAddress.Parse("239.255.255.250");
        const string SEARCH_TARGET = "upnp:rootdevice";

        public event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        public event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;

        readonly object m_lock = new object();
        /// <summary>UDNs reported (or being read), so each is added once.</summary>
        readonly HashSet<string> m_known = new HashSet<string>();
        Socket m_notifySocket;
        Socket m_searchSocket;
        bool m_active;

        /// <summary>
        /// True starts listening and searching; false stops and frees the sockets.
        /// </summary>
        public bool Active
        {
            get { return m_active; }
            set
            {
                lock (m_lock)
                {
                    if (value == m_active)
                    {
                        return;
                    }
                    m_active = value;
                    if (value)
                    {
                        Start();
                    }
                    else
                    {
                        Stop();
                    }
                }
            }
        }

        void Start()
        {
            m_known.Clear();
            m_notifySocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Several listeners (programs, stand-ins) share port 1900 on one machine.
            m_notifySocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_notifySocket.Bind(new IPEndPoint(IPAddress.Any, SSDP_PORT));
            m_notifySocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(SSDP_GROUP));

            m_searchSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            m_searchSocket.Bind(new IPEndPoint(IPAddress.Any, 0));

            Socket notify = m_notifySocket, search = m_searchSocket;
            new Thread(() => Receive(notify)) { IsBackground = true, Name = "SSDP notify" }.Start();
            new Thread(() => Receive(search)) { IsBackground = true, Name = "SSDP search" }.Start();

            string request = "M-SEARCH * HTTP/1.1\r\n" +
                             "HOST: 239.255.255.250:1900\r\n" +
                             "MAN: \"ssdp:discover\"\r\n" +
                             "MX: 2\r\n" +
                             "ST: " + SEARCH_TARGET + "\r\n\r\n";
            byte[] bytes = Encoding.ASCII.GetBytes(request);
            m_searchSocket.SendTo(bytes, new IPEndPoint(SSDP_GROUP, SSDP_PORT));
        }

        void Stop()
        {
            m_notifySocket.Close();
            m_searchSocket.Close();
            m_notifySocket = null;
            m_searchSocket = null;
        }

        void Receive(Socket socket)
        {
            byte[] buffer = new byte[8192];
            try
            {
                while (true)
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int length = socket.ReceiveFrom(buffer, ref from);
                    Handle(Encoding.UTF8.GetString(buffer, 0, length));
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Handles a search response or a NOTIFY; M-SEARCH requests of others are ignored.
        /// </summary>
        void Handle(string message)
        {
            string[] lines = message.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0)
                {
                    headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                }
            }
            bool isResponse = lines[0].StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase);
            bool isNotify = lines[0].StartsWith("NOTIFY", StringComparison.OrdinalIgnoreCase);
            string usn, location, nts;
            if ((!isResponse && !isNotify) || !headers.TryGetValue("USN", out usn))
            {
                return;
            }
            int separator = usn.IndexOf("::", StringComparison.Ordinal);
            string udn = separator < 0 ? usn : usn.Substring(0, separator);
            headers.TryGetValue("NTS", out nts);

            if (isNotify && "ssdp:byebye".Equals(nts, StringComparison.OrdinalIgnoreCase))
            {
                bool removed;
                lock (m_lock)
                {
                    removed = m_active && m_known.Remove(udn);
                }
                EventHandler<DeviceRemovedEventArgs> removedHandler = DeviceRemoved;
                if (removed && removedHandler != null)
                {
                    removedHandler(this, new DeviceRemovedEventArgs(udn));
                }
                return;
            }
            if (!headers.TryGetValue("LOCATION", out location))
            {
                return;
            }
            lock (m_lock)
            {
                if (!m_active || !m_known.Add(udn))
                {
                    return;
                }
            }
            Device device;
            try
            {
                device = new Device(location);
            }
            catch (Exception)
            {
                // Unreadable description: forget the UDN, so a later announcement tries again.
                lock (m_lock)
                {
                    m_known.Remove(udn);
                }
                return;
            }
            EventHandler<DeviceAddedEventArgs> addedHandler = DeviceAdded;
            if (m_active && addedHandler != null)
            {
                addedHandler(this, new DeviceAddedEventArgs(device));
            }
        }
    }
}
