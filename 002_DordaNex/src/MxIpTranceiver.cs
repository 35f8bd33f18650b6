using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Obnenex.SA.ArcsDriver.Common;

namespace DordaNex
{
    /// <summary>
    /// Sends and receives MxIpPdus over UDP on one local interface. Receiving binds the port on
    /// every address (with address reuse, so other programs on this machine can bind it too) so
    /// that broadcast replies arrive as well; messages are sent from that same socket, so replies
    /// come back to the port. Broadcasts go to the directed broadcast address of the interface.
    /// </summary>
    public class MxIpTranceiver : IDisposable
    {
        /// <summary>
        /// Handler for a received PDU.
        /// </summary>
        /// <param name="sender">The tranceiver that received it</param>
        /// <param name="pdu">The received PDU</param>
        /// <param name="source">Address of the sender</param>
        public delegate void MessageReceivedEventHandler(object sender, MxIpPdu pdu, IPAddress source);

        private const int DEFAULT_PORT = 8655;

        private readonly object m_locker = new object();
        private readonly IPAddress m_localAddress;
        private readonly IPAddress m_broadcastAddress;
        private Socket m_socket;
        private int m_port = DEFAULT_PORT;

        /// <summary>
        /// Raised on the receive thread for each datagram that parses as an MxIpPdu.
        /// </summary>
        public event MessageReceivedEventHandler OnMessageReceived;

        /// <summary>
        /// Constructor for MxIpTranceiver.
        /// </summary>
        /// <param name="localAddress">Address of the network interface to use</param>
        public MxIpTranceiver(IPAddress localAddress)
        {
            m_localAddress = localAddress;
            byte[] address = localAddress.GetAddressBytes();
            byte[] mask = IPAddressHelper.GetNetMask(localAddress).GetAddressBytes();
            for (int i = 0; i < address.Length; i++)
            {
                address[i] = (byte)(address[i] | ~mask[i]);
            }
            m_broadcastAddress = new IPAddress(address);
        }

        /// <summary>
        /// Binds the port and starts receiving on a background thread.
        /// </summary>
        /// <param name="port">UDP port to receive on; later sends go to this port</param>
        /// <returns>True if the port could be bound</returns>
        public bool StartReceiving(int port)
        {
            lock (m_locker)
            {
                if (m_socket != null)
                    return true;
                m_port = port;
                Socket socket = CreateSocket(true);
                try
                {
                    socket.Bind(new IPEndPoint(IPAddress.Any, port));
                }
                catch (SocketException)
                {
                    socket.Close();
                    return false;
                }
                m_socket = socket;
                var thread = new Thread(() => ReceiveLoop(socket)) { IsBackground = true, Name = "MxIpTranceiver" };
                thread.Start();
                return true;
            }
        }

        /// <summary>
        /// Stops receiving and frees the port.
        /// </summary>
        public void StopReceiving()
        {
            lock (m_locker)
            {
                if (m_socket == null)
                    return;
                // Closing ends the receive thread's wait; the thread then ends by itself.
                Socket socket = m_socket;
                m_socket = null;
                socket.Close();
            }
        }

        /// <summary>
        /// Broadcasts one PDU without frames, which devices do not answer.
        /// </summary>
        /// <param name="port">UDP port to send to</param>
        /// <returns>True if the message could be sent</returns>
        public bool TestTransmitMessage(int port)
        {
            var pdu = new MxIpPdu { Version = 1, PduType = MxIpPdu.PDUTYPE.REQUEST, MID = 0xffff, ModuleAddress = ushort.MaxValue };
            try
            {
                using (Socket socket = CreateSocket(true))
                {
                    socket.Bind(new IPEndPoint(m_localAddress, 0));
                    socket.SendTo(pdu.ToBytes(), new IPEndPoint(m_broadcastAddress, port));
                }
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a PDU to the directed broadcast address of the interface.
        /// </summary>
        public void BroadcastMessage(MxIpPdu pdu)
        {
            SendMessage(pdu, m_broadcastAddress, true);
        }

        /// <summary>
        /// Sends a PDU to one address, on the port given to StartReceiving (8655 before that).
        /// </summary>
        /// <param name="pdu">PDU to send</param>
        /// <param name="target">Address to send to</param>
        /// <param name="broadcast">True when target is a broadcast address</param>
        public void SendMessage(MxIpPdu pdu, IPAddress target, bool broadcast)
        {
            byte[] message = pdu.ToBytes();
            var endPoint = new IPEndPoint(target, m_port);
            Socket socket = m_socket;
            try
            {
                if (socket != null)
                {
                    socket.SendTo(message, endPoint);
                }
                else
                {
                    // Not receiving: send from a socket of its own on the interface.
                    using (socket = CreateSocket(broadcast))
                    {
                        socket.Bind(new IPEndPoint(m_localAddress, 0));
                        socket.SendTo(message, endPoint);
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

        /// <summary>
        /// Stops receiving.
        /// </summary>
        public void Dispose()
        {
            StopReceiving();
        }

        private static Socket CreateSocket(bool broadcast)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.EnableBroadcast = broadcast;
            return socket;
        }

        private void ReceiveLoop(Socket socket)
        {
            byte[] buffer = new byte[65536];
            while (true)
            {
                EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = socket.ReceiveFrom(buffer, ref remote);
                }
                catch (SocketException)
                {
                    // Closed by StopReceiving, or an ICMP error from an earlier send; go on
                    // only while the socket is still ours.
                    if (socket == m_socket) continue;
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                MxIpPdu pdu = MxIpPdu.Parse(buffer, length);
                MessageReceivedEventHandler handler = OnMessageReceived;
                if (pdu != null && handler != null)
                {
                    handler(this, pdu, ((IPEndPoint)remote).Address);
                }
            }
        }
    }
}
