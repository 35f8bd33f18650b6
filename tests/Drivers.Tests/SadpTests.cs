using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using DeviceStandIn;
using Obnenex.SA.ArcsDriver.Sadp;
using Xunit;

namespace Drivers.Tests
{
    /// <summary>
    /// SADP detection and network change against a stand-in "hik" device (through the SadpWrapper
    /// stand-in, over UDP).
    /// </summary>
    public class SadpTests
    {
        const string Device = "hik@127.0.0.40";
        const string Mac = "02-00-7f-00-00-28";

        [Fact]
        public void DetectionReportsTheDevice()
        {
            using (StandIn standIn = new StandIn(new[] { Device }).Start())
            {
                SadpDetection detection = new SadpDetection();
                DeviceInfo found = default(DeviceInfo);
                ManualResetEventSlim seen = new ManualResetEventSlim();
                detection.DeviceDetected += (sender, e) =>
                {
                    if (e.Device.MAC == Mac)
                    {
                        found = e.Device;
                        seen.Set();
                    }
                };
                detection.StartDetecting();
                Assert.True(seen.Wait(TimeSpan.FromSeconds(5)));
                detection.StopDetecting();

                // Only the part of the serial number after "CCWR" is compared; the text before it
                // is not pinned.
                Assert.Equal("127000000040", found.SerialNO.Split(new[] { "CCWR" }, StringSplitOptions.None)[1]);
                Assert.Equal("127.0.0.40", found.IPv4Address);
                Assert.Equal("255.255.255.0", found.IPv4SubnetMask);
                Assert.Equal("127.0.0.1", found.IPv4Gateway);
                Assert.Equal("HK-300", found.DevDesc);
                Assert.Equal(80, found.HttpPort);
                Assert.Equal(8000u, found.Port);
            }
        }

        [Fact]
        public void AFinalizedEarlierDetectionLeavesTheRunningOneOn()
        {
            SadpDetection earlier = new SadpDetection();
            earlier.StartDetecting();
            SadpDetection detection = new SadpDetection();
            detection.StartDetecting();

            // What the collector runs once the earlier instance is dropped (called here, as a
            // collection's timing under Mono's conservative stack scan cannot be relied on).
            typeof(SadpDetection).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(earlier, null);
            // The finalizer has already been run by hand, so this stops the collector from running
            // it a second time.
            GC.SuppressFinalize(earlier);
            // Both instances share Running: the earlier instance's cleanup must not stop what the
            // still-running instance depends on.
            Assert.True(SadpWrapper.Running);
            detection.StopDetecting();
        }

        [Fact]
        public void WrongPasswordFailsWithTheDeviceError()
        {
            using (StandIn standIn = new StandIn(new[] { Device }).Start())
            {
                SadpDevNetParam param = new SadpDevNetParam { IPv4Address = "127.0.0.41", IPv4SubNetMask = "255.255.255.0", IPv4Gateway = "127.0.0.1" };
                using (SadpNetworkConfigurator configurator = new SadpNetworkConfigurator())
                {
                    Assert.False(configurator.SendNewNetworkSettings(param, Mac, "wrong"));
                }
                Assert.Equal("127.0.0.40", standIn.Devices.Single()["ipAddress"]);
            }
        }
    }
}
