using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeviceStandIn;
using DordaNex;
using DordaNex.Helpers;
using Obnenex.SA.ArcsDriver.Common;
using Xunit;

// The detection tests share the detection ports (and MxIpDetection's shared detector): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DordaNex.Tests
{
    /// <summary>
    /// P2: continuous detection fills DeviceListData, one Device per device, which reads itself.
    /// </summary>
    public class DeviceListTests
    {
        static readonly IPAddress Local = IPAddress.Parse("127.0.0.1");
        static readonly IPAddress Mask = IPAddress.Parse("255.255.255.0");

        /// <summary>
        /// Runs detection until the list holds count devices (or 30 s pass) and returns them.
        /// </summary>
        static List<Device> Detect(int count)
        {
            // No context: the list and the devices work on the calling thread.
            SynchronizationContext.SetSynchronizationContext(null);
            DeviceListData list = new DeviceListData();
            DeviceDetector detector = new DeviceDetector(list);
            detector.ChangeNetworkInterface(Local, Mask);
            detector.StartDetection();
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            while (list.Count < count && DateTime.UtcNow < end)
            {
                Thread.Sleep(200);
            }
            Thread.Sleep(3000);
            detector.StopDetection();
            List<Device> devices = list.Devices;
            list.ClearList();
            return devices;
        }

        [Fact]
        public void ContinuousDetectionListsEachDeviceOnce()
        {
            using (new StandIn(new[] { "lantedor@127.0.0.2", "oem@127.0.0.3", "hik@127.0.0.4", "mxip@127.0.0.5" }).Start())
            {
                List<Device> devices = Detect(4);

                Assert.Equal(new[] { "127.0.0.2", "127.0.0.3", "127.0.0.4", "127.0.0.5" }, devices.Select(d => d.IPAddress.ToString()).OrderBy(a => a));
                Device oem = devices.Single(d => d.IPAddress.ToString() == "127.0.0.3");
                Assert.Equal(ArcsDeviceType.DEVICE_TYPE_OEM, oem.DeviceType);
                // The first HTTP read (with the default credentials) has filled the device in.
                Assert.Equal("BC-21", oem.DeviceModel);
                Assert.False(oem.Status_invalidCredentials);
            }
        }

        /// <summary>
        /// MXIP detection of one instance goes on when another instance, never started (MXIP off
        /// in the settings), is stopped; after a stop and a start it reports each reply once.
        /// </summary>
        [Fact]
        public void MxIpDetectionReportsEachReplyOnceToTheInstanceStillDetecting()
        {
            using (new StandIn(new[] { "mxip@127.0.0.5" }).Start())
            {
                SynchronizationContext.SetSynchronizationContext(null);
                MxIpDetection idle = new MxIpDetection();
                MxIpDetection scanning = new MxIpDetection();
                int reports = 0;
                scanning.DeviceDetected += (sender, e) => Interlocked.Increment(ref reports);
                idle.Initialize(Local);
                scanning.Initialize(Local);
                scanning.StartDetection(TimeSpan.FromMinutes(1));
                idle.StopDetection();
                idle.Teardown();
                // The first poll goes out after a second; the stand-in answers one of its requests.
                Thread.Sleep(3000);
                Assert.Equal(1, Interlocked.Exchange(ref reports, 0));

                scanning.StopDetection();
                scanning.StartDetection(TimeSpan.FromMinutes(1));
                Thread.Sleep(3000);
                scanning.StopDetection();
                scanning.Teardown();
                Assert.Equal(1, reports);
            }
        }

        /// <summary>
        /// The interface box's text gives back the interface's name and address, an IPv6 address
        /// or a name with a colon included.
        /// </summary>
        [Fact]
        public void InterfaceTextGivesBackNameAndAddress()
        {
            foreach (string[] entry in new[] { new[] { "lo", "127.0.0.1" }, new[] { "eth0", "fe80::1" }, new[] { "eth0:1", "10.0.0.1" } })
            {
                NetworkInterfaceAndIpAddress parsed = NetworkInterfaceAndIpAddress.FromHumanReadableString(
                    NetworkInterfaceAndIpAddress.ToHumanReadableString(entry[0], IPAddress.Parse(entry[1])));
                Assert.Equal(entry, new[] { parsed.Name, parsed.Address.ToString() });
            }
        }

        /// <summary>
        /// The window makes a changed device's row again: the new row keeps the selection and
        /// the focus, so the Device menu still acts on it.
        /// </summary>
        [Fact]
        public void ChangedDeviceKeepsItsRowSelected()
        {
            WindowsFormsContext.UseThisThread();
            using (DeviceManagerMainForm form = new DeviceManagerMainForm())
            {
                form.Show();
                BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
                DeviceListData list = (DeviceListData)typeof(DeviceManagerMainForm).GetField("m_deviceList", flags).GetValue(form);
                ListView view = ((DeviceListViewManager)typeof(DeviceManagerMainForm).GetField("m_listViewManager", flags).GetValue(form)).DeviceListView;
                ArcsSettings settings = new ArcsSettings { LocalInterface = Local, LocalMask = Mask };
                list.AddDeviceFromAutoDetect(new ArcsDeviceBE(Guid.NewGuid()) { IPAddress = IPAddress.Parse("127.0.0.60"), SerialNumber = "SN60", DeviceType = ArcsDeviceType.DEVICE_TYPE_OBNENEX },
                                             AutoDetect.DetectionMethod.UPNP, settings);
                view.Items[0].Selected = true;
                view.Items[0].Focused = true;

                list.Devices.Single().DeviceName = "renamed";
                DateTime end = DateTime.UtcNow.AddSeconds(5);
                while (view.Items[0].SubItems[(int)DeviceListViewItem.ColumnIndex.UnitName].Text != "renamed" && DateTime.UtcNow < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }

                Assert.Equal("renamed", view.Items[0].SubItems[(int)DeviceListViewItem.ColumnIndex.UnitName].Text);
                Assert.True(view.Items[0].Selected && view.Items[0].Focused);
                list.ClearList();
            }
        }

        /// <summary>
        /// One device reported by two sources (same serial number, or a MAC written another way)
        /// is one Device; the same IP with another serial number is another device.
        /// </summary>
        [Fact]
        public void SourcesReportingOneDeviceAreMerged()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            DeviceListData list = new DeviceListData();
            ArcsSettings settings = new ArcsSettings { LocalInterface = Local, LocalMask = Mask };
            Func<string, string, string, ArcsDeviceBE> report = (ip, serial, mac) => new ArcsDeviceBE(Guid.NewGuid())
            {
                IPAddress = IPAddress.Parse(ip), SerialNumber = serial, MACAddress = mac, DeviceType = ArcsDeviceType.DEVICE_TYPE_OBNENEX,
            };

            list.AddDeviceFromAutoDetect(report("127.0.0.50", "SN1", "00:1A:2B:00:00:01"), AutoDetect.DetectionMethod.UPNP, settings);
            list.AddDeviceFromAutoDetect(report("127.0.0.51", "SN1", ""), AutoDetect.DetectionMethod.MXIP, settings);
            list.AddDeviceFromAutoDetect(report("127.0.0.51", "", "00-1a-2b-00-00-01"), AutoDetect.DetectionMethod.IRC, settings);
            Device device = list.Devices.Single();
            list.AddDeviceFromAutoDetect(report("127.0.0.51", "SN2", ""), AutoDetect.DetectionMethod.SADP, settings);

            Assert.Equal(2, list.Count);
            Assert.Equal("127.0.0.51", device.IPAddress.ToString());
            Assert.True(device.GetDetectionProtocol(AutoDetect.DetectionMethod.MXIP) && device.GetDetectionProtocol(AutoDetect.DetectionMethod.IRC));
            Assert.True(list.Exists(IPAddress.Parse("127.0.0.51")));
            list.ClearList();
            Assert.Equal(0, list.Count);
        }
    }
}
