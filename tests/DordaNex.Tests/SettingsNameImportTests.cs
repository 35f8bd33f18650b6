using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DeviceStandIn;
using DordaNex.Properties;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace DordaNex.Tests
{
    /// <summary>
    /// P13, P5 and P3 as the main window runs them, against stand-in devices: the test thread is
    /// the window's thread (a Windows Forms context whose messages are pumped here), and every
    /// message box a dialog shows is answered and its text kept.
    /// </summary>
    public class SettingsNameImportTests
    {
        static readonly IPAddress Local = IPAddress.Parse("127.0.0.1");
        static readonly IPAddress Mask = IPAddress.Parse("255.255.255.0");

        /// <summary>
        /// A device list and a detector on the interface, created on the window's thread (this one).
        /// </summary>
        static DeviceDetector Detector(out DeviceListData list)
        {
            WindowsFormsContext.UseThisThread();
            list = new DeviceListData();
            DeviceDetector detector = new DeviceDetector(list);
            detector.ChangeNetworkInterface(Local, Mask);
            return detector;
        }

        /// <summary>
        /// Runs first (if given), then pumps the window's messages until done (or the time is up);
        /// each message box is closed and its text added to boxes.
        /// </summary>
        static bool Pump(Func<bool> done, double seconds, List<string> boxes, Action first = null)
        {
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                    {
                        boxes.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                        form.Close();
                    }
                };
                timer.Start();
                if (first != null)
                {
                    first();
                }
                DateTime end = DateTime.UtcNow.AddSeconds(seconds);
                while (!done() && DateTime.UtcNow < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                return done();
            }
        }

        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        static void Click(object owner, string handler)
        {
            owner.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { null, EventArgs.Empty });
        }

        static string[] Addresses(DeviceListData list)
        {
            return list.Devices.Select(d => d.IPAddress.ToString()).OrderBy(a => a).ToArray();
        }

        /// <summary>
        /// P13: UPnP switched off in the dialog is saved (a reload reads it back from the user
        /// config) and, after the restart the window makes, a fresh scan no longer finds the UPnP
        /// device (found before).
        /// </summary>
        [Fact]
        public void SettingsAreSavedAndDetectionRestartsWithThem()
        {
            using (new StandIn(new[] { "lantedor@127.0.0.2", "oem@127.0.0.3" }).Start())
            {
                DeviceListData list;
                DeviceDetector detector = Detector(out list);
                List<string> boxes = new List<string>();
                detector.StartDetection();
                try
                {
                    Assert.True(Pump(() => list.Count == 2, 30, boxes));

                    using (ApplicationSettingsForm form = new ApplicationSettingsForm())
                    {
                        Field<CheckBox>(form, "m_upnpCheckBox").Checked = false;
                        Click(form, "button_OK_Click");
                        Assert.Equal(DialogResult.OK, form.DialogResult);
                    }
                    // What the window does on OK.
                    Settings.Default.Save();
                    Settings.Default.UPNP_autodetect = true;
                    Settings.Default.Reload();
                    Assert.False(Settings.Default.UPNP_autodetect);
                    // The user config of the test host is the same for every test run on this
                    // machine: it gets its default back at once; the switch stays off in memory.
                    Settings.Default.UPNP_autodetect = true;
                    Settings.Default.Save();
                    Settings.Default.UPNP_autodetect = false;

                    detector.RestartDetection();
                    list.ClearList();
                    Pump(() => false, 8, boxes);

                    Assert.Equal(new[] { "127.0.0.3" }, Addresses(list));
                    Assert.Empty(boxes);
                }
                finally
                {
                    detector.StopDetection();
                    list.ClearList();
                    Settings.Default.UPNP_autodetect = true;
                    Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// P5: the new name reaches the lantedor and the OEM device and the listed device takes
        /// it; the Hikvision-style family has no code for it, which the dialog reports.
        /// </summary>
        [Fact]
        public void AssignedNameReachesTheDeviceOfEachFamily()
        {
            using (StandIn standIn = new StandIn(new[] { "lantedor@127.0.0.2", "oem@127.0.0.3", "hik@127.0.0.4" }).Start())
            {
                DeviceListData list;
                DeviceDetector detector = Detector(out list);
                List<string> boxes = new List<string>();
                detector.StartDetection();
                try
                {
                    Assert.True(Pump(() => list.Count == 3, 30, boxes));
                }
                finally
                {
                    detector.StopDetection();
                }
                // The first read of each device (the OEM one finds its request prefix there).
                Pump(() => false, 3, boxes);

                foreach (Device device in list.Devices.OrderBy(d => d.IPAddress.ToString()))
                {
                    using (AssignNameToDeviceForm form = new AssignNameToDeviceForm(device))
                    {
                        Field<TextBox>(form, "m_deviceNameTextBox").Text = "Cam & Co " + device.IPAddress.GetAddressBytes()[3];
                        int shown = boxes.Count;
                        Click(form, "buttonChange_Click");
                        Assert.True(Pump(() => boxes.Count > shown, 30, boxes));
                    }
                }

                Assert.Equal("Cam & Co 2", standIn.Devices[0]["General.UnitName"]);
                Assert.Equal("Cam & Co 3", standIn.Devices[1]["root.Network.HostName"]);
                Assert.Equal(new[] { "Cam & Co 2", "Cam & Co 3", "hik-4" }, list.Devices.OrderBy(d => d.IPAddress.ToString()).Select(d => d.DeviceName));
                Assert.Equal("Name changed failed of device 127.0.0.4 because this operation is incompatible with this device", boxes[2]);
                list.ClearList();
            }
        }

        /// <summary>
        /// P3 from a file: the devices that answer the probes are listed; the address that does
        /// not is added bare and named in the warning once the timer (10 s + 2 s per address) has
        /// run out. The UPnP device's search answer is passed on as a NOTIFY on this host.
        /// </summary>
        [Fact]
        public void ImportListsTheAnsweringDevicesAndWarnsOfTheOthers()
        {
            using (new StandIn(new[] { "lantedor@127.0.0.12", "mxip@127.0.0.15" }).Start())
            using (UdpClient group = new UdpClient())
            {
                group.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                group.Client.Bind(new IPEndPoint(IPAddress.Any, 1900));
                group.JoinMulticastGroup(IPAddress.Parse("239.255.255.250"), Local);
                Task<bool> relayed = Task.Run(() => ReceiveRelayedNotify(group, "http://127.0.0.12:"));

                DeviceListData list;
                DeviceDetector detector = Detector(out list);
                List<string> boxes = new List<string>();
                ImportDevicesFormUPC upc = new ImportDevicesFormUPC(list, detector, new ActionProgress(new StatusStrip()));
                bool finished = false;
                upc.ImportFinished += (sender, e) => finished = true;
                string file = Path.GetTempFileName();
                File.WriteAllLines(file, new[] { "127.0.0.12", "127.0.0.15", "127.0.0.19", "", "127.0.0.12" });
                DateTime start = DateTime.UtcNow;

                try
                {
                    Assert.True(upc.ImportDevicesFromFile(file));
                    Assert.True(Pump(() => finished, 30, boxes));
                }
                finally
                {
                    detector.StopDetection();
                }

                Assert.InRange((DateTime.UtcNow - start).TotalSeconds, 15, 20);
                Assert.Equal(new[] { "127.0.0.12", "127.0.0.15", "127.0.0.19" }, Addresses(list));
                Assert.Equal("MXD-100", list.Devices.Single(d => d.IPAddress.ToString() == "127.0.0.15").DeviceModel);
                Assert.Equal("The IP address could not be found.\n\n127.0.0.19", boxes.Single());
                Assert.True(relayed.Result);
                list.ClearList();
                File.Delete(file);
            }
        }

        /// <summary>
        /// P3 for one address: only that device is listed, though another answers the OEM
        /// broadcast that the detection sends.
        /// </summary>
        [Fact]
        public void ImportOfOneAddressListsOnlyThatDevice()
        {
            using (new StandIn(new[] { "oem@127.0.0.23", "oem@127.0.0.26@FD62" }).Start())
            {
                DeviceListData list;
                DeviceDetector detector = Detector(out list);
                ImportDevicesFormUPC upc = new ImportDevicesFormUPC(list, detector, new ActionProgress(new StatusStrip()));
                bool finished = false;
                upc.ImportFinished += (sender, e) => finished = true;
                List<string> boxes = new List<string>();
                try
                {
                    Assert.True(Pump(() => finished, 20, boxes, () => upc.ImportSingleDevice(IPAddress.Parse("127.0.0.23"))));
                }
                finally
                {
                    detector.StopDetection();
                }

                Assert.Empty(boxes);
                Assert.Equal(new[] { "127.0.0.23" }, Addresses(list));
                list.ClearList();
            }
        }

        /// <summary>
        /// Waits (up to 10 s) for an ssdp:alive NOTIFY sent from this host for the location.
        /// </summary>
        static bool ReceiveRelayedNotify(UdpClient group, string location)
        {
            group.Client.ReceiveTimeout = 10000;
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    string message = Encoding.ASCII.GetString(group.Receive(ref from));
                    if (from.Address.Equals(Local) && message.StartsWith("NOTIFY") && message.Contains("LOCATION: " + location))
                    {
                        return true;
                    }
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// A missing file ends the import at once: a warning, ImportFinished, and no scan.
        /// </summary>
        [Fact]
        public void ImportOfAMissingFileEndsAtOnceWithAWarning()
        {
            DeviceListData list;
            DeviceDetector detector = Detector(out list);
            List<string> boxes = new List<string>();
            ImportDevicesFormUPC upc = new ImportDevicesFormUPC(list, detector, new ActionProgress(new StatusStrip()));
            int finished = 0;
            upc.ImportFinished += (sender, e) => finished++;

            // The warning is modal: it is answered from the pumped timer.
            bool imported = true;
            Pump(() => true, 0, boxes, () => imported = upc.ImportDevicesFromFile("/nonexistent/ips.txt"));

            Assert.False(imported);
            Assert.Equal(1, finished);
            Assert.False(upc.DeviceScanWasStarted);
            Assert.Equal("The file /nonexistent/ips.txt cannot be found!", boxes.Single());
            Assert.Equal(0, list.Count);
        }
    }
}
