using System;
using System.Collections.Generic;
using System.Globalization;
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
    /// P9 time settings and P10 credentials, run as the main window runs them: the dialog is shown
    /// on this thread and a user fills it in and presses its buttons.
    /// </summary>
    public class TimeCredentialsTests : IDisposable
    {
        static readonly IPAddress Local = IPAddress.Parse("127.0.0.1");
        static readonly IPAddress Mask = IPAddress.Parse("255.255.255.0");
        static readonly string[] Families = { "lantedor@127.0.0.2", "oem@127.0.0.3", "hik@127.0.0.4" };

        /// <summary>
        /// Every Device a test creates is added here, so it is disposed even when an assertion
        /// fails partway.
        /// </summary>
        readonly List<Device> m_devices = new List<Device>();

        public void Dispose()
        {
            m_devices.ForEach(d => d.Dispose());
        }

        /// <summary>The devices of the three HTTP families, each after its first read.</summary>
        List<Device> Lantedor_Oem_Hik()
        {
            WindowsFormsContext.UseThisThread();
            Func<string, ArcsDeviceType, Device> create = (ip, type) => new Device(IPAddress.Parse(ip), null, Mask, null, null, null, null,
                "SN-" + ip, null, null, null, type, null, null, AutoDetect.DetectionMethod.UNKNOWN, Local, Mask);
            m_devices.Add(create("127.0.0.2", ArcsDeviceType.SQSM));
            m_devices.Add(create("127.0.0.3", ArcsDeviceType.BC6x));
            m_devices.Add(create("127.0.0.4", ArcsDeviceType.DEVICE_TYPE_HIKVISION));
            // These two values show that the first two devices have finished a read; the Hikvision
            // device is not waited for. On timeout PumpUntil fails the test here.
            PumpUntil(() => m_devices[0].HasSupportForChangingCredentialsUsingObnenexMAPI() && m_devices[1].DeviceModel == "BC-21");
            // A copy is returned, so callers can slice it with Take without changing m_devices.
            return m_devices.ToList();
        }

        [Fact]
        public void TimeSettingsAreSentToEachFamilyAndReadBackIntoTheDialog()
        {
            StandIn standIn = new StandIn(Families);
            // Set before Start so the unit begins with a value other than the one the HOUR choice
            // writes; the assertion on this key below then shows the write.
            standIn.Devices[0]["Services.TimeManagement-1.TimeServiceQueryInterval"] = "1440";
            using (standIn.Start())
            {
                List<Device> devices = Lantedor_Oem_Hik();

                List<string> messages = UserAt(new SetTimeParametersForm(devices), form =>
                {
                    Control<RadioButton>(form, "m_syncNTPRadioButton").Checked = true;
                    Control<RichTextBox>(form, "m_ntpServerTextBox").Text = "127.0.0.9";
                    // Casting the enum to an index relies on the combo box listing the intervals
                    // in the enum's order.
                    Control<ComboBox>(form, "m_updateFreqComboBox").SelectedIndex = (int)NtpUpdateInterval.HOUR;
                    Select<TimeZoneComboBoxItem>(form, "m_timeZoneComboBox", i => i.GmtOffset == TimeSpan.FromHours(2));
                    Control<CheckBox>(form, "m_dstCheckBox").Checked = true;
                    Select<DstMonthComboBoxItem>(form, "m_startMonthComboBox", i => i.Month == 3);
                    Select<DstWeekComboBoxItem>(form, "m_startWeekComboBox", i => i.Week == DstWeek.Second);
                    Select<DstMonthComboBoxItem>(form, "m_endMonthComboBox", i => i.Month == 10);
                    Select<DstWeekComboBoxItem>(form, "m_endWeekComboBox", i => i.Week == DstWeek.Last);
                    // OK sends the settings to all three devices; the message boxes that follow
                    // are answered by UserAt and returned as messages.
                    Press(form, "m_okButton");
                });

                // The family without time code is the only failure of the digest.
                Assert.Single(messages);
                Assert.Contains("Could not set time parameters for 127.0.0.4: This operation is incompatible", messages[0]);
                Assert.DoesNotContain("127.0.0.2", messages[0]);
                Assert.DoesNotContain("127.0.0.3", messages[0]);
                StandInDevice lantedor = standIn.Devices[0], oem = standIn.Devices[1];
                // POSIX TZ form: the offset sign is inverted, so GMT+2 is written "-2:00";
                // "M3.2.0/2" is the second Sunday of March at 2:00 and "M10.5.0/3" the last Sunday
                // of October at 3:00.
                Assert.Equal("POSIX:LOCAL-2:00LOCAL_DST,M3.2.0/2,M10.5.0/3", lantedor["Services.TimeManagement-1.TimeZone"]);
                Assert.Equal("60", lantedor["Services.TimeManagement-1.TimeServiceQueryInterval"]);
                // The chosen start week Second is written as "2" and the end week Last as "-1".
                Assert.Equal(new[] { "hour", "2", "-1" },
                    new[] { oem["root.Time.NTP.Update"], oem["root.Time.DST.StartTypeOfDate"], oem["root.Time.DST.StopTypeOfDate"] });

                // Each device was read again; the dialog for one device shows what it now holds.
                PumpUntil(() => devices.Take(2).All(d => d.NTPServer == "127.0.0.9" && d.TimeZoneGmtOffset == TimeSpan.FromHours(2)));
                foreach (Device device in devices.Take(2))
                {
                    // The act closes the form itself, which ends ShowDialog and so the call.
                    UserAt(new SetTimeParametersForm(new List<Device> { device }), form =>
                    {
                        Assert.True(Control<RadioButton>(form, "m_syncNTPRadioButton").Checked);
                        Assert.Equal("127.0.0.9", Control<RichTextBox>(form, "m_ntpServerTextBox").Text);
                        Assert.Equal((int)NtpUpdateInterval.HOUR, Control<ComboBox>(form, "m_updateFreqComboBox").SelectedIndex);
                        Assert.Equal("GMT+02:00", Control<ComboBox>(form, "m_timeZoneComboBox").Text);
                        Assert.Equal(DstWeek.Second, ((DstWeekComboBoxItem)Control<ComboBox>(form, "m_startWeekComboBox").SelectedItem).Week);
                        Assert.Equal(DstWeek.Last, ((DstWeekComboBoxItem)Control<ComboBox>(form, "m_endWeekComboBox").SelectedItem).Week);
                        Assert.Equal(10, ((DstMonthComboBoxItem)Control<ComboBox>(form, "m_endMonthComboBox").SelectedItem).Month);
                        form.Close();
                    });
                }
            }
        }

        [Fact]
        public void CredentialsAreSentToTheDevicesAndTheProgramUsesTheOnesGiven()
        {
            using (StandIn standIn = new StandIn(Families).Start())
            {
                List<Device> devices = Lantedor_Oem_Hik();
                // A device's read ends with SettingsUpdated (after the extended read, if any).
                int[] reads = new int[2];
                // Counts each device's reads so the test can wait for a reread after the
                // credentials change.
                devices[0].SettingsUpdated += (s, e) => reads[0]++;
                devices[1].SettingsUpdated += (s, e) => reads[1]++;

                // Set Credentials...: SQSM over the settings API, BC6x over pwdgrp.cgi, ISAPI not.
                // While the replies are pending, the inputs cannot be changed.
                List<string> messages = UserAt(new CredentialsDialog { SendToDevice = true, Devices = devices.ToArray() }, form =>
                {
                    TypeCredentials(form, "Admin", "pw2", "pw2");
                    // The act runs straight after OK while replies are pending, so the password
                    // box is expected to be disabled; if it were enabled, pw3 could reach the
                    // devices and the pw2 assertions below would fail.
                    if (Control<TextBox>(form, "m_textBoxPassword").Enabled)
                    {
                        TypeCredentials(form, "Admin", "pw3", "pw3");
                    }
                });

                Assert.Single(messages);
                Assert.Contains("Changing credentials is not supported on this device (127.0.0.4).", messages[0]);
                Assert.Equal(new[] { "pw2", "pw2", "1234" }, standIn.Devices.Select(d => d.Password));
                Assert.Equal(new[] { "pw2", "pw2", "1234" }, devices.Select(d => d.Password));
                // Waits until both devices have reread with the new password, so the
                // invalid-credentials flags below reflect a real request.
                PumpUntil(() => reads.All(n => n > 0));
                Assert.False(devices[0].Status_invalidCredentials || devices[1].Status_invalidCredentials);

                // Credentials used for Device...: wrong ones are refused on the next request, the
                // right ones work again.
                foreach (string password in new[] { "wrong", "pw2" })
                {
                    // With SendToDevice off, the dialog only gathers the credentials; nothing is
                    // sent, and the retype box is left null.
                    CredentialsDialog dialog = new CredentialsDialog { SendToDevice = false };
                    UserAt(dialog, form => TypeCredentials(form, "Admin", password, null));
                    Assert.Equal(DialogResult.OK, dialog.DialogResult);
                    // Cleared so that the wait below only counts reads made after
                    // UpdateUserPassword.
                    Array.Clear(reads, 0, reads.Length);
                    devices.Take(2).ToList().ForEach(device => device.UpdateUserPassword(dialog.UserName, dialog.Password));
                    PumpUntil(() => reads.All(n => n > 0));
                    // Each device's invalid-credentials flag must be true exactly when the given
                    // password was wrong.
                    Assert.True(devices.Take(2).All(d => d.Status_invalidCredentials == (password == "wrong")));
                }
            }
        }

        /// <summary>
        /// Manual time without DST, to an Obnenex unit without advanced DST (the GMT form and the
        /// DST flag) and to an OEM unit (date.cgi, GMT with decimal hours), and the replies read,
        /// on a machine whose culture writes decimals with a comma.
        /// </summary>
        [Fact]
        public void ManualTimeRequestsOfTheFamiliesAndTheirReplies()
        {
            StandIn standIn = new StandIn(Families.Take(2));
            string ignored;
            standIn.Devices[0].Params.TryRemove("Services.TimeManagement-1.ActualDaylightSavingsStatus", out ignored);
            using (standIn.Start())
            {
                List<Device> devices = Lantedor_Oem_Hik().Take(2).ToList();
                // Minus five and a half hours: sent as "GMT-5:30" to the Obnenex unit and as
                // "GMT-5.50" (5.5 hours with two decimals) to the OEM unit.
                TimeSpan offset = new TimeSpan(-5, -30, 0);
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                // de-DE writes decimals with a comma, so the "GMT-5.50" assertion shows the OEM
                // request is formatted independently of the current culture; the finally block
                // restores the culture for later tests on this thread.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    foreach (Device device in devices)
                    {
                        HttpApiParameter http = device.GetHttpApi();
                        bool completed = false;
                        // Only a reply without error sets completed; a failed request leaves it
                        // false, so PumpUntil fails after its 30 s.
                        http.RequestCompleted += sender => completed = sender.Error == ErrorCode.OK;
                        http.SetDateTime(device, new DateTime(2024, 3, 5, 14, 30, 0), false, offset, new DaylightSavingsTimeInfo());
                        PumpUntil(() => completed);
                        // Asks for a fresh read, whose result is awaited below through
                        // TimeZoneGmtOffset, NTPOn and DstInfo.
                        device.UpdateDeviceInformation();
                    }
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }

                StandInDevice lantedor = standIn.Devices[0], oem = standIn.Devices[1];
                Assert.Equal("2024-03-05 14:30:00", lantedor["Services.TimeManagement-1.LocalTime"]);
                Assert.Equal("GMT-5:30", lantedor["Services.TimeManagement-1.TimeZone"]);
                Assert.Equal("False", lantedor["Services.TimeManagement-1.DaylightSavingsTimeActive"]);
                // The OEM unit stores date and time in separate keys with slashes, unlike the
                // Obnenex unit's single dashed value.
                Assert.Equal("2024/03/05 14:30:00", oem["root.Time.SystemDate"] + " " + oem["root.Time.SystemTime"]);
                Assert.Equal("GMT-5.50", oem["root.Time.TimeZone"]);
                Assert.Equal("no", oem["root.Time.DST.Enabled"]);
                PumpUntil(() => devices.All(d => d.TimeZoneGmtOffset == offset && !d.NTPOn && !d.DstInfo.Enabled));
                Assert.False(devices[0].DstInfo.AdvancedSettingsSupported);
            }
        }

        /// <summary>
        /// The extended read of a unit that lacks its NTP switch reports that failure, though the
        /// parts read after it succeed.
        /// </summary>
        [Fact]
        public void ExtendedReadReportsAFailedPart()
        {
            StandIn standIn = new StandIn(Families.Take(1));
            string ignored;
            // Removing the NTP switch before Start makes that part of the extended read fail,
            // which the test expects as INCOMPATIBLE_DEVICE.
            standIn.Devices[0].Params.TryRemove("Services.TimeManagement-1.TimeServiceEnable", out ignored);
            using (standIn.Start())
            {
                WindowsFormsContext.UseThisThread();
                m_devices.Add(new Device(IPAddress.Parse("127.0.0.2"), null, Mask, null, null, null, null, "SN", null, null, null,
                    ArcsDeviceType.SQSM, null, null, AutoDetect.DetectionMethod.UNKNOWN, Local, Mask));
                // A separate request object, not the device's own, so its RequestCompleted reports
                // only this extended read.
                ObnenexHttpApiParameter http = new ObnenexHttpApiParameter();
                HttpApiParameter completed = null;
                http.RequestCompleted += sender => completed = sender;

                http.GetExtendedSettings(m_devices[0]);

                PumpUntil(() => completed != null);
                Assert.Equal(ErrorCode.INCOMPATIBLE_DEVICE, completed.Error);
            }
        }

        /// <summary>
        /// A date that does not parse and an empty NTP server are refused with their messages.
        /// </summary>
        [Fact]
        public void InvalidDateAndEmptyNtpServerAreRefused()
        {
            WindowsFormsContext.UseThisThread();
            // No device answers at this address: nothing may be sent anyway.
            m_devices.Add(new Device(IPAddress.Parse("127.0.0.9"), null, Mask, null, null, null, null, "SN", null, null, null,
                ArcsDeviceType.SQSM, null, null, AutoDetect.DetectionMethod.UNKNOWN, Local, Mask));
            // UserAt is called with again set, so the act runs once at first and once more after
            // each message box; step 0 gives a bad date, step 1 an empty server, and step 2 closes
            // the form.
            int step = 0;
            List<string> messages = UserAt(new SetTimeParametersForm(m_devices), form =>
            {
                switch (step++)
                {
                    case 0:
                        Control<RadioButton>(form, "m_manualAdjustTimeRadioButton").Checked = true;
                        // Month 13 and day 45 cannot parse, so the first message is the date
                        // syntax error.
                        Control<RichTextBox>(form, "m_dateTextBox").Text = "2024/13/45";
                        Control<RichTextBox>(form, "m_timeTextBox").Text = "14:30:00";
                        Press(form, "m_applyButton");
                        break;
                    case 1:
                        Control<RadioButton>(form, "m_syncNTPRadioButton").Checked = true;
                        // A single space counts as an empty server.
                        Control<RichTextBox>(form, "m_ntpServerTextBox").Text = " ";
                        Press(form, "m_applyButton");
                        break;
                    default:
                        form.Close();
                        break;
                }
            }, true);

            // Exactly two messages in this order: each apply is refused before anything is sent.
            Assert.Equal(new[] { "The syntax of the date and/or time is invalid", "The NTP server is invalid or empty. Please enter a valid NTP server" }, messages);
        }

        static void TypeCredentials(Form form, string user, string password, string retyped)
        {
            Control<TextBox>(form, "m_textBoxUser").Text = user;
            Control<TextBox>(form, "m_textBoxPassword").Text = password;
            Control<TextBox>(form, "m_retypePassTextBox").Text = retyped;
            Press(form, "m_buttonOK");
        }

        /// <summary>
        /// Looks only at the form's direct child controls by Name; a missing name gives null, and a
        /// control of another type throws on the cast.
        /// </summary>
        static T Control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls[name];
        }

        static void Select<T>(Form form, string comboBox, Func<T, bool> match)
        {
            ComboBox combo = Control<ComboBox>(form, comboBox);
            // First throws if no item matches, so a wrong selector fails the test rather than
            // leaving the old choice.
            combo.SelectedItem = combo.Items.Cast<T>().First(match);
        }

        static void Press(Form form, string button)
        {
            ((Button)form.Controls[button]).PerformClick();
        }

        /// <summary>Runs this thread's message loop until done holds (at most 30 s).</summary>
        static void PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            while (!done() && DateTime.UtcNow < end)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            // Checked again after the loop so a timeout fails the test here instead of letting it
            // go on with stale state.
            Assert.True(done());
        }

        /// <summary>
        /// Shows the dialog while a user acts on it (once, or with again after each message box too),
        /// answers each message box and returns their texts. After 60 s every dialog is closed. An
        /// act is posted, so that a message box it opens runs outside the timer's tick.
        /// </summary>
        static List<string> UserAt(Form dialog, Action<Form> act, bool again = false)
        {
            List<string> messages = new List<string>();
            DateTime end = DateTime.UtcNow.AddSeconds(60);
            // -1 means the act has not run yet; afterwards it holds the message count at the time
            // of the last act.
            int acted = -1;
            // An exception from the posted act would otherwise be lost in the message loop; it is
            // kept and rethrown once the dialog has closed.
            Exception failure = null;
            using (dialog)
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // Only message box forms have this private field, so a non-null field
                        // marks the form as a message box to read and close.
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (text != null)
                        {
                            messages.Add((string)text.GetValue(form));
                            form.Close();
                        }
                        else if (DateTime.UtcNow > end || failure != null)
                        {
                            // After 60 s, or once the act has failed, every other open form is
                            // closed too, which ends ShowDialog.
                            form.Close();
                        }
                        else if (form == dialog && (acted < 0 || again && acted < messages.Count))
                        {
                            // With again set, a new act follows each newly collected message: in
                            // the refusal test, messages go 0, 1, 2 and the act runs at counts 0,
                            // 1 and 2.
                            acted = messages.Count;
                            form.BeginInvoke((Action)(() =>
                            {
                                try { act(form); }
                                catch (Exception ex) { failure = ex; }
                            }));
                        }
                    }
                };
                timer.Start();
                // ShowDialog runs the modal message loop in which the timer ticks; it returns when
                // the dialog is closed by the act or by the timeout.
                dialog.ShowDialog();
            }
            if (failure != null)
            {
                // Rethrown after the using blocks have disposed the dialog and timer, so an
                // assertion inside the act fails the test.
                throw failure;
            }
            return messages;
        }
    }
}
