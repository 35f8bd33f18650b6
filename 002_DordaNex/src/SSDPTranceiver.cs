using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace DordaNex
{
    /// <summary>
    /// Sends unicast SSDP searches (UPnP device architecture 1.1) to given addresses and passes
    /// each answer on to the UPnP detection of this machine: as an ssdp:alive NOTIFY for the
    /// answering device, sent to the SSDP multicast group on the local interface with TTL 0, so it
    /// is delivered to the listeners on this machine only.
    /// </summary>
    public class SSDPTranceiver
    {
        private const int SSDP_PORT = 1900;
        private static readonly IPAddress SSDP_GROUP = IPAddress.Parse("239.255.255.250");

        /// <summary>
        /// How long to wait for answers after the searches are sent; unicast searches are answered
        /// at once.
        /// </summary>
        private static readonly TimeSpan AnswerTimeout = TimeSpan.FromSeconds(3);

        private readonly IPAddress m_localInterface;

        /// <summary>
        /// Constructor for SSDPTranceiver.
        /// </summary>
        /// <param name="localInterface">Address of the network interface to send from</param>
        public SSDPTranceiver(IPAddress localInterface)
        {
            m_localInterface = localInterface;
        }

        /// <summary>
        /// Sends an M-SEARCH for root devices to port 1900 of each target and passes the answers
        /// on, on a background task that ends when no answer came for a few seconds.
        /// </summary>
        /// <param name="targets">Addresses to search</param>
        public Task SendUnicastDiscoverMessageAsync(List<IPAddress> targets)
        {
            return Task.Run(() => SendUnicastDiscoverMessage(targets));
        }

        private void SendUnicastDiscoverMessage(List<IPAddress> targets)
        {
            try
            {
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Bind(new IPEndPoint(m_localInterface, 0));
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, m_localInterface.GetAddressBytes());
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 0);
                    socket.ReceiveTimeout = (int)AnswerTimeout.TotalMilliseconds;
                    foreach (IPAddress target in targets)
                    {
                        string search = "M-SEARCH * HTTP/1.1\r\n" +
                                        "HOST: " + target + ":" + SSDP_PORT + "\r\n" +
                                        "MAN: \"ssdp:discover\"\r\n" +
                                        "ST: upnp:rootdevice\r\n" +
                                        "\r\n";
                        socket.SendTo(Encoding.ASCII.GetBytes(search), new IPEndPoint(target, SSDP_PORT));
                    }

                    byte[] buffer = new byte[8192];
                    while (true)
                    {
                        // Ends with a SocketException when no answer came within the timeout.
                        int length = socket.Receive(buffer);
                        string notify = CreateAliveNotify(Encoding.UTF8.GetString(buffer, 0, length));
                        if (notify != null)
                        {
                            socket.SendTo(Encoding.UTF8.GetBytes(notify), new IPEndPoint(SSDP_GROUP, SSDP_PORT));
                        }
                    }
                }
            }
            catch (SocketException)
            {
            }
        }

        /// <summary>
        /// Makes the ssdp:alive NOTIFY that announces the device of a search answer.
        /// </summary>
        /// <returns>The NOTIFY, or null when the message is no search answer with LOCATION and USN</returns>
        private static string CreateAliveNotify(string answer)
        {
            string[] lines = answer.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (!lines[0].StartsWith("HTTP/", StringComparison.OrdinalIgnoreCase))
                return null;

            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0)
                    headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }
            string location, usn, searchTarget, cacheControl;
            if (!headers.TryGetValue("LOCATION", out location) || !headers.TryGetValue("USN", out usn))
                return null;
            if (!headers.TryGetValue("ST", out searchTarget))
                searchTarget = "upnp:rootdevice";
            if (!headers.TryGetValue("CACHE-CONTROL", out cacheControl))
                cacheControl = "max-age=1800";

            return "NOTIFY * HTTP/1.1\r\n" +
                   "HOST: " + SSDP_GROUP + ":" + SSDP_PORT + "\r\n" +
                   "CACHE-CONTROL: " + cacheControl + "\r\n" +
                   "LOCATION: " + location + "\r\n" +
                   "NT: " + searchTarget + "\r\n" +
                   "NTS: ssdp:alive\r\n" +
                   "USN: " + usn + "\r\n" +
                   "\r\n";
        }
    }
}
