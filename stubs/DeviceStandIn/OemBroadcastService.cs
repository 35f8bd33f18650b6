// Stand-in devices (not product code): the OEM broadcast of the "oem" family (detection and
// network settings), as 007's CommsHandler and ArcsTransmitChannel speak it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    /// <summary>
    /// One socket on UDP port 6666 (SO_REUSEADDR, any address, so it gets the broadcasts) for all
    /// "oem" devices. Messages are "key=value" lines; "message=detect" is answered by every device,
    /// from its own address, to port 6667 of the sender with "message=device" and its ip, mac,
    /// name, subnet, gateway, brand, model, firmware, serial and project; "message=network" with
    /// a device's mac sets that device's address, mask, gateway and DHCP (no answer).
    /// </summary>
    public class OemBroadcastService : IStandInService
    {
        const int RequestPort = 6666;
        const int ReplyPort = 6667;

        UdpClient m_socket;
        List<StandInDevice> m_devices;

        public void Initialize(StandInDevice device) { }

        public void Start(StandIn standIn)
        {
            m_devices = standIn.Of("oem").ToList();
            if (m_devices.Count == 0)
            {
                return;
            }
            m_socket = new UdpClient();
            m_socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_socket.Client.Bind(new IPEndPoint(IPAddress.Any, RequestPort));
            new Thread(Receive) { IsBackground = true }.Start();
        }

        void Receive()
        {
            try
            {
                while (true)
                {
                    IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    Dictionary<string, string> message = Parse(m_socket.Receive(ref sender));
                    string kind = Field(message, "message");
                    if (kind == "detect")
                    {
                        m_devices.ForEach(d => Answer(d, sender.Address));
                    }
                    else if (kind == "network")
                    {
                        StandInDevice device = m_devices.FirstOrDefault(d => string.Equals(d["root.Network.eth0.MACAddress"], Field(message, "mac"), StringComparison.OrdinalIgnoreCase));
                        if (device != null)
                        {
                            Apply(device, message);
                        }
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        static void Answer(StandInDevice device, IPAddress requester)
        {
            string mac = device["root.Network.eth0.MACAddress"];
            string text = string.Join("\n", new[]
            {
                "message=device",
                "ip=" + device["root.Network.IPAddress"],
                "mac=" + mac,
                "name=" + device["root.Network.HostName"],
                "subnet=" + device["root.Network.SubnetMask"],
                "gateway=" + device["root.Network.DefaultRouter"],
                "brand=" + device["root.Brand.Brand"],
                "model=" + device["root.Brand.ProdShortName"],
                "firmware=" + device["root.Properties.Firmware.Version"],
                "serial=" + mac.Replace(":", ""),
                "project=obnenex",
            }) + "\n";
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            using (UdpClient client = new UdpClient(new IPEndPoint(device.Address, 0)))
            {
                client.Send(bytes, bytes.Length, new IPEndPoint(requester, ReplyPort));
            }
        }

        static void Apply(StandInDevice device, Dictionary<string, string> message)
        {
            if (Field(message, "dhcp") == "yes")
            {
                device["root.Network.BootProto"] = "dhcp";
                return;
            }
            device["root.Network.BootProto"] = "none";
            device["root.Network.IPAddress"] = Field(message, "ip");
            device["root.Network.SubnetMask"] = Field(message, "subnet");
            device["root.Network.DefaultRouter"] = Field(message, "gateway");
        }

        static Dictionary<string, string> Parse(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2)
                .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.Last()[1]);
        }

        static string Field(Dictionary<string, string> message, string key)
        {
            string value;
            return message.TryGetValue(key, out value) ? value : "";
        }

        public void Dispose()
        {
            if (m_socket != null)
            {
                m_socket.Close();
            }
        }
    }
}
