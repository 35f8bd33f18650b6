// Stand-in devices (not product code): MXIP devices on UDP 8655, written from the wire format
// the program speaks (frames as in MxIpFrame, the 12-byte header as in MxIpPdu).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    /// <summary>
    /// Plays the devices of family "mxip". Each listens on its address and on its subnet's
    /// broadcast address, port 8655, and answers requests from the port it was asked on:
    /// GET with a VALUE frame of the variable, SET/SETGET by storing the value (SETGET also
    /// answers it), IDENTIFY by answering only when its own variable holds the frame's data.
    /// SET 7/1 "1" applies a new IP address (9/3): the device answers, then moves there.
    /// Variables are kept in the device's Params under "group/variable", e.g. "1/5" (serial).
    /// </summary>
    public class MxIpService : IStandInService
    {
        const int Port = 8655;
        const byte ActionSet = 1, ActionGet = 2, ActionSetGet = 3, ActionValue = 4, ActionIdentify = 8;
        const byte Request = 1, Reply = 2;
        static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        readonly List<Player> m_players = new List<Player>();

        public void Initialize(StandInDevice device)
        {
            if (device.Family != "mxip")
            {
                return;
            }
            byte n = device.Address.GetAddressBytes()[3];
            device["1/1"] = "1001";                                  // art code
            device["1/2"] = "1";                                     // module id (MID)
            device["1/3"] = "MXD-100";                               // model
            device["1/5"] = "MX" + n.ToString("D4") + "-0";          // serial, as the program writes it back
            device["1/6"] = "1.2.3";                                 // firmware
            device["1/7"] = "mxip-" + n;                             // label 1 (name)
            device["1/8"] = "stand-in";                              // label 2
            device["1/11"] = "0";                                    // parent module address: none
            device["2/1"] = "A";                                     // alarm status
            device["2/2"] = "0";                                     // slot
            device["9/1"] = "00:1A:2B:00:00:" + n.ToString("X2");    // MAC
            device["9/2"] = "F";                                     // DHCP
            device["9/3"] = device.Address.ToString();
            device["9/4"] = "255.255.255.0";
            device["9/5"] = "127.0.0.1";
        }

        public void Start(StandIn standIn)
        {
            foreach (StandInDevice device in standIn.Of("mxip"))
            {
                m_players.Add(new Player(device));
            }
        }

        public void Dispose()
        {
            m_players.ForEach(p => p.Dispose());
        }

        /// <summary>The sockets of one device and its answers.</summary>
        class Player : IDisposable
        {
            readonly StandInDevice m_device;
            readonly object m_lock = new object();
            readonly Socket m_broadcast;
            Socket m_unicast;
            byte m_sequence;

            public Player(StandInDevice device)
            {
                m_device = device;
                byte[] address = device.Address.GetAddressBytes();
                byte[] mask = IPAddress.Parse(device["9/4"]).GetAddressBytes();
                for (int i = 0; i < 4; i++)
                {
                    address[i] |= (byte)~mask[i];
                }
                m_broadcast = Open(new IPAddress(address));
                m_unicast = Open(device.Address);
            }

            Socket Open(IPAddress address)
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                socket.EnableBroadcast = true;
                socket.Bind(new IPEndPoint(address, Port));
                new Thread(() => Receive(socket)) { IsBackground = true }.Start();
                return socket;
            }

            void Receive(Socket socket)
            {
                byte[] buffer = new byte[65536];
                try
                {
                    while (true)
                    {
                        EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                        int length = socket.ReceiveFrom(buffer, ref remote);
                        lock (m_lock)
                        {
                            Answer(buffer, length, (IPEndPoint)remote);
                        }
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }

            /// <summary>Answers one datagram; ignores replies and what does not parse.</summary>
            void Answer(byte[] buffer, int length, IPEndPoint remote)
            {
                if (length < 12 || buffer[1] != Request || m_unicast == null)
                {
                    return;
                }
                List<byte[]> answer = new List<byte[]>();
                bool apply = false;
                for (int offset = 12; offset + 4 <= length; offset += (4 + buffer[offset + 3] + 3) / 4 * 4)
                {
                    byte group = buffer[offset], variable = buffer[offset + 1], action = buffer[offset + 2];
                    int dataLength = buffer[offset + 3];
                    if (offset + 4 + dataLength > length)
                    {
                        return;
                    }
                    string key = group + "/" + variable;
                    string data = Latin1.GetString(buffer, offset + 4, dataLength);
                    switch (action)
                    {
                        case ActionIdentify:
                            if (m_device[key] != data) return;
                            break;
                        case ActionGet:
                            if (m_device[key] != null) answer.Add(Frame(group, variable, m_device[key]));
                            break;
                        case ActionSet:
                        case ActionSetGet:
                            if (key == "7/1")
                            {
                                apply = data == "1";
                                break;
                            }
                            m_device[key] = data;
                            if (action == ActionSetGet) answer.Add(Frame(group, variable, data));
                            break;
                    }
                }
                if (answer.Count > 0)
                {
                    ushort mid = ushort.Parse(m_device["1/2"], CultureInfo.InvariantCulture);
                    byte[] header = { 1, Reply, m_sequence++, 0, (byte)(mid >> 8), (byte)mid, 0, 0,
                                      buffer[8], buffer[9], buffer[10], buffer[11] };
                    m_unicast.SendTo(header.Concat(answer.SelectMany(f => f)).ToArray(), remote);
                }
                if (apply && m_device["9/3"] != m_device.Address.ToString())
                {
                    Move(IPAddress.Parse(m_device["9/3"]));
                }
            }

            /// <summary>Takes the new address; answers nothing more if it is not on this machine.</summary>
            void Move(IPAddress address)
            {
                m_device.Address = address;
                m_unicast.Close();
                m_unicast = null;
                try
                {
                    m_unicast = Open(address);
                }
                catch (SocketException) { }
            }

            static byte[] Frame(byte group, byte variable, string value)
            {
                byte[] data = Latin1.GetBytes(value);
                byte[] frame = new byte[(4 + data.Length + 3) / 4 * 4];
                frame[0] = group;
                frame[1] = variable;
                frame[2] = ActionValue;
                frame[3] = (byte)data.Length;
                data.CopyTo(frame, 4);
                return frame;
            }

            public void Dispose()
            {
                lock (m_lock)
                {
                    m_broadcast.Close();
                    if (m_unicast != null) m_unicast.Close();
                    m_unicast = null;
                }
            }
        }
    }
}
