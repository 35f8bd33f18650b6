// Stand-in devices (not product code): UPnP discovery of lantedor devices (SSDP on UDP 1900 and the description document).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    /// <summary>
    /// Answers SSDP M-SEARCH for every lantedor device (multicast to 239.255.255.250:1900, or
    /// unicast to the device's address) from the device's address with its LOCATION, sends NOTIFY
    /// alive at start and byebye at stop, and serves the description document
    /// (http://address:49152/upnpdevicedesc.xml, no authentication).
    /// </summary>
    public class LantedorUpnpService : IStandInService
    {
        const int SSDP_PORT = 1900;
        const int DESCRIPTION_PORT = 49152;
        const string DESCRIPTION_PATH = "/upnpdevicedesc.xml";
        const string DEVICE_TYPE = "urn:schemas-upnp-org:device:Basic:1";
        static readonly IPAddress SSDP_GROUP = IPAddress.Parse("239.255.255.250");

        readonly List<Socket> m_sockets = new List<Socket>();
        readonly List<TcpListener> m_listeners = new List<TcpListener>();
        readonly Dictionary<StandInDevice, Socket> m_deviceSockets = new Dictionary<StandInDevice, Socket>();

        public void Initialize(StandInDevice device) { }

        public void Start(StandIn standIn)
        {
            List<StandInDevice> devices = standIn.Of(LantedorRoutes.FAMILY).ToList();
            if (devices.Count == 0)
            {
                return;
            }
            // Multicast searches arrive on a socket bound to the port on any address.
            Socket group = Bind(new IPEndPoint(IPAddress.Any, SSDP_PORT));
            group.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(SSDP_GROUP, devices[0].Address));
            new Thread(() => Receive(group, devices)) { IsBackground = true }.Start();

            foreach (StandInDevice device in devices)
            {
                // Unicast searches arrive on, and every answer leaves from, the device's address.
                Socket socket = Bind(new IPEndPoint(device.Address, SSDP_PORT));
                socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, device.Address.GetAddressBytes());
                m_deviceSockets[device] = socket;
                StandInDevice served = device;
                new Thread(() => Receive(socket, new List<StandInDevice> { served })) { IsBackground = true }.Start();

                TcpListener listener = new TcpListener(device.Address, DESCRIPTION_PORT);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                m_listeners.Add(listener);
                new Thread(() => ServeDescriptions(listener, served)) { IsBackground = true }.Start();

                // Only an upnp:rootdevice NOTIFY is sent, once at start and never repeated,
                // whereas UPnP root devices also announce their UDN and device type and announce
                // again before max-age runs out.
                Notify(device, "ssdp:alive");
            }
        }

        Socket Bind(IPEndPoint endPoint)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Bind(endPoint);
            m_sockets.Add(socket);
            return socket;
        }

        static string Udn(StandInDevice device)
        {
            return "uuid:standin-" + (device["Network.1.MacAddress"] ?? "").Replace(":", "").ToLowerInvariant();
        }

        static string Location(StandInDevice device)
        {
            return string.Format("http://{0}:{1}{2}", device.Address, DESCRIPTION_PORT, DESCRIPTION_PATH);
        }

        void Notify(StandInDevice device, string nts)
        {
            string message = "NOTIFY * HTTP/1.1\r\n" +
                             "HOST: 239.255.255.250:1900\r\n" +
                             "CACHE-CONTROL: max-age=1800\r\n" +
                             "LOCATION: " + Location(device) + "\r\n" +
                             "NT: upnp:rootdevice\r\n" +
                             "NTS: " + nts + "\r\n" +
                             "SERVER: StandIn/1.0 UPnP/1.0\r\n" +
                             "USN: " + Udn(device) + "::upnp:rootdevice\r\n\r\n";
            byte[] bytes = Encoding.ASCII.GetBytes(message);
            m_deviceSockets[device].SendTo(bytes, new IPEndPoint(SSDP_GROUP, SSDP_PORT));
        }

        void Receive(Socket socket, List<StandInDevice> devices)
        {
            byte[] buffer = new byte[8192];
            try
            {
                while (true)
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int length = socket.ReceiveFrom(buffer, ref from);
                    string[] lines = Encoding.UTF8.GetString(buffer, 0, length).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                    if (!lines[0].StartsWith("M-SEARCH", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    string st = lines.Where(l => l.StartsWith("ST:", StringComparison.OrdinalIgnoreCase))
                        .Select(l => l.Substring(3).Trim()).FirstOrDefault() ?? "";
                    foreach (StandInDevice device in devices)
                    {
                        if (st == "ssdp:all" || st == "upnp:rootdevice" || st == DEVICE_TYPE || st == Udn(device))
                        {
                            // Each matching search is answered at once, since the MX header is not
                            // read, unlike UPnP devices, which wait a random time of up to MX
                            // seconds; and ssdp:all gets only the upnp:rootdevice answer, where a
                            // UPnP root device answers once each for the root device, its UDN and
                            // its device type.
                            Answer(device, st == "ssdp:all" ? "upnp:rootdevice" : st, from);
                        }
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Answer(StandInDevice device, string st, EndPoint to)
        {
            string usn = st == Udn(device) ? st : Udn(device) + "::" + st;
            string message = "HTTP/1.1 200 OK\r\n" +
                             "CACHE-CONTROL: max-age=1800\r\n" +
                             "EXT:\r\n" +
                             "LOCATION: " + Location(device) + "\r\n" +
                             "SERVER: StandIn/1.0 UPnP/1.0\r\n" +
                             "ST: " + st + "\r\n" +
                             "USN: " + usn + "\r\n\r\n";
            byte[] bytes = Encoding.ASCII.GetBytes(message);
            m_deviceSockets[device].SendTo(bytes, to);
        }

        static string Description(StandInDevice device)
        {
            Func<string, string> value = name => SecurityElement.Escape(device[name] ?? "");
            return "<?xml version=\"1.0\"?>\r\n" +
                   "<root xmlns=\"urn:schemas-upnp-org:device-1-0\">\r\n" +
                   "<specVersion><major>1</major><minor>0</minor></specVersion>\r\n" +
                   "<device>\r\n" +
                   "<deviceType>" + DEVICE_TYPE + "</deviceType>\r\n" +
                   "<friendlyName>" + value("General.UnitName") + "</friendlyName>\r\n" +
                   "<manufacturer>" + value("General.Brand.CompanyName") + "</manufacturer>\r\n" +
                   "<modelDescription>" + value("General.Brand.ModelName") + "</modelDescription>\r\n" +
                   "<modelName>" + value("General.Brand.ModelName") + "</modelName>\r\n" +
                   "<serialNumber>" + value("General.SerialNumber") + "</serialNumber>\r\n" +
                   "<UDN>" + Udn(device) + "</UDN>\r\n" +
                   "<presentationURL>http://" + device.Address + "/</presentationURL>\r\n" +
                   "</device>\r\n" +
                   "</root>\r\n";
        }

        void ServeDescriptions(TcpListener listener, StandInDevice device)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() =>
                    {
                        using (client)
                        using (NetworkStream stream = client.GetStream())
                        using (StreamReader reader = new StreamReader(stream, Encoding.ASCII))
                        {
                            try
                            {
                                string[] first = (reader.ReadLine() ?? "").Split(' ');
                                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                                // The method is not checked, so a HEAD request also gets the
                                // document as a body, which HTTP servers leave out for HEAD.
                                if (first.Length > 1 && first[1] == DESCRIPTION_PATH)
                                {
                                    HttpServer.Write(stream, 200, "text/xml", Description(device), "");
                                }
                                else
                                {
                                    HttpServer.Write(stream, 404, "text/plain", "not found", "");
                                }
                            }
                            catch (IOException) { }
                        }
                    }) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            foreach (StandInDevice device in m_deviceSockets.Keys)
            {
                try
                {
                    Notify(device, "ssdp:byebye");
                }
                catch (SocketException) { }
            }
            m_listeners.ForEach(l => l.Stop());
            m_sockets.ForEach(s => s.Close());
        }
    }
}
