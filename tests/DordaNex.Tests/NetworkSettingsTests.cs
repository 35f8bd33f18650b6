using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using DeviceStandIn;
using DordaNex;
using Obnenex.SA.ArcsDriver.Common;
using Xunit;

namespace DordaNex.Tests
{
    /// <summary>
    /// P4: new network settings for one device, sent by ChangeIpAddressFormUPC the way the dialog
    /// sends them, against stand-in devices (run in stubs/loopback-net, under xvfb).
    /// </summary>
    public class NetworkSettingsTests
    {
        static readonly IPAddress Local = IPAddress.Parse("127.0.0.1");
        static readonly IPAddress NewIp = IPAddress.Parse("127.0.1.5");
        static readonly IPAddress Mask = IPAddress.Parse("255.255.255.0");
        static readonly IPAddress Gateway = IPAddress.Parse("127.0.0.9");
        const string Success = "The change of the network settings was successful";

        /// <summary>
        /// A device as the device list makes it from a detection report (default credentials).
        /// </summary>
        static Device NewDevice(string ip, string serial, string mac, ArcsDeviceType type, AutoDetect.DetectionMethod method)
        {
            return new Device(IPAddress.Parse(ip), "device", Mask, Local, "Obnenex", "model", "1.0", serial, null, mac, "obnenex", type, null, null, method, Local, Mask);
        }

        /// <summary>
        /// Stands for the window's thread: what is posted to it runs when the test pumps it.
        /// </summary>
        class PumpedContext : SynchronizationContext
        {
            readonly ConcurrentQueue<Action> m_posted = new ConcurrentQueue<Action>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                m_posted.Enqueue(() => callback(state));
            }

            /// <summary>Runs what has been posted, then waits a little.</summary>
            public void Pump()
            {
                Action action;
                while (m_posted.TryDequeue(out action))
                {
                    action();
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Sends NewIp, Mask and Gateway as the dialog's Change button does, on a thread with the
        /// window's context (the outcome is posted to it, as in the program), until the outcomes
        /// expected have come and the device keeps the new address; then waits a second for any
        /// further outcome.
        /// </summary>
        static List<string> Change(Device device, List<Device> listed, Func<bool> kept, int expected = 1)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            PumpedContext window = new PumpedContext();
            SynchronizationContext.SetSynchronizationContext(window);
            List<string> outcomes = new List<string>();
            try
            {
                using (ChangeIpAddressFormUPC upc = new ChangeIpAddressFormUPC(Local, device, listed))
                {
                    upc.NetworkSettingsChangeSuccessful += (s, e) => outcomes.Add("success: " + e.Message);
                    upc.NetworkSettingsChangeFailed += (s, e) => outcomes.Add("failed: " + e.Message);
                    upc.SendNewNetworkSettings(NewIp, Mask, Gateway, false);
                    DateTime end = DateTime.UtcNow.AddSeconds(20);
                    while ((outcomes.Count < expected || !kept()) && DateTime.UtcNow < end)
                    {
                        window.Pump();
                    }
                    end = DateTime.UtcNow.AddSeconds(1);
                    while (DateTime.UtcNow < end)
                    {
                        window.Pump();
                    }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            return outcomes;
        }

        [Fact]
        public void HttpChangeIsKeptByTheDevice()
        {
            using (StandIn standIn = new StandIn(new[] { "lantedor@127.0.0.2" }).Start())
            using (Device device = NewDevice("127.0.0.2", "SN5600002", "00-11-22-33-44-02", ArcsDeviceType.DEVICE_TYPE_OBNENEX, AutoDetect.DetectionMethod.UPNP))
            {
                StandInDevice standInDevice = standIn.Devices[0];

                List<string> outcomes = Change(device, new List<Device> { device }, () => standInDevice["Network.1.StaticIpAddress"] == NewIp.ToString());

                Assert.Equal(new[] { "success: " + Success }, outcomes);
                Assert.Equal(new[] { NewIp, Mask, Gateway }, new[] { device.IPAddress, device.SubnetMask, device.Gateway });
                Assert.Equal(new[] { "127.0.1.5", "255.255.255.0", "127.0.0.9", "false" },
                             new[] { "StaticIpAddress", "StaticSubnetMask", "StaticDefaultGateway", "Dhcp" }.Select(k => standInDevice["Network.1." + k]));
            }
        }

        /// <summary>
        /// The dialog's way for each device (the first that fits): MXIP for a device found over
        /// MXIP, the OEM broadcast for one found over it, SADP for an SC6x that shares its address
        /// with another SC6x, else HTTP of the device's family. Only that way reaches the stand-in
        /// (the devices found by broadcast or SADP are listed at an address where no device
        /// listens), and each reports one outcome.
        /// </summary>
        [Theory]
        [InlineData("mxip@127.0.0.5", "127.0.0.5", "MX0005", "00:1A:2B:00:00:05", ArcsDeviceType.BasicDevice, AutoDetect.DetectionMethod.MXIP, "9/3")]
        [InlineData("oem@127.0.0.3", "127.0.0.99", "001A2B000003", "00-1A-2B-00-00-03", ArcsDeviceType.DEVICE_TYPE_OEM, AutoDetect.DetectionMethod.IRC, "root.Network.IPAddress")]
        [InlineData("hik@127.0.0.4", "127.0.0.99", "127000000004", "02-00-7f-00-00-04", ArcsDeviceType.SC6x, AutoDetect.DetectionMethod.SADP, "ipAddress")]
        [InlineData("oem@127.0.0.3", "127.0.0.3", "001A2B000003", "00-1A-2B-00-00-03", ArcsDeviceType.DEVICE_TYPE_OEM, AutoDetect.DetectionMethod.UNKNOWN, "root.Network.IPAddress")]
        [InlineData("hik@127.0.0.4", "127.0.0.4", "127000000004", "02:00:7f:00:00:04", ArcsDeviceType.SC6x, AutoDetect.DetectionMethod.SADP, "ipAddress")]
        public void EachDeviceIsChangedTheWayItWasFound(string spec, string listedIp, string serial, string mac, ArcsDeviceType type, AutoDetect.DetectionMethod method, string addressKey)
        {
            using (StandIn standIn = new StandIn(new[] { spec }).Start())
            using (Device device = NewDevice(listedIp, serial, mac, type, method))
            using (Device twin = NewDevice("127.0.0.99", "127000000006", "02-00-7f-00-00-06", ArcsDeviceType.SC6x, AutoDetect.DetectionMethod.SADP))
            {
                StandInDevice standInDevice = standIn.Devices[0];

                List<string> outcomes = Change(device, new List<Device> { device, twin }, () => standInDevice[addressKey] == NewIp.ToString());

                Assert.Equal(NewIp.ToString(), standInDevice[addressKey]);
                Assert.StartsWith("success: ", Assert.Single(outcomes));
                Assert.Equal(NewIp, device.IPAddress);
            }
        }

        /// <summary>
        /// An OEM-family device changed over HTTP reports its success when the request is sent;
        /// the device's refusal (wrong credentials) is reported after it.
        /// </summary>
        [Fact]
        public void RefusedHttpChangeIsReported()
        {
            using (StandIn standIn = new StandIn(new[] { "oem@127.0.0.3" }).Start())
            using (Device device = NewDevice("127.0.0.3", "001A2B000003", "00-1A-2B-00-00-03", ArcsDeviceType.DEVICE_TYPE_OEM, AutoDetect.DetectionMethod.UNKNOWN))
            {
                standIn.Devices[0].Password = "other";

                List<string> outcomes = Change(device, new List<Device> { device }, () => true, 2);

                Assert.Equal(2, outcomes.Count);
                Assert.Equal("success: " + Success, outcomes[0]);
                Assert.StartsWith("failed: ", outcomes[1]);
                Assert.EndsWith("because the device credentials are incorrect", outcomes[1]);
                Assert.Equal("127.0.0.3", standIn.Devices[0]["root.Network.IPAddress"]);
            }
        }

        /// <summary>
        /// Makes a device and starts a request on it on a thread with the window's context (the
        /// outcomes are posted to it, as in the program): the request's parameters once it has
        /// completed, or null after 20 s.
        /// </summary>
        static HttpApiParameter Request(string ip, ArcsDeviceType type, Action<HttpApiParameter, Device> start)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            PumpedContext window = new PumpedContext();
            SynchronizationContext.SetSynchronizationContext(window);
            try
            {
                using (Device device = NewDevice(ip, "SN", "00-00-00-00-00-01", type, AutoDetect.DetectionMethod.UNKNOWN))
                {
                    HttpApiParameter http = device.GetHttpApi(), completed = null;
                    http.RequestCompleted += sender => completed = sender;
                    start(http, device);
                    DateTime end = DateTime.UtcNow.AddSeconds(20);
                    while (completed == null && DateTime.UtcNow < end)
                    {
                        window.Pump();
                    }
                    return completed;
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// A read of the network settings that cannot be used ends with an error: a device of each
        /// family without a default gateway (it reports an empty one), and no device at the address.
        /// </summary>
        [Theory]
        [InlineData("lantedor@127.0.0.2", "127.0.0.2", ArcsDeviceType.DEVICE_TYPE_OBNENEX, "Network.1.CurrentDefaultGateway", ErrorCode.INCOMPATIBLE_DEVICE)]
        [InlineData("oem@127.0.0.3", "127.0.0.3", ArcsDeviceType.DEVICE_TYPE_OEM, "root.Network.DefaultRouter", ErrorCode.INCOMPATIBLE_DEVICE)]
        [InlineData("hik@127.0.0.4", "127.0.0.4", ArcsDeviceType.DEVICE_TYPE_HIKVISION, "DefaultGateway", ErrorCode.INCOMPATIBLE_DEVICE)]
        [InlineData("hik@127.0.0.4", "127.0.0.9", ArcsDeviceType.DEVICE_TYPE_HIKVISION, null, ErrorCode.NOT_REACHABLE)]
        public void UnusableReadEndsWithAnError(string spec, string ip, ArcsDeviceType type, string gatewayKey, ErrorCode error)
        {
            StandIn standIn = new StandIn(new[] { spec });
            if (gatewayKey != null)
            {
                standIn.Devices[0][gatewayKey] = "";
            }
            using (standIn.Start())
            {
                HttpApiParameter read = Request(ip, type, (http, device) => http.GetBasicSettings(device));

                Assert.NotNull(read);
                Assert.Equal(error, read.Error);
            }
        }

        [Fact]
        public void OemNetworkReadKeepsTheValuesRead()
        {
            using (new StandIn(new[] { "oem@127.0.0.3" }).Start())
            {
                HttpApiParameter read = Request("127.0.0.3", ArcsDeviceType.DEVICE_TYPE_OEM, (http, device) => ((OemHttpApiParameter)http).NetworkGet(device));

                Assert.Equal("00:1A:2B:00:00:03", read.Vars["root.Network.eth0.MACAddress"]);
            }
        }

        [Fact]
        public void AddressAndMaskChecks()
        {
            IPAddress address;
            Assert.Equal(new[] { false, false, false, false },
                         new[] { null, "", "127.0.1", "127.0.256.5" }.Select(text => SubnetLogic.IsIpAddressValid(text, out address)));
            Assert.True(SubnetLogic.IsIpAddressValid("127.0.1.5", out address));
            Assert.Equal(NewIp, address);
            Assert.Equal(new[] { false, false, false, true },
                         new[] { null, IPAddress.Any, IPAddress.Parse("255.0.255.0"), Mask }.Select(SubnetLogic.IsSubnetMaskValid));
        }
    }
}
