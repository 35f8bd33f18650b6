/*
 * Runs the main window: it builds the list view, tool strip, status strip and menus, then creates
 * a DeviceListData on this thread and a DeviceDetector that writes into it. The list's DeviceAdded
 * and ListCleared events keep the list view's rows in step with the data, and a device's
 * DeviceChanged event swaps its row for a fresh one. The interface combo box hands an address and
 * mask to the detector, the scan button starts or stops detection and m_scanning records which,
 * and a one-second timer polls every listed device. Each menu command first checks the selection,
 * then opens its dialog on the selected devices. Closing stops the timer, then detection, then
 * clears and disposes the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using DordaNex.Helpers;
using Obnenex.SA.ArcsDriver.Common;

namespace DordaNex
{
    /// <summary>
    /// The main window: the device list kept by continuous detection on the chosen network
    /// interface, and the menus that open the dialogs for the selected devices.
    /// </summary>
    public class DeviceManagerMainForm : Form
    {
        /// <summary>
        /// The English texts passed to GetString serve as the resource keys, both for window text
        /// and for menu captions.
        /// </summary>
        private readonly ResourceManager m_resourceManager = new ResourceManager("DordaNex.LocalizationStrings", Assembly.GetExecutingAssembly());
        private readonly DeviceListViewManager m_listViewManager = new DeviceListViewManager();
        private readonly DeviceListData m_deviceList;
        private readonly DeviceDetector m_detector;
        private readonly ActionProgress m_actionProgress;
        private readonly ToolStripComboBox m_interfaceComboBox = new ToolStripComboBox();
        private readonly ToolStripButton m_scanButton = new ToolStripButton();
        private readonly ContextMenuStrip m_contextMenu = new ContextMenuStrip();
        private readonly Timer m_refreshTimer = new Timer();
        /// <summary>
        /// Holds each listed IPv4 address's mask. OnInterfaceChanged looks entries up by comparing
        /// Name and Address rather than by key.
        /// </summary>
        private readonly Dictionary<NetworkInterfaceAndIpAddress, IPAddress> m_masks = new Dictionary<NetworkInterfaceAndIpAddress, IPAddress>();
        /// <summary>
        /// Changed only through ShowScanning, so the flag, the button's text and its tooltip stay
        /// in agreement.
        /// </summary>
        private bool m_scanning;

        public DeviceManagerMainForm()
        {
            // The Lorrifen edition prefixes its name to the localized title; every other edition
            // shows the plain title.
            Text = Program.DeviceManagerVersion == DeviceManagerVersion.Lorrifen
                ? "Lorrifen " + m_resourceManager.GetString("DordaNex")
                : m_resourceManager.GetString("DordaNex");
            ClientSize = new System.Drawing.Size(900, 500);

            // The list is filled as devices are added; ConfigureColumns must come before any row.
            DeviceListView listView = m_listViewManager.DeviceListView;
            listView.Dock = DockStyle.Fill;
            listView.ContextMenuStrip = m_contextMenu;
            m_listViewManager.ConfigureColumns();
            Controls.Add(listView);

            ToolStrip toolStrip = new ToolStrip();
            m_interfaceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_interfaceComboBox.AutoSize = false;
            m_interfaceComboBox.Width = 300;
            m_interfaceComboBox.ToolTipText = m_resourceManager.GetString("Select Network Interface...").Trim();
            m_interfaceComboBox.SelectedIndexChanged += OnInterfaceChanged;
            m_scanButton.Click += OnScanButtonClick;
            toolStrip.Items.Add(m_interfaceComboBox);
            toolStrip.Items.Add(m_scanButton);
            Controls.Add(toolStrip);

            StatusStrip statusStrip = new StatusStrip();
            // Holds the strip's height while the progress items are hidden.
            statusStrip.Items.Add(new ToolStripStatusLabel { Spring = true });
            m_actionProgress = new ActionProgress(statusStrip);
            m_actionProgress.Width = 150;
            Controls.Add(statusStrip);

            MenuStrip menuStrip = new MenuStrip();
            ToolStripMenuItem deviceMenu = new ToolStripMenuItem(m_resourceManager.GetString("Device"));
            ToolStripMenuItem toolsMenu = new ToolStripMenuItem("Tools");
            toolsMenu.DropDownItems.Add("Import Devices...", null, OnImportDevices);
            toolsMenu.DropDownItems.Add("Application Settings...", null, OnApplicationSettings);
            menuStrip.Items.Add(deviceMenu);
            menuStrip.Items.Add(toolsMenu);
            MainMenuStrip = menuStrip;
            Controls.Add(menuStrip);

            // Each command is one ToolStripMenuItem that lives in the context menu; the Device
            // menu gets a separate item per command.
            var entries = new List<KeyValuePair<ContextMenus, ToolStripMenuItem>>
            {
                Entry(ContextMenus.ChangeNetworkSettings, "Change Network Settings...", OnChangeNetworkSettings),
                Entry(ContextMenus.ChangeName, "Change Name...", OnChangeName),
                Entry(ContextMenus.ChangeTimeSettings, "Change Time Settings...", OnChangeTimeSettings),
                Entry(ContextMenus.SetCredentials, "Set Credentials...", OnSetCredentials),
                Entry(ContextMenus.CredentialsUsedForDevice, "Credentials used for Device...", OnCredentialsUsedForDevice),
                Entry(ContextMenus.UpgradeFirmware, "Upgrade Firmware...", OnUpgradeFirmware),
                Entry(ContextMenus.BackupSettings, "Backup Settings...", OnBackupSettings),
                Entry(ContextMenus.RestoreSettings, "Restore Settings...", OnRestoreSettings),
                Entry(ContextMenus.Identify, "Identify...", OnIdentify),
                Entry(ContextMenus.Capabilities, "Capabilities...", OnCapabilities),
            };
            var indexes = new Dictionary<ContextMenus, int>();
            foreach (var entry in entries)
            {
                // Items.Add returns the item's position in the context menu, and the list view
                // manager receives these positions keyed by command.
                indexes[entry.Key] = m_contextMenu.Items.Add(entry.Value);
                // The Device menu item forwards its click to the context menu item, so both menus
                // run the same handler.
                deviceMenu.DropDownItems.Add(entry.Value.Text, null, (sender, e) => entry.Value.PerformClick());
            }
            m_listViewManager.ContextMenuIndexes = indexes;

            // By now the constructor has created controls, which installs the Windows Forms
            // synchronization context on this thread, so DeviceListData captures it and posts the
            // detector's reports to this window's thread.
            m_deviceList = new DeviceListData();
            m_deviceList.DeviceAdded += OnDeviceAdded;
            m_deviceList.ListCleared += (sender, e) => listView.Items.Clear();
            // The detector must exist before FillInterfaces, because selecting the first interface
            // raises OnInterfaceChanged, which calls it.
            m_detector = new DeviceDetector(m_deviceList);

            // A Windows Forms timer ticks on the window's thread, once per second here.
            m_refreshTimer.Interval = 1000;
            m_refreshTimer.Tick += OnRefreshTimerTick;
            m_refreshTimer.Start();

            // Sets the button's Start text before the first click; FillInterfaces then selects the
            // first entry, which hands an interface to the detector before any scan starts.
            ShowScanning(false);
            FillInterfaces();
        }

        /// <summary>
        /// The text is used as a resource key, and the localized string becomes the item's caption.
        /// </summary>
        private KeyValuePair<ContextMenus, ToolStripMenuItem> Entry(ContextMenus key, string text, EventHandler onClick)
        {
            return new KeyValuePair<ContextMenus, ToolStripMenuItem>(key, new ToolStripMenuItem(m_resourceManager.GetString(text), null, onClick));
        }

        /// <summary>
        /// Lists every IPv4 address of the interfaces that are up; the mask comes with it.
        /// </summary>
        private void FillInterfaces()
        {
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // An interface is skipped only when it is neither up nor loopback, so a loopback
                // interface is listed even when not up.
                if (networkInterface.OperationalStatus != OperationalStatus.Up && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation address in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        m_interfaceComboBox.Items.Add(NetworkInterfaceAndIpAddress.ToHumanReadableString(networkInterface.Name, address.Address));
                        // The key is parsed back from the same string the combo box shows, so it
                        // matches what OnInterfaceChanged parses from the selection.
                        m_masks[NetworkInterfaceAndIpAddress.FromHumanReadableString(NetworkInterfaceAndIpAddress.ToHumanReadableString(networkInterface.Name, address.Address))] = address.IPv4Mask;
                    }
                }
            }
            // With no IPv4 address found, nothing is selected and the detector receives no
            // interface from here.
            if (m_interfaceComboBox.Items.Count > 0)
            {
                m_interfaceComboBox.SelectedIndex = 0;
            }
        }

        private void OnInterfaceChanged(object sender, EventArgs e)
        {
            var selected = NetworkInterfaceAndIpAddress.FromHumanReadableString((string)m_interfaceComboBox.SelectedItem);
            // Falls back to IPAddress.Any when no mask was stored for the selected entry.
            IPAddress mask = m_masks.Where(m => m.Key.Name == selected.Name && m.Key.Address.Equals(selected.Address)).Select(m => m.Value).FirstOrDefault() ?? IPAddress.Any;
            m_detector.ChangeNetworkInterface(selected.Address, mask);
            // A running detection is restarted so it works on the new interface; a stopped one
            // uses it at the next start.
            if (m_scanning)
            {
                m_detector.RestartDetection();
            }
        }

        private void OnScanButtonClick(object sender, EventArgs e)
        {
            if (m_scanning)
            {
                m_detector.StopDetection();
                m_actionProgress.Hide();
            }
            else
            {
                m_detector.StartDetection();
                m_actionProgress.SetActionText(m_resourceManager.GetString("Scanning devices"));
                m_actionProgress.Show();
            }
            // The detector is started or stopped first, and the flag is flipped afterwards, so it
            // reflects the new state.
            ShowScanning(!m_scanning);
        }

        private void ShowScanning(bool scanning)
        {
            m_scanning = scanning;
            m_scanButton.Text = m_resourceManager.GetString(scanning ? "Stop" : "Start");
            m_scanButton.ToolTipText = m_resourceManager.GetString(scanning
                ? "Continuous scanning is enabled. Click button to disable."
                : "Continuous scanning is disabled. Click button to enable.");
        }

        private void OnDeviceAdded(Device device)
        {
            m_listViewManager.AddDeviceToListView(device);
            // Subscribed only after the row exists, because OnDeviceChanged replaces the row that
            // holds this device.
            device.DeviceChanged += OnDeviceChanged;
        }

        /// <summary>
        /// A row copies the device's values once, so a changed device gets a new row in its place,
        /// selected and focused as the old one was.
        /// </summary>
        private void OnDeviceChanged(object sender, EventArgs e)
        {
            ListView.ListViewItemCollection items = m_listViewManager.DeviceListView.Items;
            foreach (DeviceListViewItem item in items)
            {
                if (item.GetDevice() == sender)
                {
                    DeviceListViewItem row = new DeviceListViewItem((Device)sender, m_listViewManager.DeviceListView.Font);
                    // The new row starts unselected, so the old row's selection and focus are read
                    // before it is replaced.
                    bool selected = item.Selected, focused = item.Focused;
                    items[item.Index] = row;
                    row.Selected = selected;
                    row.Focused = focused;
                    // The loop stops right after the assignment, so enumeration does not go on
                    // over the changed collection.
                    break;
                }
            }
        }

        private void OnRefreshTimerTick(object sender, EventArgs e)
        {
            // Devices returns a copy, so the loop works on the list as it stood at this tick.
            foreach (Device device in m_deviceList.Devices)
            {
                device.CheckKeepAliveAndRefreshTimerDevice();
            }
        }

        private List<Device> SelectedDevices()
        {
            // Every row in the list view is a DeviceListViewItem, so the cast maps each selected
            // row to its device.
            return m_listViewManager.DeviceListView.SelectedItems.Cast<DeviceListViewItem>().Select(item => item.GetDevice()).ToList();
        }

        /// <summary>
        /// The selected devices, or null after telling the user that none (or, for a single-device
        /// action, not exactly one) is selected.
        /// </summary>
        private List<Device> CheckSelection(bool single)
        {
            List<Device> devices = SelectedDevices();
            // For example, no selection gives the first message; three selected devices with
            // single true give the second; two with single false give null, and the list is
            // returned.
            string problem = devices.Count == 0 ? "No device is selected"
                : single && devices.Count > 1 ? "Selected action is only valid on a single device" : null;
            if (problem != null)
            {
                MessageBox.Show(m_resourceManager.GetString(problem), m_resourceManager.GetString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            return devices;
        }

        private string SelectFolder()
        {
            using (var dialog = new FolderBrowserDialog { Description = m_resourceManager.GetString("Select the directory to store the backup files") })
            {
                // Null on cancel, which the backup and restore handlers treat as stop.
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        private IPAddress SelectedInterfaceAddress()
        {
            // With nothing selected, an empty string is parsed instead of null.
            return NetworkInterfaceAndIpAddress.FromHumanReadableString((string)m_interfaceComboBox.SelectedItem ?? string.Empty).Address;
        }

        private void OnChangeNetworkSettings(object sender, EventArgs e)
        {
            List<Device> devices = CheckSelection(true);
            if (devices == null) return;
            // The dialog receives the chosen interface address, the selected device and a copy of
            // all listed devices.
            using (var form = new ChangeIpAddressForm(new ChangeIpAddressFormUPC(SelectedInterfaceAddress(), devices[0], m_deviceList.Devices)))
            {
                form.ShowDialog(this);
            }
        }

        private void OnChangeName(object sender, EventArgs e)
        {
            List<Device> devices = CheckSelection(true);
            if (devices == null) return;
            new AssignNameToDeviceForm(devices[0]).ShowDialog(this);
        }

        private void OnChangeTimeSettings(object sender, EventArgs e)
        {
            List<Device> devices = CheckSelection(false);
            if (devices == null) return;
            new SetTimeParametersForm(devices).ShowDialog(this);
        }

        private void OnSetCredentials(object sender, EventArgs e)
        {
            List<Device> devices = CheckSelection(false);
            if (devices == null) return;
            // SendToDevice true lets the dialog itself work on every selected device.
            new CredentialsDialog { SendToDevice = true, Devices = devices.ToArray() }.ShowDialog(this);
        }

        private void OnCredentialsUsedForDevice(object sender, EventArgs e)
        {
            List<Device> devices = CheckSelection(false);
            if (devices == null) return;
            // With SendToDevice false the dialog only collects a name and password; they are
            // applied to each selected device's object below, and only after OK.
            var dialog = new CredentialsDialog { SendToDevice = false };
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                devices.ForEach(device => device.UpdateUserPassword(dialog.UserName, dialog.Password));
            }
        }

        private void OnUpgradeFirmware(object sender, EventArgs e)
        {
            List<Device> devices = CheckSelection(false);
            if (devices == null) return;
            // Every device is compared with the first, so a single selected device always passes.
            if (devices.Any(device => device.DeviceType != devices[0].DeviceType))
            {
                MessageBox.Show(m_resourceManager.GetString("Firmware upgrade is not possible for devices of different type. Please select devices of the same type and try again."),
                    m_resourceManager.GetString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            new FirmwareUpgradeForm(devices).ShowDialog(this);
        }

        private void OnBackupSettings(object sender, EventArgs e)
        {
            List<Device> devices = CheckSelection(false);
            // Folder is null both when the selection check failed and when the folder dialog was
            // cancelled, so one test covers both.
            string folder = devices == null ? null : SelectFolder();
            if (folder == null) return;
            // The using block disposes the backup run once Run returns.
            using (IBackupRestoreUpc upc = new BackupSettingsUpc(devices, folder))
            {
                upc.Run();
            }
        }

        private void OnRestoreSettings(object sender, EventArgs e)
        {
            List<Device> devices = CheckSelection(false);
            string folder = devices == null ? null : SelectFolder();
            if (folder == null) return;
            using (IBackupRestoreUpc upc = new RestoreSettingsUpc(devices, folder))
            {
                upc.Run();
            }
        }

        private void OnIdentify(object sender, EventArgs e)
        {
            List<Device> devices = CheckSelection(true);
            if (devices == null) return;
            // Only the Obnenex family's class has an identify request.
            var param = devices[0].GetHttpApi() as ObnenexHttpApiParameter;
            if (param == null)
            {
                MessageBox.Show(m_resourceManager.GetString("Identification of this device is not supported"),
                    string.Format(m_resourceManager.GetString("Identify {0} {1}"), devices[0].IPAddress, devices[0].DeviceName));
                return;
            }
            // Subscribed before the request so the reply cannot be missed; OnIdentifyCompleted
            // unsubscribes itself.
            param.RequestCompleted += OnIdentifyCompleted;
            param.IdentifyDevice(devices[0]);
        }

        private void OnIdentifyCompleted(HttpApiParameter sender)
        {
            sender.RequestCompleted -= OnIdentifyCompleted;
            string message;
            // An OK reply to the capability request gives the no-LED message; any other OK gives
            // success, UNAUTHORIZED a credentials failure, and all other errors an unknown cause.
            if (sender.RequestType == HttpApiParameter.OpType.IDENTIFYCAPABILITYGET && sender.Error == ErrorCode.OK)
                message = m_resourceManager.GetString("This device does not have an identify LED");
            else if (sender.Error == ErrorCode.OK)
                message = m_resourceManager.GetString("Idenfity of device {0} succeeded");
            else if (sender.Error == ErrorCode.UNAUTHORIZED)
                message = m_resourceManager.GetString("Idenfity of device {0} failed: Device credentials are incorrect");
            else
                message = m_resourceManager.GetString("Idenfity of device {0} failed: Cause unknown");
            // The device's IP address fills the {0} in the message; the no-LED text has no
            // placeholder and stays as it is.
            MessageBox.Show(string.Format(message, sender.Target.IPAddress),
                string.Format(m_resourceManager.GetString("Identify {0} {1}"), sender.Target.IPAddress, sender.Target.DeviceName));
        }

        private void OnCapabilities(object sender, EventArgs e)
        {
            List<Device> devices = CheckSelection(false);
            if (devices == null) return;
            var treeView = new DeviceSettingsTreeView(devices.ToArray());
            // The tree view is shown modeless only when PreValidate passes; otherwise it is
            // disposed unshown.
            if (treeView.PreValidate())
            {
                treeView.Show(this);
            }
            else
            {
                treeView.Dispose();
            }
        }

        /// <summary>
        /// Continuous scanning and an import would share the detector, so scanning stops for the
        /// import and resumes when it has finished.
        /// </summary>
        private void OnImportDevices(object sender, EventArgs e)
        {
            // The earlier state is kept so that only a scan that was running is resumed.
            bool wasScanning = m_scanning;
            if (wasScanning)
            {
                // Stopping goes through the button's handler, so the detector, progress display,
                // flag and button all change together.
                OnScanButtonClick(sender, e);
            }
            var upc = new ImportDevicesFormUPC(m_deviceList, m_detector, m_actionProgress);
            upc.ImportFinished += (s, args) =>
            {
                // Resumes only when the user has not started scanning again during the import, so
                // it never toggles a running scan off.
                if (wasScanning && !m_scanning)
                {
                    OnScanButtonClick(s, args);
                }
            };
            new ImportDevicesForm(upc).ShowDialog(this);
        }

        private void OnApplicationSettings(object sender, EventArgs e)
        {
            if (new ApplicationSettingsForm().ShowDialog(this) == DialogResult.OK)
            {
                // The settings are saved only when the dialog returns OK, before a running
                // detection is restarted.
                Properties.Settings.Default.Save();
                if (m_scanning)
                {
                    m_detector.RestartDetection();
                }
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The timer stops first so no tick touches devices while they are being disposed, and
            // detection stops before the list is cleared so no further device is added.
            m_refreshTimer.Stop();
            m_detector.StopDetection();
            m_deviceList.ClearList();
            base.OnFormClosed(e);
        }
    }
}
