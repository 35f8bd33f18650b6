using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace DordaNex
{
    /// <summary>
    /// Sends unicast SSDP searches (UPnP device architecture 1.1) to given addresses. The search is
    /// sent from the SSDP port of the local interface and the socket is released right after, so
    /// the devices' answers arrive at that port, where the UPnP detection listens.
    /// </summary>
    public class SSDPTranceiver
    {
        private const int SSDP_PORT = 1900;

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
        /// Sends an M-SEARCH for root devices to port 1900 of each target, on a background task.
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
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    socket.Bind(new IPEndPoint(m_localInterface, SSDP_PORT));
                    foreach (IPAddress target in targets)
                    {
                        string search = "M-SEARCH * HTTP/1.1\r\n" +
                                        "HOST: " + target + ":" + SSDP_PORT + "\r\n" +
                                        "MAN: \"ssdp:discover\"\r\n" +
                                        "ST: upnp:rootdevice\r\n" +
                                        "\r\n";
                        socket.SendTo(Encoding.ASCII.GetBytes(search), new IPEndPoint(target, SSDP_PORT));
                    }
                }
            }
            catch (SocketException)
            {
            }
        }
    }
}
