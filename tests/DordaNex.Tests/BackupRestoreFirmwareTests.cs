using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DeviceStandIn;
using Obnenex.SA.ArcsDriver.Common;
using Xunit;

namespace DordaNex.Tests
{
    /// <summary>
    /// P6 backup, P7 restore and P8 firmware upgrade, run as the main window runs them: the
    /// presenter or form shows its dialog on this thread and a user presses its buttons.
    /// </summary>
    public class BackupRestoreFirmwareTests : IDisposable
    {
        /// <summary>
        /// Each Device gets Local as its local interface and Mask both as its own mask and as the
        /// local mask.
        /// </summary>
        static readonly IPAddress Local = IPAddress.Parse("127.0.0.1");
        static readonly IPAddress Mask = IPAddress.Parse("255.255.255.0");

        /// <summary>
        /// A new folder name for each test instance keeps one test's backup files and firmware
        /// images apart from another's; the folder is made only when a test or the code under test
        /// writes into it.
        /// </summary>
        readonly string m_folder = Path.Combine(Path.GetTempPath(), "dordanex-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every device made by NewDevice is held here so that Dispose can release it even when an
        /// assertion fails partway through a test.
        /// </summary>
        readonly List<Device> m_devices = new List<Device>();

        public BackupRestoreFirmwareTests()
        {
            // Replies and device events come back on this thread, inside the dialog's loop.
            WindowsFormsContext.UseThisThread();
        }

        public void Dispose()
        {
            // Devices are released before the folder is deleted.
            m_devices.ForEach(d => d.Dispose());
            if (Directory.Exists(m_folder))
            {
                // The recursive delete also removes the backup files and firmware images written
                // inside the folder.
                Directory.Delete(m_folder, true);
            }
        }

        Device NewDevice(string ip, ArcsDeviceType type)
        {
            // Most constructor arguments are null; the serial number is built from the address, so
            // the devices of one test never share a serial.
            Device device = new Device(IPAddress.Parse(ip), null, Mask, null, null, null, null, "SN-" + ip, null, null, null, type,
                null, null, AutoDetect.DetectionMethod.UNKNOWN, Local, Mask);
            m_devices.Add(device);
            return device;
        }

        List<Device> Lantedor_Oem_Hik()
        {
            return new List<Device>
            {
                NewDevice("127.0.0.2", ArcsDeviceType.DEVICE_TYPE_OBNENEX),
                NewDevice("127.0.0.3", ArcsDeviceType.DEVICE_TYPE_OEM),
                NewDevice("127.0.0.4", ArcsDeviceType.DEVICE_TYPE_HIKVISION),
            };
        }

        /// <summary>
        /// Runs a backup or restore as the main window does and presses Start; the messages shown.
        /// </summary>
        static List<string> RunBackupRestore(IBackupRestoreUpc upc)
        {
            // The upc is disposed once the dialog has closed, even if UserAt throws.
            using (upc)
            {
                // The act runs on every tick, but Press does nothing while Start is disabled, so
                // repeated ticks cannot start the operation twice through a disabled button.
                return UserAt(upc.Run, (form, messages) => Press(form, "m_startButton"));
            }
        }

        [Fact]
        public void BackupWritesTheSettingsOfEachDeviceToItsAddressFile()
        {
            // The object returned by Start is disposed when the block ends.
            using (new StandIn(new[] { "lantedor@127.0.0.2", "oem@127.0.0.3", "hik@127.0.0.4" }).Start())
            {
                // The folder is not made beforehand, so the backup itself has to create it.
                List<string> messages = RunBackupRestore(new BackupSettingsUpc(Lantedor_Oem_Hik(), m_folder));

                Assert.Contains("General.UnitName=Lantedor 127.0.0.2", File.ReadAllLines(Path.Combine(m_folder, "127.0.0.2.txt")));
                Assert.Contains("root.Brand.ProdShortName=BC-21", File.ReadAllLines(Path.Combine(m_folder, "127.0.0.3.txt")));
                // No code for this family: no file, and the device is listed.
                Assert.False(File.Exists(Path.Combine(m_folder, "127.0.0.4.txt")));
                Assert.Contains(string.Format(Properties.Resources.IncompatibleOperationForDevice, "127.0.0.4"), Assert.Single(messages));
            }
        }

        [Fact]
        public void RestorePostsEachBackupFileBackToItsDevice()
        {
            StandIn standIn = new StandIn(new[] { "lantedor@127.0.0.2", "oem@127.0.0.3", "hik@127.0.0.4" });
            using (standIn.Start())
            {
                List<Device> devices = Lantedor_Oem_Hik();
                // The backup writes the files that the restore reads later; its messages are not
                // checked.
                RunBackupRestore(new BackupSettingsUpc(devices, m_folder));
                File.WriteAllText(Path.Combine(m_folder, "127.0.0.4.txt"), "");
                // Values are changed after the backup so that the restore's effect can be seen.
                standIn.Devices[0]["General.UnitName"] = "changed";
                standIn.Devices[1]["root.Network.HostName"] = "changed";

                List<string> messages = RunBackupRestore(new RestoreSettingsUpc(devices, m_folder));

                Assert.Equal("Lantedor 127.0.0.2", standIn.Devices[0]["General.UnitName"]);
                Assert.Equal("Obnenex", standIn.Devices[1]["root.Network.HostName"]);
                // The only message names the Hikvision address followed by the error code.
                Assert.Contains("127.0.0.4: " + ErrorCode.NOT_IMPLEMENTED, Assert.Single(messages));
            }
        }

        /// <summary>Restore finds a device's backup by its address only.</summary>
        [Fact]
        public void RestoreWithoutAddressFilesSendsNothing()
        {
            StandIn standIn = new StandIn(new[] { "lantedor@127.0.0.2" });
            using (standIn.Start())
            {
                List<Device> devices = new List<Device> { NewDevice("127.0.0.2", ArcsDeviceType.DEVICE_TYPE_OBNENEX) };
                Directory.CreateDirectory(m_folder);
                File.WriteAllText(Path.Combine(m_folder, "127.0.0.20.txt"), "General.UnitName=other");

                List<string> messages = RunBackupRestore(new RestoreSettingsUpc(devices, m_folder));

                Assert.Equal(new[] { "Warning: " + Properties.Resources.BackupFilesNotFound }, messages);
                Assert.Equal("Lantedor 127.0.0.2", standIn.Devices[0]["General.UnitName"]);
            }
        }

        [Fact]
        public void FirmwareUpgradeUploadsWaitsForTheRebootAndCompletes()
        {
            StandIn standIn = new StandIn(new[] { "lantedor@127.0.0.2" });
            using (standIn.Start())
            {
                Device device = NewDevice("127.0.0.2", ArcsDeviceType.HX_Series);
                // CreateDirectory returns the folder's DirectoryInfo, so the folder exists before
                // the file is written; the name carries 5.7.0, the version asserted afterwards.
                string file = Path.Combine(Directory.CreateDirectory(m_folder).FullName, "SC56_5.7.0.bin");
                // The image is 300000 zero bytes, the figure the BytesSent check compares against.
                File.WriteAllBytes(file, new byte[300000]);

                using (FirmwareUpgradeForm form = new FirmwareUpgradeForm(new List<Device> { device }))
                {
                    // UpgradeAt also refreshes the device on each tick, which lets the reboot be
                    // seen.
                    List<string> messages = UpgradeAt(form, file, device);

                    // No error: the digest reads as a success.
                    Assert.Equal(new[] { "Success: Firmware upgrade completed!" }, messages);
                    Assert.Equal("5.7.0", standIn.Devices[0]["General.FirmwareVersion"]);
                    // The progress of the upload reached the form (Mono gives some events no total).
                    WebClientBase client = Clients(form).Single();
                    // BytesSent must exceed the file's 300000 bytes, so the count covers more than
                    // the file content alone.
                    Assert.True(client.BytesSent > 300000);
                }
            }
        }

        /// <summary>
        /// Two devices: the one that finished uploading first comes back from its reboot last; the
        /// digest is shown once.
        /// </summary>
        [Fact]
        public void FirmwareUpgradeOfTwoDevicesShowsTheDigestOnce()
        {
            using (new StandIn(new[] { "lantedor@127.0.0.2", "lantedor@127.0.0.5" }).Start())
            {
                List<Device> devices = new List<Device> { NewDevice("127.0.0.2", ArcsDeviceType.HX_Series), NewDevice("127.0.0.5", ArcsDeviceType.HX_Series) };
                string file = Path.Combine(Directory.CreateDirectory(m_folder).FullName, "SC56_5.7.0.bin");
                File.WriteAllBytes(file, new byte[300000]);
                // Runs this thread's message loop for a second before the dialog opens.
                PumpFor(1000);

                using (FirmwareUpgradeForm form = new FirmwareUpgradeForm(devices))
                {
                    List<WebClientBase> clients = null;
                    // Clients are added in the order their uploads complete, so uploaded[0]
                    // finished first.
                    List<WebClientBase> uploaded = new List<WebClientBase>();
                    // The act is a step machine: each tick advances at most one step, and step 4
                    // ends all further acts.
                    int step = 0;
                    List<string> messages = UserAt(() => form.ShowDialog(), (shown, shownMessages) =>
                    {
                        if (step == 0)
                        {
                            shown.Controls["m_firmwareFileTextBox"].Text = file;
                            Press(shown, "m_uploadButton");
                            // The client list is read only after Upload has been pressed, because
                            // that press is what fills it.
                            clients = Clients(form).ToList();
                            // Completion is raised on this thread, so it cannot arrive between the
                            // press and this subscription, which happen within the same act.
                            clients.ForEach(c => c.FileUploadAsyncCompleted += (s, e) => uploaded.Add(c));
                            step = 1;
                        }
                        else if (step == 1 && uploaded.Count == 2)
                        {
                            // The device that finished uploading second is refreshed first, so it
                            // comes back from its reboot first.
                            uploaded[1].Device.UpdateDeviceInformation();
                            step = 2;
                        }
                        else if (step == 2 && !uploaded[1].Rebooting)
                        {
                            uploaded[0].Device.UpdateDeviceInformation();
                            step = 3;
                        }
                        else if (step == 3 && shownMessages.Count > 0)
                        {
                            step = 4;
                            // Pumping for a further second inside the act lets the timer record a
                            // second digest if one is shown; the assertion below expects exactly
                            // one.
                            PumpFor(1000);
                            // Cancel closes the dialog, and that ends ShowDialog inside UserAt.
                            Press(shown, "m_cancelButton");
                        }
                    });

                    Assert.Equal(new[] { "Success: Firmware upgrade completed!" }, messages);
                }
            }
        }

        /// <summary>The dialog closed while the device reboots hears nothing of it afterwards.</summary>
        [Fact]
        public void FirmwareUpgradeClosedWhileTheDeviceReboots()
        {
            using (new StandIn(new[] { "lantedor@127.0.0.2" }).Start())
            {
                Device device = NewDevice("127.0.0.2", ArcsDeviceType.HX_Series);
                string file = Path.Combine(Directory.CreateDirectory(m_folder).FullName, "SC56_5.7.0.bin");
                File.WriteAllBytes(file, new byte[1000]);

                using (FirmwareUpgradeForm form = new FirmwareUpgradeForm(new List<Device> { device }))
                {
                    // The typed flag makes sure the file is entered and Upload is pressed only
                    // once.
                    bool typed = false;
                    UserAt(() => form.ShowDialog(), (shown, messages) =>
                    {
                        if (!typed)
                        {
                            typed = true;
                            shown.Controls["m_firmwareFileTextBox"].Text = file;
                            Press(shown, "m_uploadButton");
                        }
                        else if (Clients(form).All(c => c.UploadCompleted))
                        {
                            Press(shown, "m_cancelButton");
                        }
                    });
                }
                // The device comes back: no dialog reports it.
                Assert.Empty(UserAt(() => { device.UpdateDeviceInformation(); PumpFor(2000); }, (shown, messages) => { }));
            }
        }

        static List<WebClientBase> Clients(FirmwareUpgradeForm form)
        {
            // Reads the form's private client list by reflection.
            return (List<WebClientBase>)typeof(FirmwareUpgradeForm).GetField("m_clientList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>Runs this thread's message loop for the time given.</summary>
        static void PumpFor(int milliseconds)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (DateTime.UtcNow < end)
            {
                Application.DoEvents();
                // The 20 ms sleep keeps the loop from spinning between passes of DoEvents.
                Thread.Sleep(20);
            }
        }

        /// <summary>OEM devices: begintoupgrade, upload, doupgrade (the last refuses without an upload).</summary>
        [Fact]
        public void OemFirmwareUpgradeRunsItsThreeSteps()
        {
            using (new StandIn(new[] { "oem@127.0.0.3" }).Start())
            {
                // The type here is ArcsDeviceType.OEM, not DEVICE_TYPE_OEM.
                Device device = NewDevice("127.0.0.3", ArcsDeviceType.OEM);
                string file = Path.Combine(Directory.CreateDirectory(m_folder).FullName, "uImage");
                File.WriteAllBytes(file, new byte[1000]);
                // The upload client is driven directly, without the form.
                OemWebClient client = new OemWebClient(device, file);
                bool completed = false;
                client.FileUploadAsyncCompleted += (s, e) => completed = true;

                client.StartFileUploadAsync();
                DateTime end = DateTime.UtcNow.AddSeconds(30);
                // The loop pumps messages for up to 30 s, because completion is raised on this
                // thread.
                while (!completed && DateTime.UtcNow < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }

                Assert.True(completed);
                Assert.Equal(ErrorCode.OK, client.ErrorCode);
            }
        }

        /// <summary>An OEM upgrade whose first step cannot start (a device without the OEM interface) completes at once with the failure.</summary>
        [Fact]
        public void OemFirmwareUpgradeThatCannotStartCompletes()
        {
            Device device = NewDevice("127.0.0.4", ArcsDeviceType.DEVICE_TYPE_HIKVISION);
            bool answered = false;
            // BasicSettingsUpdated is taken as the sign that the device's own first request has
            // ended.
            device.BasicSettingsUpdated += (s, e) => answered = true;
            OemWebClient client = new OemWebClient(device, "uImage");
            bool completed = false;
            client.FileUploadAsyncCompleted += (s, e) => completed = true;

            client.StartFileUploadAsync();

            // Completion is asserted straight after the start, with no pumping, so the failure
            // must be reported synchronously.
            Assert.True(completed);
            Assert.Equal(ErrorCode.NOT_REACHABLE, client.ErrorCode);
            // The device's own first request (unanswered here) ends before the test does.
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            // The loop waits for at most 30 s; whether an answer arrived is not asserted.
            while (!answered && DateTime.UtcNow < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>A missing file is refused before anything is sent; a type without upload client is not supported.</summary>
        [Fact]
        public void FirmwareUpgradeRefusesAMissingFileAndAnUnsupportedDevice()
        {
            StandIn standIn = new StandIn(new[] { "lantedor@127.0.0.2", "hik@127.0.0.4" });
            using (standIn.Start())
            {
                Device lantedor = NewDevice("127.0.0.2", ArcsDeviceType.HX_Series);
                string missing = Path.Combine(m_folder, "SC56_9.9.9.bin");
                using (FirmwareUpgradeForm form = new FirmwareUpgradeForm(new List<Device> { lantedor }))
                {
                    // The warning carries the exact missing path.
                    Assert.Equal(new[] { string.Format("Warning: The file {0} cannot be found!", missing) }, UpgradeAt(form, missing, lantedor));
                }
                // The firmware version is still 5.6.1, so nothing was uploaded.
                Assert.Equal("5.6.1", standIn.Devices[0]["General.FirmwareVersion"]);

                Device hik = NewDevice("127.0.0.4", ArcsDeviceType.DEVICE_TYPE_HIKVISION);
                string file = Path.Combine(Directory.CreateDirectory(m_folder).FullName, "SC56_5.7.0.bin");
                File.WriteAllBytes(file, new byte[1000]);
                using (FirmwareUpgradeForm form = new FirmwareUpgradeForm(new List<Device> { hik }))
                {
                    string message = Assert.Single(UpgradeAt(form, file, hik));
                    // The one message must contain the not-supported text.
                    Assert.Contains("Firmware upgrade for this device is not supported!", message);
                }
            }
        }

        /// <summary>
        /// Shows the firmware dialog, types the file, presses Upload and, after the first message,
        /// Cancel; the device is refreshed as the main window's timer does. The messages shown.
        /// </summary>
        static List<string> UpgradeAt(FirmwareUpgradeForm form, string file, Device device)
        {
            bool typed = false;
            return UserAt(() => form.ShowDialog(), (shown, messages) =>
            {
                // This refresh runs on every tick before any button is pressed.
                device.CheckKeepAliveAndRefreshTimerDevice();
                if (!typed)
                {
                    typed = true;
                    shown.Controls["m_firmwareFileTextBox"].Text = file;
                    Press(shown, "m_uploadButton");
                }
                else if (messages.Count > 0)
                {
                    // Cancel is pressed on each tick once a message has been recorded; Press skips
                    // it if it is disabled.
                    Press(shown, "m_cancelButton");
                }
            });
        }

        static void Press(Form form, string button)
        {
            Button control = (Button)form.Controls[button];
            // Disabled buttons are passed over, so an act can press a button on every tick with no
            // effect until that button is enabled.
            if (control.Enabled)
            {
                control.PerformClick();
            }
        }

        /// <summary>
        /// Runs show (which shows a modal dialog) while a user acts on the dialog every 100 ms (given
        /// the messages so far) and answers each message box; returns the captions and texts of the
        /// message boxes ("caption: text"). After 60 s every dialog is closed. The acts are posted, so that a message box
        /// they open runs outside the timer's tick.
        /// </summary>
        static List<string> UserAt(Action show, Action<Form, List<string>> act)
        {
            List<string> messages = new List<string>();
            DateTime end = DateTime.UtcNow.AddSeconds(60);
            // A WinForms timer ticks on this thread, and only while a message loop runs here,
            // either the modal loop inside show or DoEvents; disposing it after show returns stops
            // the ticks.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // The list is copied first because closing a form changes
                    // Application.OpenForms during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // Message boxes are recognised by their private msgbox_text field; closing
                        // such a box after recording it answers it.
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (text != null)
                        {
                            messages.Add(form.Text + ": " + (string)text.GetValue(form));
                            form.Close();
                        }
                        else if (DateTime.UtcNow > end)
                        {
                            // After the deadline every other form is closed, so show returns and
                            // the test fails instead of hanging.
                            form.Close();
                        }
                        else if (form.Modal)
                        {
                            // The act is posted so that it runs after the tick has finished;
                            // Visible is checked when the act runs, because the form may have
                            // closed in the meantime. Forms that are not modal are left alone.
                            form.BeginInvoke((Action)(() => { if (form.Visible) act(form, messages); }));
                        }
                    }
                };
                timer.Start();
                show();
            }
            return messages;
        }
    }
}
