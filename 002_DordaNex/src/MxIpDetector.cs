/*
 * Finds devices on the local network by broadcasting identify requests on a timer and turning
 * their replies into detected-device or IP-changed events. Start and Stop are reference counted:
 * the first Start arms a one-shot poll timer and starts receiving, and the last Stop undoes both.
 * StartUnicast queries given addresses directly, and ChangeIpAddress broadcasts a settings change
 * aimed at one serial number. Replies are decoded frame by frame and raised through an
 * EventRaiser. Request ids and their lock are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Timers;
using Obnenex.SA.ArcsDriver.Common;
using Timer = System.Timers.Timer;

namespace DordaNex
{
    internal class MxIpDetector
    {
        #region Properties

        /// <summary>
        /// Static, so one lock serialises request building across all detectors; StartUnicast holds
        /// it while CreateRequestPdu takes it again, which works because C# locks are reentrant.
        /// </summary>
        private static readonly object m_locker = new object(); // lock for thread save unicast requests
        private static uint m_requestId = 20011219;

        private readonly IPAddress m_localIpAddress;
        private readonly MxIpTranceiver m_mxIpTranceiver;
        private readonly Timer m_pollTimer = new Timer();
        private readonly EventRaiser m_eventRaiser;

        private TimeSpan m_pollInterval;
        /// <summary>
        /// Number of outstanding Start calls; detection stays active while it is above zero.
        /// </summary>
        private int m_referenceCount;
        private byte m_senderSequenceNumber;

        public bool IsStarted { get; private set; }

        #endregion Properties

        #region Events

        public event EventHandler<DeviceDetectedEventArgs> DeviceDetected;
        public event EventHandler<EventIpChangedArgs> IpChanged;

        #endregion Events

        #region Constructor

        public MxIpDetector(IPAddress localIpAddress)
        {
            m_localIpAddress = localIpAddress;
            m_mxIpTranceiver = new MxIpTranceiver(localIpAddress);
            m_eventRaiser = new EventRaiser(this);
        }

        #endregion Constructor

        #region Interface

        /// <summary>
        /// Only the first Start applies pollInterval and initialises; nested calls just raise the
        /// count, so their interval is ignored.
        /// </summary>
        public void Start(TimeSpan pollInterval)
        {
            if (m_referenceCount == 0)
            {
                m_pollInterval = pollInterval;
                Initialize();
            }
            m_referenceCount++;
        }

        /// <summary>
        /// Each Stop pairs with an earlier Start; teardown happens only when the count returns
        /// exactly to zero.
        /// </summary>
        public void Stop()
        {
            m_referenceCount--;
            if (m_referenceCount == 0)
            {
                TearDown();
            }
        }

        #endregion Interface

        #region Implementation

        private void Initialize()
        {
            // Subscribing again on each Start is balanced by the unsubscribes in TearDown, so
            // restarts do not double the handlers.
            m_pollTimer.Elapsed += TimerElapsedHandler;
            m_pollTimer.Interval = TimeSpan.FromSeconds(1).TotalMilliseconds; // wait 1 second for the first request, this gives the UI chance to setup the events
            // With AutoReset off each arming fires once, and TimerElapsedHandler re-arms the timer
            // itself, so one burst finishes before the next wait begins.
            m_pollTimer.AutoReset = false;
            m_pollTimer.Start();

            m_mxIpTranceiver.OnMessageReceived += MessageReceivedHandler;
            // IsStarted reflects whether the transceiver began receiving, not whether the timer
            // runs.
            IsStarted = m_mxIpTranceiver.StartReceiving(8655);
        }

        private void TearDown()
        {
            m_pollTimer.Elapsed -= TimerElapsedHandler;
            m_pollTimer.Stop();
            IsStarted = false;
            m_mxIpTranceiver.StopReceiving();
            m_mxIpTranceiver.OnMessageReceived -= MessageReceivedHandler;
        }

        /// <summary>
        /// Builds one request that names the target by serial number, then sets and reads back its
        /// address, mask, gateway and DHCP flag, and broadcasts it rather than sending to one
        /// address.
        /// </summary>
        public void ChangeIpAddress(IPAddress newAddress, IPAddress netMask, IPAddress gateway, string serialNumber, bool hasDhcp)
        {
            var pdu = CreateRequestPdu();
            try
            {
                var encoder = new ASCIIEncoding();
                pdu.AddFrame(new MxIpFrame(MxIpFrame.SERIALNO_GROUP, MxIpFrame.SERIALNO_VAR, MxIpFrame.ACTION.IDENTIFY, encoder.GetBytes(serialNumber))); // Identify target device
                pdu.AddFrame(new MxIpFrame(MxIpFrame.SERIALNO_GROUP, MxIpFrame.SERIALNO_VAR, MxIpFrame.ACTION.GET));  // Serial
                pdu.AddFrame(new MxIpFrame(MxIpFrame.IPADDRESS_GROUP, MxIpFrame.IPADDRESS_VAR, MxIpFrame.ACTION.SETGET, encoder.GetBytes(newAddress.ToString())));   // IP address
                pdu.AddFrame(new MxIpFrame(MxIpFrame.NETMASK_GROUP, MxIpFrame.NETMASK_VAR, MxIpFrame.ACTION.SETGET, encoder.GetBytes(netMask.ToString())));      // Subnet
                pdu.AddFrame(new MxIpFrame(MxIpFrame.GATEWAY_GROUP, MxIpFrame.GATEWAY_VAR, MxIpFrame.ACTION.SETGET, encoder.GetBytes(gateway.ToString())));      // Gateway
                // The DHCP flag travels as the single ASCII character T or F, matching the
                // Contains check in HandleDeviceIpAddressChange.
                var dhcpBytes = hasDhcp ? encoder.GetBytes("T") : encoder.GetBytes("F");
                pdu.AddFrame(new MxIpFrame(MxIpFrame.DHCP_GROUP, MxIpFrame.DHCP_VAR, MxIpFrame.ACTION.SETGET, dhcpBytes));                                 // Dhcp
                pdu.AddFrame(new MxIpFrame(7, 1, MxIpFrame.ACTION.SET, encoder.GetBytes("1")));  // Confirmation
            }
            catch (Exception)
            {
                // Any failure while building frames, such as a null argument, abandons the change
                // and nothing is broadcast.
                return;
            }
            m_mxIpTranceiver.BroadcastMessage(pdu);
        }

        /// <summary>
        /// Sends one request without the alarm-status identify frame to each address, but only
        /// while the poll timer is enabled, so nothing goes out before Start or after the final
        /// Stop.
        /// </summary>
        public void StartUnicast(List<IPAddress> addresses)
        {
            lock (m_locker)
            {
                if (m_mxIpTranceiver != null && m_pollTimer != null && m_pollTimer.Enabled)
                {
                    foreach (var address in addresses)
                    {
                        m_mxIpTranceiver.SendMessage(CreateIdMessage(false, 65), address, false);
                    }
                }
            }
        }

        private void MessageReceivedHandler(object sender, MxIpPdu pdu, IPAddress ip)
        {
            ParseReceivedMessage(pdu, ip);
        }

        /// <summary>
        /// Replies that pass the first test become device detections; only those failing it are
        /// checked as IP-change confirmations, which need exactly five frames.
        /// </summary>
        private void ParseReceivedMessage(MxIpPdu pdu, IPAddress sourceIp)
        {
            // Any exception while decoding, such as an unparsable address string, drops the reply
            // without an event.
            try
            {
                if (pdu.MID != 260 && pdu.PduType == MxIpPdu.PDUTYPE.REPLY && pdu.IsTopLevelModule())
                {
                    var device = HandleDeviceReply(pdu);
                    // HandleDeviceReply skips the address frame, so the address comes from the
                    // packet source.
                    device.IPAddress = sourceIp;
                    // Marks whether the device's address and subnet share a network with the local
                    // adapter, using the local adapter's own mask.
                    device.deviceIsInNetwork = IPAddressHelper.IsIPInNetwork(m_localIpAddress, IPAddressHelper.GetNetMask(m_localIpAddress), device.IPAddress, device.Subnet);
                    m_eventRaiser.RaiseEventOnGuiThread(DeviceDetected, new DeviceDetectedEventArgs(device));
                }
                else if (pdu.PduType == MxIpPdu.PDUTYPE.REPLY && pdu.FrameCount == 5)
                {
                    var eventArgs = HandleDeviceIpAddressChange(pdu);
                    if (eventArgs != null)
                    {
                        eventArgs.CurrentIp = sourceIp;
                        m_eventRaiser.RaiseEventOnGuiThread(IpChanged, eventArgs);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the change record only when serial, address, mask, gateway and DHCP were all
        /// seen as VALUE frames; a partial reply returns null and raises nothing.
        /// </summary>
        private static EventIpChangedArgs HandleDeviceIpAddressChange(MxIpPdu pdu)
        {
            var eventArgs = new EventIpChangedArgs();
            bool serialDone = false, gatewayDone = false, subnetDone = false, ipDone = false, dhcpDone = false;

            foreach (var frame in pdu)
            {
                var data = frame.GetDataString();
                if (frame.Action != MxIpFrame.ACTION.VALUE) continue;
                // Group and variable form one key, so group 9 with variable 3 gives 0x0903.
                switch (frame.GRP << 8 | frame.VAR)
                {
                    case 0x0105: // Serial
                        eventArgs.SerialNumber = data;
                        serialDone = true;
                        break;
                    case 0x0903: // IP Address
                        eventArgs.NewIp = IPAddress.Parse(data);
                        ipDone = true;
                        break;
                    case 0x0904: // Subnet
                        eventArgs.NewNetMask = IPAddress.Parse(data);
                        subnetDone = true;
                        break;
                    case 0x0905: // Gateway
                        eventArgs.NewGateWay = IPAddress.Parse(data);
                        gatewayDone = true;
                        break;
                    case 0x0902: // Dhcp
                        eventArgs.Dhcp = data.Contains("T");
                        dhcpDone = true;
                        break;
                    default:
                        continue;
                }
            }

            if (serialDone && ipDone && subnetDone && gatewayDone && dhcpDone)
                return eventArgs;

            return null;
        }

        /// <summary>
        /// Fills a new device record with a fresh Guid from the VALUE frames of a reply; absent
        /// frames leave their properties unset, and the caller assigns the address.
        /// </summary>
        private static ArcsDeviceBE HandleDeviceReply(MxIpPdu pdu)
        {
            var device = new ArcsDeviceBE(Guid.NewGuid())
            {
                DeviceType = ArcsDeviceType.BasicDevice,
                Brand = "bratetra"
            };
            foreach (var frame in pdu)
            {
                var data = frame.GetDataString();
                if (frame.Action != MxIpFrame.ACTION.VALUE) continue;

                switch (frame.GRP << 8 | frame.VAR)
                {
                    // These keys leave the record unchanged, as do any keys not listed in the
                    // switch.
                    case 0x0104:
                    case 0x0902:
                    case 0x0903:
                        continue;
                    case 0x0105: // Serial
                        device.SerialNumber = data;
                        continue;
                    case 0x0107: // Device Name
                        device.Name = data;
                        continue;
                    case 0x0106: // Firmware
                        device.Firmware = data;
                        continue;
                    case 0x0103: // Model
                        device.Model = data;
                        continue;
                    case 0x0202: // Slot
                        device.Slot = data;
                        continue;
                    case 0x0904: // Subnet
                        device.Subnet = IPAddress.Parse(data);
                        continue;
                    case 0x0905: // Gateway
                        device.Gateway = IPAddress.Parse(data);
                        continue;
                    case 0x0901: // MAC
                        device.MACAddress = data;
                        continue;
                }
            }

            return device;
        }

        /// <summary>
        /// Switches from the initial one-second delay to the poll interval, broadcasts the burst,
        /// and re-arms in finally even if a broadcast throws.
        /// </summary>
        private void TimerElapsedHandler(object sender, ElapsedEventArgs e)
        {
            try
            {
                m_pollTimer.Interval = m_pollInterval.TotalMilliseconds;
                // Enumerable.Range takes a start and a count, so this broadcasts 79 requests with
                // alarm status 65 through 143, each fitting in a byte.
                foreach (var alarmStatus in Enumerable.Range(65, 79))
                {
                    MxIpPdu pdu = CreateIdMessage(true, (byte)alarmStatus);
                    m_mxIpTranceiver.BroadcastMessage(pdu);
                }
            }
            finally
            {
                m_pollTimer.Start();
            }
        }

        /// <summary>
        /// Called under m_locker, as the timer thread and unicast calls may both get here. After
        /// uint.MaxValue - 1 it returns 0 without storing it, so every later call also returns 0.
        /// </summary>
        private static uint GetNewRequestId()
        {
            return m_requestId != uint.MaxValue - 1 ? ++m_requestId : 0;
        }

        /// <summary>
        /// Asks for identity, labels, firmware, type, slot, network and MAC values from module
        /// ushort.MaxValue; with addIdentifyFrame a leading identify frame carries the alarm
        /// status, giving 12 frames instead of 11.
        /// </summary>
        private MxIpPdu CreateIdMessage(bool addIdentifyFrame, byte alarmStatus = 65)
        {
            MxIpPdu pdu = CreateRequestPdu(ushort.MaxValue);

            if (addIdentifyFrame)
            {
                pdu.AddFrame(new MxIpFrame(2, 1, MxIpFrame.ACTION.IDENTIFY, new[] { alarmStatus })); // Identify alarm status only
            }

            pdu.AddFrame(new MxIpFrame(MxIpFrame.SERIALNO_GROUP, MxIpFrame.SERIALNO_VAR, MxIpFrame.ACTION.GET));  // Serial
            pdu.AddFrame(new MxIpFrame(MxIpFrame.ARTCODE_GROUP, MxIpFrame.ARTCODE_VAR, MxIpFrame.ACTION.GET));
            pdu.AddFrame(new MxIpFrame(MxIpFrame.PARENTMODADDR_GROUP, MxIpFrame.PARENTMODADDR_VAR, MxIpFrame.ACTION.GET));
            pdu.AddFrame(new MxIpFrame(MxIpFrame.LABEL_GROUP, MxIpFrame.LABEL1_VAR, MxIpFrame.ACTION.GET));
            pdu.AddFrame(new MxIpFrame(MxIpFrame.LABEL_GROUP, MxIpFrame.LABEL2_VAR, MxIpFrame.ACTION.GET));
            pdu.AddFrame(new MxIpFrame(MxIpFrame.FW_GROUP, MxIpFrame.FW_VAR, MxIpFrame.ACTION.GET));
            pdu.AddFrame(new MxIpFrame(MxIpFrame.DEVTYPE_GROUP, MxIpFrame.DEVTYPE_VAR, MxIpFrame.ACTION.GET));
            pdu.AddFrame(new MxIpFrame(MxIpFrame.SLOT_GROUP, MxIpFrame.SLOT_VAR, MxIpFrame.ACTION.GET));
            pdu.AddFrame(new MxIpFrame(MxIpFrame.NETMASK_GROUP, MxIpFrame.NETMASK_VAR, MxIpFrame.ACTION.GET));  // Subnet
            pdu.AddFrame(new MxIpFrame(MxIpFrame.GATEWAY_GROUP, MxIpFrame.GATEWAY_VAR, MxIpFrame.ACTION.GET));  // Gateway
            pdu.AddFrame(new MxIpFrame(MxIpFrame.MAC_GROUP, MxIpFrame.MAC_VAR, MxIpFrame.ACTION.GET));
            return pdu;
        }

        /// <summary>
        /// Takes the lock so the shared request id and the sequence number advance one request at a
        /// time; the module address defaults to 0, as ChangeIpAddress uses it.
        /// </summary>
        private MxIpPdu CreateRequestPdu(ushort moduleAddress = 0)
        {
            lock (m_locker)
            {
                return new MxIpPdu { Version = 1, PduType = MxIpPdu.PDUTYPE.REQUEST, MID = 0xffff, RequestId = GetNewRequestId(), NS = m_senderSequenceNumber++, ModuleAddress = moduleAddress };
            }
        }

        #endregion Implementation
    }
}
