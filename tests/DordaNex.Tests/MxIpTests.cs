using System;
using System.Threading;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DeviceStandIn;
using DordaNex;
using Obnenex.SA.ArcsDriver.Common;
using Xunit;

namespace DordaNex.Tests
{
    /// <summary>
    /// MXIP detection and IP change (UDP 8655) against stand-in devices, run in stubs/loopback-net.
    /// </summary>
    public class MxIpTests
    {
        static readonly IPAddress Local = IPAddress.Parse("127.0.0.1");

        static async Task<T> Within<T>(TaskCompletionSource<T> done, int seconds)
        {
            Assert.True(await Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromSeconds(seconds))) == done.Task, "no answer");
            return done.Task.Result;
        }

        [Fact]
        public async Task DetectionFindsTheDeviceWithItsData()
        {
            using (new StandIn(new[] { "mxip@127.0.0.2" }).Start())
            {
                var found = new TaskCompletionSource<ArcsDeviceBE>();
                var detection = new MxIpDetection();
                detection.Initialize(Local);
                detection.DeviceDetected += (s, e) => found.TrySetResult(e.DetectedDevice);
                detection.StartDetection(TimeSpan.FromSeconds(60));
                try
                {
                    ArcsDeviceBE device = await Within(found, 5);
                    Assert.Equal(IPAddress.Parse("127.0.0.2"), device.IPAddress);
                    Assert.Equal("MX0002-0", device.SerialNumber);
                    Assert.Equal("mxip-2", device.Name);
                    Assert.Equal("1.2.3", device.Firmware);
                    Assert.Equal("MXD-100", device.Model);
                    Assert.Equal("00:1A:2B:00:00:02", device.MACAddress);
                    Assert.Equal(IPAddress.Parse("255.255.255.0"), device.Subnet);
                    Assert.Equal(Local, device.Gateway);
                    Assert.True(device.deviceIsInNetwork);
                }
                finally
                {
                    detection.StopDetection();
                    detection.Teardown();
                }
            }
        }

        [Fact]
        public async Task IpChangeIsAppliedAndConfirmed()
        {
            using (StandIn standIn = new StandIn(new[] { "mxip@127.0.0.3" }).Start())
            {
                var changed = new TaskCompletionSource<EventIpChangedArgs>();
                var detection = new MxIpDetection();
                detection.Initialize(Local);
                detection.IpChanged += (s, e) => changed.TrySetResult(e);
                detection.StartDetection(TimeSpan.FromSeconds(60));
                try
                {
                    detection.ChangeIpAddress(IPAddress.Parse("127.0.0.9"), IPAddress.Parse("255.255.255.0"), Local, "MX0003-0", false);
                    EventIpChangedArgs args = await Within(changed, 5);
                    Assert.Equal("MX0003-0", args.SerialNumber);
                    Assert.Equal(IPAddress.Parse("127.0.0.3"), args.CurrentIp);
                    Assert.Equal(IPAddress.Parse("127.0.0.9"), args.NewIp);
                    Assert.False(args.Dhcp);
                    // The device moves when the activation that follows the confirmation reaches it.
                    SpinWait.SpinUntil(() => standIn.Devices[0].Address.Equals(IPAddress.Parse("127.0.0.9")), 5000);
                    Assert.Equal(IPAddress.Parse("127.0.0.9"), standIn.Devices[0].Address);
                }
                finally
                {
                    detection.StopDetection();
                    detection.Teardown();
                }
            }
        }

        [Fact]
        public void PduAndFramesSurviveTheWire()
        {
            var pdu = new MxIpPdu { Version = 1, PduType = MxIpPdu.PDUTYPE.REPLY, MID = 260, RequestId = 20011220, NS = 7, ModuleAddress = 0xfffe };
            pdu.AddFrame(new MxIpFrame(1, 5, MxIpFrame.ACTION.VALUE, Encoding.ASCII.GetBytes("SN12345")));
            pdu.AddFrame(new MxIpFrame(1, 7, MxIpFrame.ACTION.GET));
            byte[] wire = pdu.ToBytes();

            MxIpPdu read = MxIpPdu.Parse(wire, wire.Length);

            Assert.Equal(12 + 12 + 4, wire.Length);
            Assert.Equal(new object[] { (byte)1, MxIpPdu.PDUTYPE.REPLY, (ushort)260, 20011220u, (byte)7, (ushort)0xfffe },
                         new object[] { read.Version, read.PduType, read.MID, read.RequestId, read.NS, read.ModuleAddress });
            Assert.Equal(new[] { "1/5 VALUE SN12345", "1/7 GET " },
                         read.Select(f => f.GRP + "/" + f.VAR + " " + f.Action + " " + f.GetDataString()));
        }
    }
}
