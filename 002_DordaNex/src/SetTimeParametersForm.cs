/*
 * A Windows Forms dialog that edits time settings on one or more devices. The user picks either a
 * manual date and time (typed in, or copied from this computer's clock once a second by a timer)
 * or NTP sync with a server and poll interval. Time zone offset and daylight saving rules are set
 * alongside either choice. Any edit sets Applied to false, which raises AppliedChanged and enables
 * Apply and OK. Apply checks the input, then sends one HTTP request per device and tracks each
 * device's IP in m_requestDict. OnRequestCompleted removes each answered IP, gathers the failures
 * and shows them once the dictionary is empty. The Initialize* methods must run before
 * FillControlsAccordingToDevice, because prefilling selects items from the lists they build.
 */
using System;
using System.Net;
using System.Text;
using System.Linq;
using System.Globalization;
using System.Windows.Forms;
using System.Collections.Generic;
using Obnenex.OM.Utility;

namespace DordaNex
{
    public class SetTimeParametersForm : Form
    {
        /// <summary>
        /// Devices this dialog configures: Apply sends one request to each entry. With exactly one
        /// entry, the controls are prefilled from that device.
        /// </summary>
        private List<Device> m_deviceList;
        /// <summary>
        /// A Windows Forms timer, so its Tick runs on the UI thread. While computer time is in use,
        /// it rewrites the date and time boxes every 1000 ms.
        /// </summary>
        private Timer m_updateComputerTimeTimer = new Timer();
        /// <summary>
        /// True if at least one selected device supports advanced DST settings. It gates the DST
        /// controls and whether Apply reads the DST fields at all.
        /// </summary>
        private bool m_advancedDstSettingsSupported;
        /// <summary>
        /// True if any selected device supports a custom DST offset. Only then can the offset box
        /// be enabled.
        /// </summary>
        private bool m_customDstOffsetSupported;
        /// <summary>
        /// The PC time written into the boxes by the most recent refresh. When computer time is
        /// checked, Apply sends this value rather than reading the clock again.
        /// </summary>
        private DateTime m_currentDateTime;
        /// <summary>
        /// Passed to SetDateTime. It is true only while manual mode is active and the computer-time
        /// box is checked.
        /// </summary>
        private bool m_useComputerTime;

        /// <summary>
        /// Collects one error line per failed device during an Apply round. It is shown once every
        /// outstanding response has arrived, then cleared for the next round.
        /// </summary>
        private DigestMessageBox m_digestMessageBox;
        /// <summary>
        /// Raised by the Applied setter only when the value actually changes. The form subscribes
        /// to it itself to toggle its buttons.
        /// </summary>
        private event EventHandler AppliedChanged;
        /// <summary>
        /// Keyed by device IP string for requests still awaiting an answer; the value is only a
        /// marker. An empty dictionary means the round is finished.
        /// </summary>
        private Dictionary<string, string> m_requestDict = new Dictionary<string, string>();
        /// <summary>
        /// Created fresh by each Apply. It is disposed on a validation failure, on an exception, or
        /// when the last response arrives.
        /// </summary>
        private WaitCursor m_waitCursor;
        /// <summary>
        /// Keeps Dispose from releasing resources twice.
        /// </summary>
        private bool m_isDisposed;
        /// <summary>
        /// Set when OK starts an Apply, so that the final response closes the form instead of
        /// leaving it open.
        /// </summary>
        private bool m_okClicked;
        /// <summary>
        /// Localized strings are looked up using their English text as the key.
        /// </summary>
        private System.Resources.ResourceManager m_resourceManager = new System.Resources.ResourceManager("DordaNex.LocalizationStrings",
                                                    System.Reflection.Assembly.GetExecutingAssembly());

        private System.ComponentModel.IContainer components;
        private RadioButton m_manualAdjustTimeRadioButton;
        private RadioButton m_syncNTPRadioButton;
        private CheckBox m_useComputerTimeCheckBox;
        private Label m_manualDateLabel;
        private Label m_manualTimeLabel;
        private Label m_dateFormatLabel;
        private Label m_timeFormatLabel;
        private RichTextBox m_dateTextBox;
        private RichTextBox m_timeTextBox;
        private Label m_ntpLabel;
        private Label m_updateFreqLabel;
        private Label m_hostNameLabel;
        private RichTextBox m_ntpServerTextBox;
        private Label m_timeZoneLabel;
        private CheckBox m_dstCheckBox;
        private Label m_timeOffsetLabel;
        private Label m_startDateLabel;
        private Label m_endDateLabel;
        private Label m_startTimeLabel;
        private Label m_endTimeLabel;
        private Label m_startTimeFormatLabel;
        private Label m_endTimeFormatLabel;
        private Button m_okButton;
        private Button m_cancelButton;
        private Button m_applyButton;
        private ComboBox m_updateFreqComboBox;
        private ComboBox m_timeZoneComboBox;
        private ComboBox m_startMonthComboBox;
        private ComboBox m_endMonthComboBox;
        private ComboBox m_startWeekComboBox;
        private ComboBox m_endWeekComboBox;
        private ComboBox m_startDayComboBox;
        private ComboBox m_endDayComboBox;
        private RichTextBox m_startTimeTextBox;
        private RichTextBox m_endTimeTextBox;
        private RichTextBox m_timeOffsetTextBox;

        private bool m_applied = true;
        /// <summary>
        /// True means no unsent edits. The setter raises AppliedChanged only on a real change, so
        /// assigning the same value twice does not touch the buttons.
        /// </summary>
        private bool Applied
        {
            get { return m_applied; }
            set { if (m_applied != value)
                {
                    m_applied = value;
                    RaiseAppliedChanged();
                }
            }
        }

        public SetTimeParametersForm(List<Device> selectedDevices)
        {
            InitializeComponent();
            InitializeNtpControls();
            InitializeTimeZoneControls();
            InitializeDaylightSavingControls();

            m_deviceList = selectedDevices;
            // Exists returns true as soon as any device matches. With an empty list both flags
            // stay false.
            m_advancedDstSettingsSupported = m_deviceList.Exists(device => device.DstInfo.AdvancedSettingsSupported);
            m_customDstOffsetSupported = m_deviceList.Exists(device => device.DstInfo.SupportsCustomOffset);

            // With several devices nothing is prefilled. The defaults from the Initialize* methods
            // remain: the local time zone, hourly updates, and the first month, week and day.
            if (m_deviceList.Count == 1)
            {
                FillControlsAccordingToDevice(m_deviceList[0]);
            }

            // Brings each group's enabled state in line with whichever radio button ended up
            // checked after any prefill.
            m_useComputerTimeCheckBox.Enabled = m_manualAdjustTimeRadioButton.Checked;
            EnableManualDateTimeTextBoxes(!m_useComputerTimeCheckBox.Checked);
            EnableNTPGuiItems(!m_manualAdjustTimeRadioButton.Checked);

            // Prefilling fires CheckedChanged and TextChanged handlers that set Applied to false.
            // AppliedChanged has no subscriber yet, so the field is reset directly and both
            // buttons are disabled by hand.
            m_applied = true;
            m_applyButton.Enabled = false;
            m_okButton.Enabled = false;

            // The timer is only configured here. It starts when computer time is chosen.
            m_updateComputerTimeTimer.Interval = 1000;
            m_updateComputerTimeTimer.Tick += OnUpdateComputerTimeTimerElapsed;

            m_digestMessageBox = new DigestMessageBox(DordaNex.Properties.Resources.DeviceSettingsSent);

            // Hooked only after prefilling, so selecting the device's values does not mark the
            // form as edited. Later user selections do.
            m_updateFreqComboBox.SelectedIndexChanged += OnFieldChanged;
            m_timeZoneComboBox.SelectedIndexChanged += OnFieldChanged;
            m_startMonthComboBox.SelectedIndexChanged += OnFieldChanged;
            m_endMonthComboBox.SelectedIndexChanged += OnFieldChanged;
            m_startWeekComboBox.SelectedIndexChanged += OnFieldChanged;
            m_endWeekComboBox.SelectedIndexChanged += OnFieldChanged;
            m_startDayComboBox.SelectedIndexChanged += OnFieldChanged;
            m_endDayComboBox.SelectedIndexChanged += OnFieldChanged;

            // Subscribed last, so Applied changes made during construction never toggle the
            // buttons.
            AppliedChanged += SetTimeParametersForm_AppliedChanged;
        }

        private void InitializeNtpControls()
        {
            // Each entry is inserted at its enum value's index, so SelectedIndex and
            // NtpUpdateInterval convert directly into each other both when prefilling and in
            // Apply.
            m_updateFreqComboBox.Items.Insert((int)NtpUpdateInterval.HOUR, m_resourceManager.GetString("Every hour"));
            m_updateFreqComboBox.Items.Insert((int)NtpUpdateInterval.DAY, m_resourceManager.GetString("Every day"));
            m_updateFreqComboBox.SelectedIndex = (int)NtpUpdateInterval.HOUR;
        }

        private void InitializeTimeZoneControls()
        {
            m_timeZoneComboBox.Items.AddRange(TimeZoneComboBoxItem.CreateItems().ToArray());            
            // Preselects the entry whose offset equals this computer's base UTC offset, which
            // leaves daylight saving out.
            SelectTimeZone(TimeZoneInfo.Local.BaseUtcOffset);
        }

        /// <summary>
        /// Selects the first item whose offset matches exactly. If nothing matches, the current
        /// selection is left unchanged.
        /// </summary>
        private void SelectTimeZone(TimeSpan gmtOffset)
        {
            foreach (TimeZoneComboBoxItem item in m_timeZoneComboBox.Items)
            {
                if (item.GmtOffset == gmtOffset)
                {
                    m_timeZoneComboBox.SelectedItem = item;
                    break;
                }
            }
        }

        private void InitializeDaylightSavingControls()
        {
            // Builds one item per month, 1 to 12, from the first day of that month in a fixed
            // year. Invariant culture makes "2012/3/01" parse the same way on any locale. The same
            // item object goes into both month boxes.
            for (int i = 1; i <= 12; i++)
            {
                string dateString = string.Format("2012/{0}/01", i);
                DateTime date = DateTime.Parse(dateString, CultureInfo.InvariantCulture);
                DstMonthComboBoxItem item = new DstMonthComboBoxItem(date);
                m_startMonthComboBox.Items.Add(item);
                m_endMonthComboBox.Items.Add(item);
            }

            m_startMonthComboBox.SelectedIndex = 0;
            m_endMonthComboBox.SelectedIndex = 0;

            FillWeekComboBox(m_startWeekComboBox);
            FillWeekComboBox(m_endWeekComboBox);

            FillDayComboBox(m_startDayComboBox);
            FillDayComboBox(m_endDayComboBox);

            // The DST controls start disabled. The DST checkbox handler and the prefill enable
            // them only when advanced settings are supported.
            EnableDSTGuiItems(false);
        }

        private void FillControlsAccordingToDevice(Device device)
        {
            Text = string.Format(m_resourceManager.GetString("Set Time Settings {0} {1}"), device.IPAddress, device.DeviceName);

            m_manualAdjustTimeRadioButton.Checked = !device.NTPOn;
            m_syncNTPRadioButton.Checked = device.NTPOn;
            m_ntpServerTextBox.Text = device.NTPServer;

            NtpUpdateInterval interval;
            // Maps the poll period in seconds. 3600 maps to HOUR and 86400 to DAY; any other
            // value, for example 600, also maps to DAY.
            switch (device.NTPPollPeriod)
            {
                case 3600:
                    interval = NtpUpdateInterval.HOUR;
                    break;
                case 86400:
                    interval = NtpUpdateInterval.DAY;
                    break;
                default:
                    interval = NtpUpdateInterval.DAY;
                    break;
            }
            m_updateFreqComboBox.SelectedIndex = (int)interval;

            // If the device's offset matches no entry, the local zone selected during
            // initialization stays selected.
            SelectTimeZone(device.TimeZoneGmtOffset);

            DaylightSavingsTimeInfo dstInfo = device.DstInfo;
            m_dstCheckBox.Checked = dstInfo.Enabled;
            // When the device has DST off, the offset, the start and end selections and the time
            // boxes keep their initial contents.
            if (dstInfo.Enabled)
            {
                m_timeOffsetTextBox.Text = ConvertTimespanToString(dstInfo.Offset);
                FillDstControls(m_startMonthComboBox, m_startWeekComboBox, m_startDayComboBox, m_startTimeTextBox, dstInfo.StartDate);
                FillDstControls(m_endMonthComboBox, m_endWeekComboBox, m_endDayComboBox, m_endTimeTextBox, dstInfo.EndDate);
            }

            // The DST fields become editable only when DST is checked and at least one device
            // supports advanced settings.
            EnableDSTGuiItems(m_dstCheckBox.Checked && m_advancedDstSettingsSupported);
        }

        /// <summary>
        /// Runs once. The timer's Tick handler is detached before disposal so no late tick touches
        /// the disposed controls, and the wait cursor from an unfinished Apply is released.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (!m_isDisposed)
            {
                if (isDisposing && components != null)
                {
                    components.Dispose();
        			components = null;
                }
                if (m_updateComputerTimeTimer != null)
                {
                    m_updateComputerTimeTimer.Tick -= OnUpdateComputerTimeTimerElapsed;
                    m_updateComputerTimeTimer.Dispose();
        			m_updateComputerTimeTimer = null;
                }
                if (m_waitCursor != null)
                {
                    m_waitCursor.Dispose();
                    m_waitCursor = null;
                }
                base.Dispose(isDisposing);
                m_isDisposed = true;
            }
        }

        protected virtual void RaiseAppliedChanged()
        {
        	if (AppliedChanged != null)
        	    AppliedChanged(this, new EventArgs());
        }

        private void OnUpdateComputerTimeTimerElapsed(object sender, EventArgs args)
        {
            UpdateCurrentDateTime();
        }

        /// <summary>
        /// With pending edits, this applies them and leaves closing to OnRequestCompleted through
        /// m_okClicked. If nothing is pending, it closes at once.
        /// </summary>
        private void m_okButton_Click(object sender, EventArgs e)
        {
            if (!Applied)
            {
                m_okClicked = true;
                Apply();
            }
            else
            {
                Close();
            }
        }

        private void m_dstCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            Applied = false;
            // Uses the same rule as the prefill, so unchecking DST always disables the fields.
            EnableDSTGuiItems(m_dstCheckBox.Checked && m_advancedDstSettingsSupported);
        }        

        /// <summary>
        /// Handles one device's answer. The IP is removed from the outstanding set; any failure
        /// adds a line to the digest; the last answer ends the round. Responses whose type is not
        /// SETDATETIME skip all of this but are still unsubscribed.
        /// </summary>
        private void OnRequestCompleted(HttpApiParameter sender)
        {
            if (HttpApiParameter.OpType.SETDATETIME == sender.RequestType)
            {
                Device device = sender.Target;
                m_requestDict.Remove(device.IPAddress.ToString());

                string failedString = m_resourceManager.GetString("Failed to set time parameters");
                StringBuilder message = new StringBuilder();
                string firstLineOfMessage = string.Format(m_resourceManager.GetString("Could not set time parameters for {0}:"), device.IPAddress);
                message.Append(firstLineOfMessage);

                bool requestSucceeded = false;
                // Any error other than these three means the device answered, so its IP error flag
                // is cleared. SERVICE_UNAVAILABLE still counts as an answer but does not clear the
                // missing trigger.
                if (sender.Error != ErrorCode.NOT_REACHABLE &&
                    sender.Error != ErrorCode.NOT_IMPLEMENTED &&
                    sender.Error != ErrorCode.INCOMPATIBLE_DEVICE)
                {
                    device.Status_ipError = false;
                    if (sender.Error != ErrorCode.SERVICE_UNAVAILABLE)
                    {
                        device.ClearMissingTrigger();
                    }
                }

                // NOT_IMPLEMENTED, INCOMPATIBLE_DEVICE and any unlisted code fall through to the
                // default incompatible-operation text.
                switch(sender.Error)
                {
                    case ErrorCode.OK:
                        {
                            requestSucceeded = true;
                            // Reads the device again, so its time data (and this dialog, when
                            // opened next) shows what the device now holds.
                            device.UpdateDeviceInformation();
                        }
                        break;
                    case ErrorCode.UNAUTHORIZED:
                        {
                            message.Append(DordaNex.Properties.Resources.IncorrectCredentials);
                        }
                        break;
                    case ErrorCode.NOT_REACHABLE:
                        {
                            message.Append(DordaNex.Properties.Resources.UnreachableDevice);
                        }
                        break;
                    case ErrorCode.SERVICE_UNAVAILABLE:
                        {
                            message.Append(m_resourceManager.GetString("The service is unavailable"));
                            break;
                        }
                    default:
                        {
                            message.Append(DordaNex.Properties.Resources.IncompatibleOperation);
                        }
                        break;
                }

                if (!requestSucceeded)
                {
                    m_digestMessageBox.AddErrorMessage(message.ToString());
                }

                // Only the last outstanding answer gets here. It ends the wait cursor, shows the
                // collected messages modally, clears them, and closes the form if OK started the
                // round.
                if (m_requestDict.Count == 0)
                {
                    if (m_waitCursor != null)
                        m_waitCursor.Dispose();

                    m_digestMessageBox.ShowDialog();
                    m_digestMessageBox.Clear();

                    if (m_okClicked)
                    {
                        Close();
                    }
                }
            }
            // Apply subscribes again for every request it sends, so detaching here stops this
            // handler from running for later completions on the same object.
            sender.RequestCompleted -= new HttpApiParameter.RequestCompletedDelegate(OnRequestCompleted);
        }

        /// <summary>
        /// Clears the box before refilling so a second call does not duplicate entries, then
        /// selects the first entry.
        /// </summary>
        private static void FillWeekComboBox(ComboBox comboBox)
        {
            comboBox.Items.Clear();
            comboBox.Items.AddRange(DstWeekComboBoxItem.CreateItems().ToArray());
            comboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Same refill-and-select-first steps as the week box, using the day items.
        /// </summary>
        private static void FillDayComboBox(ComboBox comboBox)
        {
            comboBox.Items.Clear();
            comboBox.Items.AddRange(DstDayComboBoxItem.CreateItems().ToArray());
            comboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Shared by every control whose edits count as unsent changes.
        /// </summary>
        private void OnFieldChanged(object sender, EventArgs e)
        {
            Applied = false;
        }

        private void m_syncNTPRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Runs on both checking and unchecking this button. The computer-time refresh is
            // stopped either way.
            Applied = false;
            
            m_updateComputerTimeTimer.Stop();
            m_useComputerTime = false;

            if (m_syncNTPRadioButton.Checked)
            {
                m_useComputerTimeCheckBox.Enabled = false;
                EnableManualDateTimeTextBoxes(false);
                EnableNTPGuiItems(true);
            }
        }

        private void m_manualAdjustTimeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            Applied = false;

            // In manual mode the date and time boxes are editable only while computer time is
            // unchecked. The clock refresh resumes if it was checked.
            if (m_manualAdjustTimeRadioButton.Checked)
            {
                m_useComputerTimeCheckBox.Enabled = true;
                EnableManualDateTimeTextBoxes(!m_useComputerTimeCheckBox.Checked);
                EnableNTPGuiItems(false);

                if(m_useComputerTimeCheckBox.Checked)
                {
            	    m_useComputerTime = true;
                    m_updateComputerTimeTimer.Start();
                }
            }
        }

        private void SetTimeParametersForm_AppliedChanged(object sender, EventArgs args)
        {
            // Apply and OK are enabled exactly while edits are pending.
            m_applyButton.Enabled = !Applied;
            m_okButton.Enabled = !Applied;
        }

        private void m_cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void m_applyButton_Click(object sender, EventArgs e)
        {
            Apply();
        }

        private void m_useComputerTimeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            Applied = false;
            bool computerTimeChecked = m_useComputerTimeCheckBox.Checked;
            EnableManualDateTimeTextBoxes(!computerTimeChecked);
            
            // Disconnects the date and time boxes from OnFieldChanged before writing into them.
            // The write done now and each timer tick then do not re-mark the form, since the box
            // toggle has already done so.
            if(computerTimeChecked)
            {
                m_dateTextBox.TextChanged -= OnFieldChanged;
                m_timeTextBox.TextChanged -= OnFieldChanged;

                UpdateCurrentDateTime();

                m_useComputerTime = true;
                m_updateComputerTimeTimer.Start();
            }
            else
            {
                m_updateComputerTimeTimer.Stop();
                m_useComputerTime = false;

                // Reconnects the boxes, so typed changes once again count as edits.
                m_dateTextBox.TextChanged += OnFieldChanged;
                m_timeTextBox.TextChanged += OnFieldChanged;
            }
        }

        /// <summary>
        /// Writes the clock in invariant formats such as "HH:mm:ss", so 7:05:09 pm shows as
        /// "19:05:09". These are the same formats Apply parses back.
        /// </summary>
        private void UpdateCurrentDateTime()
        {
            m_currentDateTime = DateTime.Now;
            string currentDateString = m_currentDateTime.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
            string currentTimeString = m_currentDateTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture);

            m_dateTextBox.Text = currentDateString;
            m_timeTextBox.Text = currentTimeString;
        }

        private void EnableManualDateTimeTextBoxes(bool enable)
        {
            m_dateTextBox.Enabled = enable;
            m_timeTextBox.Enabled = enable;

            m_manualDateLabel.Enabled = enable;
            m_manualTimeLabel.Enabled = enable;
            m_dateFormatLabel.Enabled = enable;
            m_timeFormatLabel.Enabled = enable;
        }

        private void EnableNTPGuiItems(bool enable)
        {
            m_ntpLabel.Enabled = enable;
            m_ntpServerTextBox.Enabled = enable;
            m_updateFreqLabel.Enabled = enable;
            m_updateFreqComboBox.Enabled = enable;
            m_hostNameLabel.Enabled = enable;
        }

        /// <summary>
        /// The offset controls also require custom-offset support. With enable true and no support,
        /// every DST control except the offset label and box is enabled.
        /// </summary>
        private void EnableDSTGuiItems(bool enable)
        {
            m_timeOffsetLabel.Enabled = enable && m_customDstOffsetSupported;
            m_timeOffsetTextBox.Enabled = enable && m_customDstOffsetSupported;

            m_startDateLabel.Enabled = enable;
            m_endDateLabel.Enabled = enable;

            m_startMonthComboBox.Enabled = enable;
            m_endMonthComboBox.Enabled = enable;
            m_startWeekComboBox.Enabled = enable;
            m_endWeekComboBox.Enabled = enable;

            m_startTimeLabel.Enabled = enable;
            m_endTimeLabel.Enabled = enable;
            m_startTimeTextBox.Enabled = enable;
            m_endTimeTextBox.Enabled = enable;

            m_startTimeFormatLabel.Enabled = enable;
            m_endTimeFormatLabel.Enabled = enable;           

            m_startDayComboBox.Enabled = enable;
            m_endDayComboBox.Enabled = enable;
        }

        /// <summary>
        /// Validates in order: DST fields, then the manual date and time or the NTP server. If
        /// everything is valid, it sends one request per device. Applied becomes true only after a
        /// fully valid send, so a failed check leaves the edits pending.
        /// </summary>
        private void Apply()
        {
            if (!Applied)
            {
                m_waitCursor = new WaitCursor();
                m_requestDict.Clear();

                bool correctSyntax = true;

                try
                {
                    TimeZoneComboBoxItem selectedTimeZoneItem = m_timeZoneComboBox.SelectedItem as TimeZoneComboBoxItem;
                    // With no time zone selected, the as-cast gives null, this access throws, and
                    // the outer catch reports it.
                    TimeSpan gmtOffset = selectedTimeZoneItem.GmtOffset;

                    // Only Enabled is always set. Without advanced support, the other fields stay
                    // as the constructor leaves them.
                    DaylightSavingsTimeInfo dstInfo = new DaylightSavingsTimeInfo();
                    dstInfo.Enabled = m_dstCheckBox.Checked;
                    if (m_dstCheckBox.Checked && m_advancedDstSettingsSupported)
                    {
                        string errorText;
                        if (!FillDSTInfo(ref dstInfo, out errorText))
                        {
                            correctSyntax = false;

                            if (m_waitCursor != null)
                            {
                                m_waitCursor.Dispose();
                            }

                            string logMsg = m_resourceManager.GetString("The syntax of the date and/or time of the Daylight Saving Time is invalid");
                            string title = m_resourceManager.GetString("Warning");
                            MessageBox.Show(logMsg, title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }

                    // A DST syntax error skips this branch. The NTP branch below is also skipped
                    // by its own check, so nothing is sent.
                    if (m_manualAdjustTimeRadioButton.Checked && correctSyntax)
                    {
                        DateTime settingTime = DateTime.UtcNow;
                        if (m_useComputerTimeCheckBox.Checked)
                        {
                            settingTime = m_currentDateTime;
                        }
                        else
                        {
                            try
                            {
                                // The date text gives midnight of that day. Only the hour, minute
                                // and second of the time text are added, so "14:30:05" yields
                                // 14:30:05 on the typed date.
                                settingTime = DateTime.Parse(m_dateTextBox.Text, CultureInfo.InvariantCulture);
                                DateTime time = DateTime.Parse(m_timeTextBox.Text, CultureInfo.InvariantCulture);
                                TimeSpan timeSpan = new TimeSpan(time.Hour, time.Minute, time.Second);
                                settingTime = settingTime.Add(timeSpan);
                            }
                            catch (Exception)
                            {
                                correctSyntax = false;
                                if (m_waitCursor != null)
                                {
                                    m_waitCursor.Dispose();
                                }

                                string logMsg = m_resourceManager.GetString("The syntax of the date and/or time is invalid");
                                string title = m_resourceManager.GetString("Warning");
                                MessageBox.Show(logMsg, title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                        }

                        if (correctSyntax)
                        {
                            foreach (Device device in m_deviceList)
                            {
                                HttpApiParameter http = device.GetHttpApi();
                                http.RequestCompleted += new HttpApiParameter.RequestCompletedDelegate(OnRequestCompleted);
                                // The device is recorded as outstanding before the send, so the
                                // entry exists whenever its completion arrives.
                                m_requestDict[device.IPAddress.ToString()] = "sent";
                                http.SetDateTime(device, settingTime, m_useComputerTime, gmtOffset, dstInfo);
                            }
                        }
                    }
                    else if (m_syncNTPRadioButton.Checked)
                    {
                        if (correctSyntax)
                        {
                            // Accepts a literal IP address, or else a host name that resolves
                            // through DNS. If both fail, as with empty text, a warning is shown
                            // and Apply returns with the edits still pending.
                            IPAddress serverIP = IPAddress.Any;
                            if (!SubnetLogic.IsIpAddressValid(m_ntpServerTextBox.Text, out serverIP) &&
                                !SubnetLogic.DNSLookup(m_ntpServerTextBox.Text, out serverIP))
                            {
                                correctSyntax = false;
                                if (m_waitCursor != null)
                                {
                                    m_waitCursor.Dispose();
                                }

                                string message = m_resourceManager.GetString("The NTP server is invalid or empty. Please enter a valid NTP server");
                                string title = m_resourceManager.GetString("Warning");
                                MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                                return;
                            }
                    
                            // The index converts back to the enum because the items were inserted
                            // at their enum values.
                            NtpUpdateInterval interval = (NtpUpdateInterval)m_updateFreqComboBox.SelectedIndex;

                            foreach (Device device in m_deviceList)
                            {
                                HttpApiParameter http = device.GetHttpApi();
                                http.RequestCompleted += new HttpApiParameter.RequestCompletedDelegate(OnRequestCompleted);
                                m_requestDict[device.IPAddress.ToString()] = "sent";
                                http.SetNTPServer(device, serverIP, interval, gmtOffset, dstInfo);
                            }
                        }
                    }

                    Applied = correctSyntax;
                }
                catch (Exception ex)
                {
                    if (m_waitCursor != null)
                    {
                        m_waitCursor.Dispose();
                    }

                    string message = string.Format(DordaNex.Properties.Resources.ErrorOccuredMessage, ex.Message);
                    MessageBox.Show(message, m_resourceManager.GetString("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        
        /// <summary>
        /// Fills the offset and the start and end rules from the controls. Apply calls this only
        /// when DST is checked, so the Enabled test passes there. A parse or selection failure
        /// returns false with a message; fields set before the failure stay set.
        /// </summary>
        private bool FillDSTInfo(ref DaylightSavingsTimeInfo dstInfo, out string errorMessage)
        {
            bool dstSyntaxCorrect = true;
            errorMessage = "";
            try
            {
                if (dstInfo.Enabled)
                {
                    // The offset is read as a time of day, so "01:00:00" gives a one-hour offset.
                    // Empty or malformed text throws into the catch below.
                    DateTime offsetTime = DateTime.Parse(m_timeOffsetTextBox.Text, CultureInfo.InvariantCulture);
                    dstInfo.Offset = new TimeSpan(offsetTime.Hour, offsetTime.Minute, offsetTime.Second);
                    dstInfo.StartDate = GetDstChangeDate(m_startMonthComboBox, m_startWeekComboBox, m_startDayComboBox, m_startTimeTextBox);
                    dstInfo.EndDate = GetDstChangeDate(m_endMonthComboBox, m_endWeekComboBox, m_endDayComboBox, m_endTimeTextBox);
                }
            }
            catch (Exception)
            {
                dstSyntaxCorrect = false;
                errorMessage = m_resourceManager.GetString("The syntax of the Daylight Savings date and/or time is invalid");
            }

            return dstSyntaxCorrect;
        }

        private static DstChangeDate GetDstChangeDate(ComboBox month, ComboBox week, ComboBox day, RichTextBox time)
        {
            // A missing selection in any box makes its as-cast null and throws. The caller treats
            // that as a syntax error, just like unparsable time text.
            DateTime selectedDateTime = DateTime.Parse(time.Text, CultureInfo.InvariantCulture);
            return new DstChangeDate()
                {
                    Month = (month.SelectedItem as DstMonthComboBoxItem).Month,
                    Week = (week.SelectedItem as DstWeekComboBoxItem).Week,
                    Day = (day.SelectedItem as DstDayComboBoxItem).Day,
                    Time = new TimeSpan(selectedDateTime.Hour, selectedDateTime.Minute, selectedDateTime.Second)
                };
        }

        private static void FillDstControls(ComboBox monthControl, ComboBox weekControl, ComboBox dayControl, RichTextBox timeControl, DstChangeDate dstChangeDate)
        {
            // Selects the item whose value equals the device's. FirstOrDefault gives null when
            // nothing matches, which leaves that box with no selection.
            monthControl.SelectedItem = (from DstMonthComboBoxItem item in monthControl.Items
                                        where item.Month == dstChangeDate.Month
                                        select item).FirstOrDefault();
            weekControl.SelectedItem = (from DstWeekComboBoxItem item in weekControl.Items
                                        where item.Week == dstChangeDate.Week
                                        select item).FirstOrDefault();
            dayControl.SelectedItem = (from DstDayComboBoxItem item in dayControl.Items
                                        where item.Day == dstChangeDate.Day
                                        select item).FirstOrDefault();

            timeControl.Text = ConvertTimespanToString(dstChangeDate.Time);
        }

        private static string ConvertTimespanToString(TimeSpan timeSpan)
        {
            // The colons are escaped as TimeSpan formats require. Whole days are not shown, so 1
            // hour gives "01:00:00" and 25 hours also gives "01:00:00".
            return timeSpan.ToString("hh\\:mm\\:ss");
        }

        /// <summary>
        /// Creates and lays out the controls from localized resources. It hooks the CheckedChanged,
        /// Click and TextChanged handlers; combo box selection events are hooked later by the
        /// constructor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetTimeParametersForm));
            m_manualAdjustTimeRadioButton = new RadioButton();
            m_syncNTPRadioButton = new RadioButton();
            m_useComputerTimeCheckBox = new CheckBox();
            m_manualDateLabel = new Label();
            m_manualTimeLabel = new Label();
            m_dateFormatLabel = new Label();
            m_timeFormatLabel = new Label();
            m_dateTextBox = new RichTextBox();
            m_timeTextBox = new RichTextBox();
            m_ntpLabel = new Label();
            m_updateFreqLabel = new Label();
            m_hostNameLabel = new Label();
            m_ntpServerTextBox = new RichTextBox();
            m_timeZoneLabel = new Label();
            m_dstCheckBox = new CheckBox();
            m_timeOffsetLabel = new Label();
            m_startDateLabel = new Label();
            m_endDateLabel = new Label();
            m_startTimeLabel = new Label();
            m_endTimeLabel = new Label();
            m_startTimeFormatLabel = new Label();
            m_endTimeFormatLabel = new Label();
            m_okButton = new Button();
            m_cancelButton = new Button();
            m_applyButton = new Button();
            m_updateFreqComboBox = new ComboBox();
            m_timeZoneComboBox = new ComboBox();
            m_startMonthComboBox = new ComboBox();
            m_endMonthComboBox = new ComboBox();
            m_startWeekComboBox = new ComboBox();
            m_endWeekComboBox = new ComboBox();
            m_startDayComboBox = new ComboBox();
            m_endDayComboBox = new ComboBox();
            m_startTimeTextBox = new RichTextBox();
            m_endTimeTextBox = new RichTextBox();
            m_timeOffsetTextBox = new RichTextBox();
            SuspendLayout();
            // 
            // m_manualAdjustTimeRadioButton
            // 
            resources.ApplyResources(m_manualAdjustTimeRadioButton, "m_manualAdjustTimeRadioButton");
            m_manualAdjustTimeRadioButton.Checked = true;
            m_manualAdjustTimeRadioButton.Name = "m_manualAdjustTimeRadioButton";
            m_manualAdjustTimeRadioButton.TabStop = true;
            m_manualAdjustTimeRadioButton.UseVisualStyleBackColor = true;
            m_manualAdjustTimeRadioButton.CheckedChanged += m_manualAdjustTimeRadioButton_CheckedChanged;
            // 
            // m_syncNTPRadioButton
            // 
            resources.ApplyResources(m_syncNTPRadioButton, "m_syncNTPRadioButton");
            m_syncNTPRadioButton.Name = "m_syncNTPRadioButton";
            m_syncNTPRadioButton.UseVisualStyleBackColor = true;
            m_syncNTPRadioButton.CheckedChanged += m_syncNTPRadioButton_CheckedChanged;
            // 
            // m_useComputerTimeCheckBox
            // 
            resources.ApplyResources(m_useComputerTimeCheckBox, "m_useComputerTimeCheckBox");
            m_useComputerTimeCheckBox.Name = "m_useComputerTimeCheckBox";
            m_useComputerTimeCheckBox.UseVisualStyleBackColor = true;
            m_useComputerTimeCheckBox.CheckedChanged += m_useComputerTimeCheckBox_CheckedChanged;
            // 
            // m_manualDateLabel
            // 
            resources.ApplyResources(m_manualDateLabel, "m_manualDateLabel");
            m_manualDateLabel.Name = "m_manualDateLabel";
            // 
            // m_manualTimeLabel
            // 
            resources.ApplyResources(m_manualTimeLabel, "m_manualTimeLabel");
            m_manualTimeLabel.Name = "m_manualTimeLabel";
            // 
            // m_dateFormatLabel
            // 
            resources.ApplyResources(m_dateFormatLabel, "m_dateFormatLabel");
            m_dateFormatLabel.Name = "m_dateFormatLabel";
            // 
            // m_timeFormatLabel
            // 
            resources.ApplyResources(m_timeFormatLabel, "m_timeFormatLabel");
            m_timeFormatLabel.Name = "m_timeFormatLabel";
            // 
            // m_dateTextBox
            // 
            resources.ApplyResources(m_dateTextBox, "m_dateTextBox");
            m_dateTextBox.Name = "m_dateTextBox";
            m_dateTextBox.TextChanged += OnFieldChanged;
            // 
            // m_timeTextBox
            // 
            resources.ApplyResources(m_timeTextBox, "m_timeTextBox");
            m_timeTextBox.Name = "m_timeTextBox";
            m_timeTextBox.TextChanged += OnFieldChanged;
            // 
            // m_ntpLabel
            // 
            resources.ApplyResources(m_ntpLabel, "m_ntpLabel");
            m_ntpLabel.Name = "m_ntpLabel";
            // 
            // m_updateFreqLabel
            // 
            resources.ApplyResources(m_updateFreqLabel, "m_updateFreqLabel");
            m_updateFreqLabel.Name = "m_updateFreqLabel";
            // 
            // m_hostNameLabel
            // 
            resources.ApplyResources(m_hostNameLabel, "m_hostNameLabel");
            m_hostNameLabel.Name = "m_hostNameLabel";
            // 
            // m_ntpServerTextBox
            // 
            resources.ApplyResources(m_ntpServerTextBox, "m_ntpServerTextBox");
            m_ntpServerTextBox.Name = "m_ntpServerTextBox";
            m_ntpServerTextBox.TextChanged += OnFieldChanged;
            // 
            // m_timeZoneLabel
            // 
            resources.ApplyResources(m_timeZoneLabel, "m_timeZoneLabel");
            m_timeZoneLabel.Name = "m_timeZoneLabel";
            // 
            // m_dstCheckBox
            // 
            resources.ApplyResources(m_dstCheckBox, "m_dstCheckBox");
            m_dstCheckBox.Name = "m_dstCheckBox";
            m_dstCheckBox.UseVisualStyleBackColor = true;
            m_dstCheckBox.CheckedChanged += m_dstCheckBox_CheckedChanged;
            // 
            // m_timeOffsetLabel
            // 
            resources.ApplyResources(m_timeOffsetLabel, "m_timeOffsetLabel");
            m_timeOffsetLabel.Name = "m_timeOffsetLabel";
            // 
            // m_startDateLabel
            // 
            resources.ApplyResources(m_startDateLabel, "m_startDateLabel");
            m_startDateLabel.Name = "m_startDateLabel";
            // 
            // m_endDateLabel
            // 
            resources.ApplyResources(m_endDateLabel, "m_endDateLabel");
            m_endDateLabel.Name = "m_endDateLabel";
            // 
            // m_startTimeLabel
            // 
            resources.ApplyResources(m_startTimeLabel, "m_startTimeLabel");
            m_startTimeLabel.Name = "m_startTimeLabel";
            // 
            // m_endTimeLabel
            // 
            resources.ApplyResources(m_endTimeLabel, "m_endTimeLabel");
            m_endTimeLabel.Name = "m_endTimeLabel";
            // 
            // m_startTimeFormatLabel
            // 
            resources.ApplyResources(m_startTimeFormatLabel, "m_startTimeFormatLabel");
            m_startTimeFormatLabel.Name = "m_startTimeFormatLabel";
            // 
            // m_endTimeFormatLabel
            // 
            resources.ApplyResources(m_endTimeFormatLabel, "m_endTimeFormatLabel");
            m_endTimeFormatLabel.Name = "m_endTimeFormatLabel";
            // 
            // m_okButton
            // 
            resources.ApplyResources(m_okButton, "m_okButton");
            m_okButton.Name = "m_okButton";
            m_okButton.UseVisualStyleBackColor = true;
            m_okButton.Click += m_okButton_Click;
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(m_cancelButton, "m_cancelButton");
            m_cancelButton.Name = "m_cancelButton";
            m_cancelButton.UseVisualStyleBackColor = true;
            m_cancelButton.Click += m_cancelButton_Click;
            // 
            // m_applyButton
            // 
            resources.ApplyResources(m_applyButton, "m_applyButton");
            m_applyButton.Name = "m_applyButton";
            m_applyButton.UseVisualStyleBackColor = true;
            m_applyButton.Click += m_applyButton_Click;
            // 
            // m_updateFreqComboBox
            // 
            m_updateFreqComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_updateFreqComboBox.FormattingEnabled = true;
            resources.ApplyResources(m_updateFreqComboBox, "m_updateFreqComboBox");
            m_updateFreqComboBox.Name = "m_updateFreqComboBox";
            // 
            // m_timeZoneComboBox
            // 
            m_timeZoneComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_timeZoneComboBox.FormattingEnabled = true;
            resources.ApplyResources(m_timeZoneComboBox, "m_timeZoneComboBox");
            m_timeZoneComboBox.Name = "m_timeZoneComboBox";
            // 
            // m_startMonthComboBox
            // 
            m_startMonthComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_startMonthComboBox.FormattingEnabled = true;
            resources.ApplyResources(m_startMonthComboBox, "m_startMonthComboBox");
            m_startMonthComboBox.Name = "m_startMonthComboBox";
            // 
            // m_endMonthComboBox
            // 
            m_endMonthComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_endMonthComboBox.FormattingEnabled = true;
            resources.ApplyResources(m_endMonthComboBox, "m_endMonthComboBox");
            m_endMonthComboBox.Name = "m_endMonthComboBox";
            // 
            // m_startWeekComboBox
            // 
            m_startWeekComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_startWeekComboBox.FormattingEnabled = true;
            resources.ApplyResources(m_startWeekComboBox, "m_startWeekComboBox");
            m_startWeekComboBox.Name = "m_startWeekComboBox";
            // 
            // m_endWeekComboBox
            // 
            m_endWeekComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_endWeekComboBox.FormattingEnabled = true;
            resources.ApplyResources(m_endWeekComboBox, "m_endWeekComboBox");
            m_endWeekComboBox.Name = "m_endWeekComboBox";
            // 
            // m_startDayComboBox
            // 
            m_startDayComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_startDayComboBox.FormattingEnabled = true;
            resources.ApplyResources(m_startDayComboBox, "m_startDayComboBox");
            m_startDayComboBox.Name = "m_startDayComboBox";
            // 
            // m_endDayComboBox
            // 
            m_endDayComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_endDayComboBox.FormattingEnabled = true;
            resources.ApplyResources(m_endDayComboBox, "m_endDayComboBox");
            m_endDayComboBox.Name = "m_endDayComboBox";
            // 
            // m_startTimeTextBox
            // 
            resources.ApplyResources(m_startTimeTextBox, "m_startTimeTextBox");
            m_startTimeTextBox.Name = "m_startTimeTextBox";
            m_startTimeTextBox.TextChanged += OnFieldChanged;
            // 
            // m_endTimeTextBox
            // 
            resources.ApplyResources(m_endTimeTextBox, "m_endTimeTextBox");
            m_endTimeTextBox.Name = "m_endTimeTextBox";
            m_endTimeTextBox.TextChanged += OnFieldChanged;
            // 
            // m_timeOffsetTextBox
            // 
            resources.ApplyResources(m_timeOffsetTextBox, "m_timeOffsetTextBox");
            m_timeOffsetTextBox.Name = "m_timeOffsetTextBox";
            m_timeOffsetTextBox.TextChanged += OnFieldChanged;
            // 
            // SetTimeParametersForm
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(m_timeOffsetTextBox);
            Controls.Add(m_endTimeTextBox);
            Controls.Add(m_startTimeTextBox);
            Controls.Add(m_endDayComboBox);
            Controls.Add(m_startDayComboBox);
            Controls.Add(m_endWeekComboBox);
            Controls.Add(m_startWeekComboBox);
            Controls.Add(m_endMonthComboBox);
            Controls.Add(m_startMonthComboBox);
            Controls.Add(m_timeZoneComboBox);
            Controls.Add(m_updateFreqComboBox);
            Controls.Add(m_applyButton);
            Controls.Add(m_cancelButton);
            Controls.Add(m_okButton);
            Controls.Add(m_endTimeFormatLabel);
            Controls.Add(m_startTimeFormatLabel);
            Controls.Add(m_endTimeLabel);
            Controls.Add(m_startTimeLabel);
            Controls.Add(m_endDateLabel);
            Controls.Add(m_startDateLabel);
            Controls.Add(m_timeOffsetLabel);
            Controls.Add(m_dstCheckBox);
            Controls.Add(m_timeZoneLabel);
            Controls.Add(m_ntpServerTextBox);
            Controls.Add(m_hostNameLabel);
            Controls.Add(m_updateFreqLabel);
            Controls.Add(m_ntpLabel);
            Controls.Add(m_timeTextBox);
            Controls.Add(m_dateTextBox);
            Controls.Add(m_timeFormatLabel);
            Controls.Add(m_dateFormatLabel);
            Controls.Add(m_manualTimeLabel);
            Controls.Add(m_manualDateLabel);
            Controls.Add(m_useComputerTimeCheckBox);
            Controls.Add(m_syncNTPRadioButton);
            Controls.Add(m_manualAdjustTimeRadioButton);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "SetTimeParametersForm";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
