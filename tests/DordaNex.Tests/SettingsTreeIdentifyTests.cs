using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeviceStandIn;
using DordaNex;
using Obnenex.SA.ArcsDriver.Common;
using Xunit;

namespace DordaNex.Tests
{
    /// <summary>
    /// P11: the settings tree of devices (DeviceSettingsTreeView, DeviceSettingsSetDialog).
    /// P12: identify (ObnenexHttpApiParameter.IdentifyDevice, as the main window calls it).
    /// </summary>
    public class SettingsTreeIdentifyTests
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Devices as detection lists them, on a UI context the test pumps.
        /// </summary>
        static List<Device> ListDevices(ArcsDeviceType type, params string[] addresses)
        {
            WindowsFormsContext.UseThisThread();
            DeviceListData list = new DeviceListData();
            ArcsSettings settings = new ArcsSettings { LocalInterface = IPAddress.Parse("127.0.0.1"), LocalMask = IPAddress.Parse("255.255.255.0") };
            foreach (string address in addresses)
            {
                list.AddDeviceFromAutoDetect(new ArcsDeviceBE(Guid.NewGuid()) { IPAddress = IPAddress.Parse(address), DeviceType = type, SerialNumber = address },
                    AutoDetect.DetectionMethod.UPNP, settings);
            }
            return list.Devices;
        }

        /// <summary>Pumps the UI thread until done holds (or 20 s pass).</summary>
        static void PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(20);
            while (!done() && DateTime.UtcNow < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, Private).GetValue(owner);
        }

        /// <summary>
        /// Runs action while a UI timer closes each message box that opens (keeping its text) and
        /// types the next of inputs into an open set dialog and presses its OK button.
        /// </summary>
        static List<string> Answering(Queue<string> inputs, Action action)
        {
            List<string> messages = new List<string>();
            bool typing = false;
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (form.GetType().Name == "MessageBoxForm")
                        {
                            messages.Add(Field<string>(form, "msgbox_text"));
                            form.Close();
                            return;
                        }
                    }
                    DeviceSettingsSetDialog dialog = Application.OpenForms.OfType<DeviceSettingsSetDialog>().FirstOrDefault();
                    Button ok = dialog == null ? null : Field<Button>(dialog, "m_okButton");
                    if (!typing && ok != null && ok.Enabled && inputs.Count > 0)
                    {
                        // Posted: a message box the click opens must not run inside this tick,
                        // which does not tick again until it returns.
                        string input = inputs.Dequeue();
                        typing = true;
                        dialog.BeginInvoke((Action)(() =>
                        {
                            Field<TextBox>(dialog, "m_valueTextBox").Text = input;
                            ok.PerformClick();
                            typing = false;
                        }));
                    }
                };
                timer.Start();
                action();
            }
            return messages;
        }

        static TreeNode FindNode(TreeNodeCollection nodes, string text)
        {
            foreach (TreeNode node in nodes)
            {
                TreeNode found = node.Text.StartsWith(text) ? node : FindNode(node.Nodes, text);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// P11 (Obnenex family, two devices): the tree loads both devices' capabilities and
        /// values; a double-click on a leaf opens the set dialog, which refuses a value out of
        /// bounds with its message, then sends the new value to both devices and the tree shows it.
        /// </summary>
        [Fact]
        public void TreeOfTwoDevicesLoadsAndSetsAValueOnBoth()
        {
            using (StandIn standIn = new StandIn(new[] { "lantedor@127.0.0.2", "lantedor@127.0.0.3" }).Start())
            {
                List<Device> devices = ListDevices(ArcsDeviceType.DEVICE_TYPE_OBNENEX, "127.0.0.2", "127.0.0.3");
                using (DeviceSettingsTreeView view = new DeviceSettingsTreeView(devices.ToArray()))
                {
                    Assert.True(view.PreValidate());
                    view.Show();
                    TreeView tree = Field<TreeView>(view, "m_devSetTreeView");
                    PumpUntil(() => tree.Nodes.Count > 0);

                    Assert.Equal("Settings Tree for 2 devices", view.Text);
                    TreeNode brightness = FindNode(tree.Nodes, "Brightness");
                    Assert.Equal("Brightness = 50 %", brightness.Text);

                    tree.SelectedNode = brightness;
                    List<string> messages = Answering(new Queue<string>(new[] { "101", "77" }),
                        () => view.GetType().GetMethod("nodeSelected", Private).Invoke(view, new object[] { tree, EventArgs.Empty }));

                    Assert.Equal("Value exceeding bounds minimum: 0 maximum: 100", messages[0]);
                    Assert.Equal("Brightness = 77 %", brightness.Text);
                    Assert.All(standIn.Devices, device => Assert.Equal("77", device["Video.1.Brightness"]));
                }
                devices.ForEach(device => device.Dispose());
            }
        }

        /// <summary>
        /// P11 (OEM family): the tree takes its capabilities from BC_FD_capabilities.txt, shipped
        /// next to the program (PreValidate reads it there; the test host runs elsewhere, so the
        /// test reads the copy next to DordaNex.exe), and every key of it gets the device's value.
        /// </summary>
        [Fact]
        public void OemTreeTakesItsCapabilitiesFromTheShippedTemplate()
        {
            using (new StandIn(new[] { "oem@127.0.0.2" }).Start())
            {
                Device device = ListDevices(ArcsDeviceType.DEVICE_TYPE_OEM, "127.0.0.2")[0];
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BC_FD_capabilities.txt");
                Dictionary<string, string> template = File.ReadAllLines(file).Where(line => line.Trim() != "")
                    .Select(line => HttpApi.MakeKeyPairVars(line.Trim(), ' ')).ToDictionary(pair => pair.Key, pair => pair.Value);
                ErrorCode? result = null;
                device.FillTreeCompleted += (sender, e) => result = e.Error;

                device.FillTree(template);
                PumpUntil(() => result != null);

                Assert.Equal(ErrorCode.OK, result);
                Assert.All(template.Keys, key => Assert.NotEqual("", device.DeviceSettings.GetLeafSetting(key)));
                Assert.Equal("25", device.DeviceSettings.GetLeafSetting("root.Image.I0.RateControl.MaxFPS"));
                device.Dispose();
            }
        }

        /// <summary>
        /// P12: identify asks the device whether it has an identify LED, then blinks it; a device
        /// without one completes the capability request, which the main window reports as "no LED".
        /// </summary>
        [Fact]
        public void IdentifyBlinksOnlyADeviceThatSupportsIt()
        {
            using (StandIn standIn = new StandIn(new[] { "lantedor@127.0.0.2" }).Start())
            {
                Device device = ListDevices(ArcsDeviceType.DEVICE_TYPE_OBNENEX, "127.0.0.2")[0];
                Func<HttpApiParameter> identify = () =>
                {
                    HttpApiParameter completed = null;
                    ObnenexHttpApiParameter param = (ObnenexHttpApiParameter)device.GetHttpApi();
                    param.RequestCompleted += sender => completed = sender;
                    param.IdentifyDevice(device);
                    PumpUntil(() => completed != null);
                    return completed;
                };

                HttpApiParameter supported = identify();
                Assert.Equal(HttpApiParameter.OpType.IDENTIFYDEVICE, supported.RequestType);
                Assert.Equal(ErrorCode.OK, supported.Error);

                standIn.Devices[0]["General.Capabilities.IdentifySupported"] = "false";
                HttpApiParameter unsupported = identify();
                Assert.Equal(HttpApiParameter.OpType.IDENTIFYCAPABILITYGET, unsupported.RequestType);
                Assert.Equal(ErrorCode.OK, unsupported.Error);
                device.Dispose();
            }
        }

        /// <summary>
        /// Capabilities lines are parsed per leaf (a quoted range may hold spaces; RangeMin/Max are
        /// integers only after Type=Integer), and two devices' trees merge to what both accept.
        /// </summary>
        [Fact]
        public void CapabilitiesOfTwoDevicesMergeToWhatBothAccept()
        {
            DeviceSettingsTreeNode first = new DeviceSettingsTreeNode();
            first.FillTreeCapabilities(new Dictionary<string, string>
            {
                { "Video.1.Brightness", "Type=Integer Access=R/W RangeMin=0 RangeMax=100 Unit=\"%\" WriteAccessLevel=Operator" },
                { "Video.1.Mode", "Type=Enum Access=R/W Range=\"auto,day,night\"" },
                { "General.UnitName", "Type=String Access=R/O MinLength=0 MaxLength=32" },
                { "Only.First", "Type=String Access=R/W" },
            });
            first.FillTreeSettings(new Dictionary<string, string> { { "Video.1.Brightness", "50" }, { "General.UnitName", "A" } });
            DeviceSettingsTreeNode second = new DeviceSettingsTreeNode();
            second.FillTreeCapabilities(new Dictionary<string, string>
            {
                { "Video.1.Brightness", "Type=Integer Access=W/O RangeMin=10 RangeMax=200 Unit=\"lx\" WriteAccessLevel=Admin" },
                { "Video.1.Mode", "Type=Enum Access=R/W Range=\"night,auto,off, x\"" },
                { "General.UnitName", "Type=String Access=R/W MinLength=4 MaxLength=64" },
            });
            second.FillTreeSettings(new Dictionary<string, string> { { "Video.1.Brightness", "50" }, { "General.UnitName", "B" } });

            MultiDeviceSettingsTreeNode merged = new MultiDeviceSettingsTreeNode();
            merged.MergeData(first);
            merged.MergeData(second);

            Func<string, MultiDeviceSettingsTreeNode> leaf = key => key.Split('.').Aggregate(merged, (node, name) => node.Children.Single(c => c.NodeName == name));
            DeviceSettingsTreeNode.s_Capabilities brightness = leaf("Video.1.Brightness").Capabilities;
            Assert.Equal(new long[] { 10, 100 }, new[] { brightness.MinRange, brightness.MaxRange });
            Assert.Equal(DeviceSettingsTreeNode.LeafAccess.W_O, brightness.Access);
            Assert.Equal(DeviceSettingsTreeNode.LeafAccessLevel.Admin, brightness.WriteAccessLevel);
            Assert.Equal("", brightness.Unit);
            Assert.Equal("50", leaf("Video.1.Brightness").Setting);
            Assert.Equal(new[] { "auto", "night" }, leaf("Video.1.Mode").Capabilities.EnumList);
            Assert.Equal(new[] { 4, 32 }, new[] { leaf("General.UnitName").Capabilities.MinLength, leaf("General.UnitName").Capabilities.MaxLength });
            Assert.Equal(DeviceSettingsTreeNode.LeafAccess.R_O, leaf("General.UnitName").Capabilities.Access);
            Assert.Equal("", leaf("General.UnitName").Setting);
            // A branch only one device has is merged but counted once, so the view leaves it out.
            Assert.Equal(1, merged.Children.Single(c => c.NodeName == "Only").DevicesCount);
        }

        /// <summary>
        /// A later device whose tree differs below a shared branch (a leaf of another type, or a
        /// leaf missing) is reported as not matching; a device with the same tree matches.
        /// </summary>
        [Fact]
        public void MergeReportsADeviceWhoseChildDiffers()
        {
            Func<string, DeviceSettingsTreeNode> tree = brightnessType =>
            {
                DeviceSettingsTreeNode node = new DeviceSettingsTreeNode();
                Dictionary<string, string> capabilities = new Dictionary<string, string> { { "Video.1.Mode", "Type=Enum Access=R/W Range=\"auto,day\"" } };
                if (brightnessType != null)
                {
                    capabilities.Add("Video.1.Brightness", "Type=" + brightnessType + " Access=R/W");
                }
                node.FillTreeCapabilities(capabilities);
                return node;
            };
            MultiDeviceSettingsTreeNode merged = new MultiDeviceSettingsTreeNode();

            Assert.True(merged.MergeData(tree("Integer")));
            Assert.True(merged.MergeData(tree("Integer")));
            Assert.False(merged.MergeData(tree("Real")));
            Assert.False(merged.MergeData(tree(null)));
        }

        /// <summary>
        /// Reading a key the tree does not hold gives "": before the tree is filled, and on a path
        /// that goes on below a leaf.
        /// </summary>
        [Fact]
        public void ReadingAKeyTheTreeDoesNotHoldGivesEmpty()
        {
            DeviceSettingsTreeNode tree = new DeviceSettingsTreeNode();
            Assert.Equal("", tree.GetLeafSetting("Video.1.Brightness"));

            tree.FillTreeCapabilities(new Dictionary<string, string> { { "Video.1.Brightness", "Type=Integer Access=R/W" } });
            tree.FillTreeSettings(new Dictionary<string, string> { { "Video.1.Brightness", "50" } });
            Assert.Equal("", tree.GetLeafSetting("Video.1.Brightness.Max"));
        }

        /// <summary>
        /// The set dialog checks a value against its leaf's type and bounds before sending it.
        /// </summary>
        [Fact]
        public void SetDialogRefusesValuesOutsideTheLeafsBounds()
        {
            using (DeviceSettingsSetDialog dialog = new DeviceSettingsSetDialog())
            {
                TextBox text = Field<TextBox>(dialog, "m_valueTextBox");
                MethodInfo tryGetValue = dialog.GetType().GetMethod("TryGetValue", Private);
                Func<string, bool> accepts = value =>
                {
                    text.Text = value;
                    return (bool)tryGetValue.Invoke(dialog, new object[] { null });
                };
                List<string> messages = null;
                List<bool> results = new List<bool>();

                messages = Answering(new Queue<string>(), () =>
                {
                    dialog.FillDialog("Brightness", "50", "%", 0L, 100L, true);
                    results.Add(accepts("x"));
                    results.Add(accepts("100"));
                    dialog.FillDialog("Gain", "1.5", "dB", -1.5, 1.5, true);
                    results.Add(accepts("1.75"));
                    results.Add(accepts("-1.5"));
                    dialog.FillDialog("UnitName", "Cam", 1, 4, true);
                    results.Add(accepts(""));
                    results.Add(accepts("Cam1"));
                });

                Assert.Equal(new[] { false, true, false, true, false, true }, results);
                Assert.Equal(new[]
                {
                    "Invalid syntax",
                    "Value exceeding bounds minimum: -1.5 maximum: 1.5",
                    "String exceeding bounds minimum length: 1 maximum length: 4",
                }, messages);
            }
        }

        /// <summary>
        /// The settings reads go through HttpApi: however many requests it makes, one certificate
        /// check stays registered.
        /// </summary>
        [Fact]
        public void RequestsLeaveOneCertificateCheck()
        {
            using (new StandIn(new[] { "lantedor@127.0.0.2" }).Start())
            {
                HttpStatusCode code = 0;
                for (int i = 0; i < 2; i++)
                {
                    new HttpApi().ExecuteHTTPGetRequest(new Uri("http://127.0.0.2/api/param.cgi?req=General.UnitName"), "Admin", "1234", ref code);
                }
                Assert.Single(ServicePointManager.ServerCertificateValidationCallback.GetInvocationList(),
                    check => check.Method.Name == "ValidateRemoteCertificate");
            }
        }

        /// <summary>A page part is the element of the given tag; a page without the tag gives nothing.</summary>
        [Fact]
        public void PagePartIsTheTaggedElementOrNothing()
        {
            using (new StandIn(new[] { "hik@127.0.0.4" }).Start())
            {
                HttpApi api = new HttpApi();
                string uri = "http://127.0.0.4/ISAPI/System/deviceInfo";
                Assert.Contains("<model>HK-300</model>", api.GetHTTPPageXMLPart(uri, "Admin", "1234", "model"));
                Assert.Equal("", api.GetHTTPPageXMLPart(uri, "Admin", "1234", "serialNumber"));
            }
        }
    }
}
