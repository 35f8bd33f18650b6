// Stand-in devices (not product code): the SADP answers of family "hik", in the plain UDP format
// defined at the top of stubs/SadpWrapper/SadpWrapper.cs (port 37020, key=value lines).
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
    /// Answers an inquiry with each hik device's parameters, and a modify request for a device's
    /// MAC, after checking its password, by keeping the new address, mask, gateway and DHCP state
    /// (the names HikRoutes uses, so the ISAPI reads show them too).
    /// </summary>
    public class HikSadpService : IStandInService
    {
        public const int SadpPort = 37020;
        /// <summary>Result codes of a modify request.</summary>
        public const int ResultApplied = 0, ResultWrongPassword = 1, ResultInvalidParameter = 2;

        UdpClient m_listener;
        readonly Dictionary<StandInDevice, UdpClient> m_senders = new Dictionary<StandInDevice, UdpClient>();
        StandIn m_standIn;

        /// <summary>The SADP-only parameters; the addressing ones are set by HikRoutes.</summary>
        public void Initialize(StandInDevice device)
        {
            if (device.Family != "hik") return;
            byte[] address = device.Address.GetAddressBytes();
            device["serialNumber"] = string.Format("HK-3000120240101CCWR{0:d3}{1:d3}{2:d3}{3:d3}", address[0], address[1], address[2], address[3]);
            device["oemInfo"] = "Obnenex";
            device["port"] = "8000";
        }

        public void Start(StandIn standIn)
        {
            m_standIn = standIn;
            if (!standIn.Of("hik").Any()) return;
            // Broadcasts reach only a socket bound to the wildcard address; several stand-ins may
            // share the port.
            m_listener = new UdpClient();
            m_listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            m_listener.Client.Bind(new IPEndPoint(IPAddress.Any, SadpPort));
            foreach (StandInDevice device in standIn.Of("hik"))
            {
                m_senders[device] = new UdpClient(new IPEndPoint(device.Address, 0));
            }
            new Thread(Receive) { IsBackground = true, Name = "hik SADP" }.Start();
        }

        void Receive()
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    string[] lines = Encoding.UTF8.GetString(m_listener.Receive(ref from)).Split('\n');
                    Dictionary<string, string> message = lines.Where(l => l.Contains('=')).Select(l => l.Split(new[] { '=' }, 2))
                        .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.Last()[1].TrimEnd('\r'));
                    string type;
                    message.TryGetValue("Type", out type);
                    foreach (StandInDevice device in m_standIn.Of("hik"))
                    {
                        if (type == "Inquiry")
                        {
                            Send(device, from, Found(device));
                        }
                        else if (type == "Modify" && string.Equals(Value(message, "MAC"), Mac(device), StringComparison.OrdinalIgnoreCase))
                        {
                            Send(device, from, string.Format("Type=Modified\nMAC={0}\nResult={1}\n", Mac(device), Modify(device, message)));
                        }
                    }
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        string Found(StandInDevice device)
        {
            return "Type=Found\n"
                + "SerialNO=" + device["serialNumber"] + "\n"
                + "MAC=" + Mac(device) + "\n"
                + "IPv4Address=" + device["ipAddress"] + "\n"
                + "IPv4SubnetMask=" + device["subnetMask"] + "\n"
                + "IPv4Gateway=" + device["DefaultGateway"] + "\n"
                + "DeviceSoftwareVersion=" + device["firmwareVersion"] + "\n"
                + "OEMinfo=" + device["oemInfo"] + "\n"
                + "DevDesc=" + device["model"] + "\n"
                + "HttpPort=" + m_standIn.HttpPort + "\n"
                + "Port=" + device["port"] + "\n"
                + "DhcpEnabled=" + (device["addressingType"] == "dynamic" ? 1 : 0) + "\n";
        }

        static int Modify(StandInDevice device, Dictionary<string, string> message)
        {
            if (Value(message, "Password") != device.Password) return ResultWrongPassword;
            IPAddress address, mask, gateway;
            if (!IPAddress.TryParse(Value(message, "IPv4Address"), out address) || !IPAddress.TryParse(Value(message, "IPv4SubNetMask"), out mask)
                || !IPAddress.TryParse(Value(message, "IPv4Gateway"), out gateway))
            {
                return ResultInvalidParameter;
            }
            device["ipAddress"] = address.ToString();
            device["subnetMask"] = mask.ToString();
            device["DefaultGateway"] = gateway.ToString();
            // With DhcpEnable=1 the stub only marks the addressing as dynamic and keeps the
            // address given in the request. A real device would take its address from a DHCP
            // server instead.
            device["addressingType"] = Value(message, "DhcpEnable") == "1" ? "dynamic" : "static";
            return ResultApplied;
        }

        static string Value(Dictionary<string, string> message, string key)
        {
            string value;
            return message.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>The MAC as SADP gives it: with dashes.</summary>
        static string Mac(StandInDevice device)
        {
            return device["MACAddress"].Replace(':', '-');
        }

        void Send(StandInDevice device, IPEndPoint to, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            m_senders[device].Send(bytes, bytes.Length, to);
        }

        public void Dispose()
        {
            if (m_listener != null) m_listener.Close();
            foreach (UdpClient sender in m_senders.Values) sender.Close();
        }
    }
}
