/*
 * Shows the settings of one or more devices as a single merged tree, keeps only the nodes whose
 * device count matches their parent's, and lets a double-clicked leaf be edited. The owner calls
 * PreValidate before showing the form; it checks the device types and may fill m_bcFdCapabilities
 * from a file. On Shown, each device is asked to FillTree with that dictionary, and
 * FillTreeCompleted counts the replies. When all have answered, DistillTree builds the view, or
 * the collected errors are shown and the form closes. The filter box highlights matching nodes and
 * their ancestors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Obnenex.SA.ArcsDriver.Common;
using System.Diagnostics;

namespace DordaNex
{
    public partial class DeviceSettingsTreeView : Form
    {
        /// <summary>
        /// Marks a line break inside a stored setting. Displayed text is cut at its first
        /// occurrence and MULTILINE_REP is appended, so "a%0Ab" shows as "a...".
        /// </summary>
        public const string MULTILINE_DIV = "%0A";
        public const string MULTILINE_REP = "...";
        /// <summary>
        /// Devices whose trees are merged. The first one is the reference value when nodeSelected
        /// re-reads a setting from several devices.
        /// </summary>
        private Device[] m_devices;
        private WaitCursor m_waitCursor;
        /// <summary>
        /// Counts devices that have reported success or a non-file error. Reaching
        /// m_devices.Count() triggers the final step in FillTreeCompleted.
        /// </summary>
        private int m_ResponseCount;
        private ResourceManager m_resource;
        private MultiDeviceSettingsTreeNode m_treeData;
        /// <summary>
        /// Goes false on the first error report and never returns to true. It decides between
        /// DistillTree and the error digest.
        /// </summary>
        private bool m_multiLoadSuccess = true;
        /// <summary>
        /// Key/value pairs read by LoadOEMCapabilities and handed to every device's FillTree. It
        /// stays empty unless PreValidate loaded the file.
        /// </summary>
        private Dictionary<String, String> m_bcFdCapabilities;
        private DigestMessageBox m_digestMessageBox;
        /// <summary>
        /// Guards Dispose so that a repeated call does nothing and base.Dispose runs once.
        /// </summary>
        private bool m_isDisposed;
        /// <summary>
        /// Starts true, so the first click of the toggle button expands everything.
        /// </summary>
        private bool m_collapsed = true;

        /// <summary>
        /// Only stores the devices, sets the title and subscribes; no device work starts until the
        /// form is shown. devices must not be null, since Count() is called on it.
        /// </summary>
        public DeviceSettingsTreeView(Device[] devices)
        {
            InitializeComponent();
            // Mono lays a tool strip text box out at the width of its text, none at first; the
            // minimum keeps the filter box as wide as its layout says.
            m_filterTextBox.TextBox.MinimumSize = new Size(m_filterTextBox.Width, 0);

            m_bcFdCapabilities = new Dictionary<string, string>();
            // Window titles and the digest caption are looked up in this resource.
            m_resource = new ResourceManager("DordaNex.LocalizationStrings", Assembly.GetExecutingAssembly());

            m_devices = devices;

            m_digestMessageBox = new DigestMessageBox(m_resource.GetString("Loading tree data"));
            m_digestMessageBox.FailBoxIcon = MessageBoxIcon.Error;

            m_multiLoadSuccess = true;

            // A single device gets its address and name in the title. Any other count, zero
            // included, gets the device count.
            if (m_devices.Count() != 1)
            {
                this.Text = String.Format(m_resource.GetString("Settings Tree for {0} devices"), m_devices.Count());
            }
            else
            {
                this.Text = String.Format(m_resource.GetString("Settings Tree {0} {1}"), m_devices[0].IPAddress.ToString(), m_devices[0].DeviceName);
            }

            foreach (Device device in m_devices)
            {
                // One subscription per device. FillTreeCompleted removes it when that device
                // reports, and from every device on a file error.
                device.FillTreeCompleted += FillTreeCompleted;
            }
        }

        /// <summary>
        /// The finalizer leaves the wait cursor alone: it is a UI object, released only on the UI
        /// thread.
        /// </summary>
        ~DeviceSettingsTreeView()
        {
            // With disposing false, Dispose skips both components and the wait cursor and only
            // runs the base cleanup.
            Dispose(false);
        }

        /// <summary>
        /// Ensure that the entire list of devices is suitable for viewing the tree with
        /// </summary>
        /// <returns></returns>
        public bool PreValidate()
        {
            // Devices of any type other than HWaccess and BC_FD set none of these flags.
            bool hasBCFDDevices = false;
            bool hasHwAccessDevices = false;
            bool hasTypelessBCFDDevices = false;

            //ensure that the whole range of devices can use the same tree
            foreach (Device device in m_devices)
            {
                if (device.DeviceType == ArcsDeviceType.HWaccess)
                {
                    hasHwAccessDevices = true;
                }
                else if (device.DeviceType == ArcsDeviceType.BC_FD)
                {
                    hasBCFDDevices = true;
                    if (device.DeviceSettings.WhatAmI == DeviceSettingsTreeNode.NodeType.Empty)
                    {
                        hasTypelessBCFDDevices = true;
                    }
                }
            }

            bool returnResult = true;

            // Mixing BC_FD with HWaccess shows an error. An all-BC_FD set loads the capability
            // file only if some device still has an Empty settings tree.
            if(hasBCFDDevices)
            {
                if (hasHwAccessDevices)
                {
                    ResourceManager resource = new ResourceManager("DordaNex.LocalizationStrings", Assembly.GetExecutingAssembly());
                    string msg = string.Format(resource.GetString("Capability tree can not be viewed for the combination of devices. BC/FD devices are mutually exclusive with other devices."));
                    string capt = resource.GetString("Error");

                    MessageBox.Show(msg, capt, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    returnResult = false;
                }
                else if (hasTypelessBCFDDevices)
                {
                    // A BC_FD device whose settings tree is still Empty needs the capability file
                    // loaded into m_bcFdCapabilities (HWaccess devices ask the device itself).
                    // FillTree later receives that dictionary, so PreValidate has to run before
                    // the form is shown.
                    returnResult = LoadOEMCapabilities();
                }
            }

            // Exactly one of the two kinds must be present. This also gives false when neither is
            // present, as with no devices or only other types. For a mixed set it repeats the
            // false result without a second message. Example: two HWaccess devices give false ^
            // true, so the result stays true.
            if (!(hasBCFDDevices ^ hasHwAccessDevices))
            {
                returnResult = false;
            }

            return returnResult;
        }

        //we need a custom dispose because of the waitcursor.
        protected override void Dispose(bool disposing)
        {
            // The flag turns every call after the first into a no-op.
            if (!m_isDisposed)
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                    components = null;
                }

                // The wait cursor is released only on an explicit dispose, never from the
                // finalizer path.
                if (disposing && (m_waitCursor != null))
                {
                    m_waitCursor.Dispose();
                    m_waitCursor = null;
                }

                base.Dispose(disposing);

                m_isDisposed = true;
            }
        }

        private void DeviceSettingsTreeView_Shown(object sender, EventArgs e)
        {
            // The wait cursor starts here. It is ended by the first FillTreeCompleted report,
            // whatever its result, or by Dispose.
            m_waitCursor = new WaitCursor();
            // m_ResponseCount is still zero here because no FillTree call has been made yet, so
            // the title reads "Loaded 0 of N".
            if (m_devices.Count() != 1)
            {
                this.Text = String.Format(m_resource.GetString("Settings Tree: Loaded {0} of {1} devices"), m_ResponseCount, m_devices.Count());
            }

            // Every device gets the same dictionary. It is still empty when only HWaccess devices
            // passed PreValidate.
            foreach (Device device in m_devices)
            {
                device.FillTree(m_bcFdCapabilities);
            }

            m_filterTextBox.Focus();
        }

        private void FillTreeCompleted(object sender, EventArgs e)
        {
            // Both casts throw for any other sender or argument type, so each device must raise
            // this event as itself with ErrorEventArgs.
            ErrorEventArgs errorArgs = (ErrorEventArgs)e;

            Device callBackSender = (Device)sender;

            //if there was an error filling the tree, we don't want to update the label, and we want to avoid showing the tree
            //(but we still want to wait for all the callbacks to avoid subtle bugs)
            if (errorArgs.Error != ErrorCode.NONE)
            {
                m_multiLoadSuccess = false;

                // A file error closes the window at once, without counting the response, and
                // unsubscribes from every device. Other errors are recorded and still counted, so
                // the final check below runs once every device has answered.
                if (errorArgs.Error == ErrorCode.FILE_ERROR)
                {
                    foreach (Device device in m_devices)
                    {
                        device.FillTreeCompleted -= FillTreeCompleted;
                    }
                    Close();
                    return;
                }

                // Each digest entry is the device address, a colon and the error value.
                m_digestMessageBox.AddErrorMessage(callBackSender.IPAddress.ToString() + ": " + errorArgs.Error);
            }

            // Unsubscribing after the first report makes each device count once. m_ResponseCount
            // reaches the total only after one report per device.
            callBackSender.FillTreeCompleted -= FillTreeCompleted;

            m_ResponseCount++;

            // With several devices the title tracks progress, for example "Loaded 2 of 3 devices",
            // and returns to the plain count when the last one reports.
            if (m_devices.Count() != 1)
            {
                if (m_ResponseCount == m_devices.Count())
                {
                    this.Text = String.Format(m_resource.GetString("Settings Tree for {0} devices"), m_devices.Count());
                }
                else
                {
                    this.Text = String.Format(m_resource.GetString("Settings Tree: Loaded {0} of {1} devices"), m_ResponseCount, m_devices.Count());
                }
            }

            // Ends the wait cursor on the first report rather than the last; later reports find it
            // null.
            if (m_waitCursor != null)
            {
                m_waitCursor.Dispose();
                m_waitCursor = null;
            }

            // Runs once, on the report that brings the count to the total. Example: with three
            // devices where the second reports a non-file error, the count still reaches 3.
            // m_multiLoadSuccess is then false, so the digest is shown and the form closes without
            // a tree.
            if (m_ResponseCount == m_devices.Count())
            {
                if (m_multiLoadSuccess)
                {
                    DistillTree();
                }
                else
                {
                    m_digestMessageBox.ShowDialog();
                    Close();
                }
            }
        }

        private void DistillTree()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // A fresh root receives each device's settings tree in turn. The merged nodes carry
            // the DevicesCount used below to filter.
            m_treeData = new MultiDeviceSettingsTreeNode();
            foreach (Device device in m_devices)
            {
                m_treeData.MergeData(device.DeviceSettings);
            }

            stopwatch.Stop();
            stopwatch.Reset();
            stopwatch.Start();

            // Clearing happens before BeginUpdate; every addition after it is batched until
            // EndUpdate.
            m_devSetTreeView.Nodes.Clear();
            m_devSetTreeView.BeginUpdate();
            m_devSetTreeView.ShowNodeToolTips = true;
            for (int i = 0; i < m_treeData.Children.Count; i++)
            {
                MultiDeviceSettingsTreeNode currentNode = m_treeData.Children[i];
                // A top-level node is shown only when its DevicesCount equals the root's.
                // AddChildNodes applies the same test against each parent.
                if (m_treeData.DevicesCount == currentNode.DevicesCount)
                {
                    TreeNode viewNode = m_devSetTreeView.Nodes.Add(currentNode.NodeName);
                    AddChildNodes(ref currentNode, viewNode);
                }
            }
            m_devSetTreeView.EndUpdate();
            m_devSetTreeView.Refresh();

            // Attached only after the tree exists. DistillTree runs only on the last report, so
            // the handler is attached once.
            m_devSetTreeView.DoubleClick += nodeSelected;

            stopwatch.Stop();
        }

        /// <summary>
        /// Returns the index of the first MULTILINE_DIV in value, or 0 when value is null or has
        /// none. A value that begins with the divider also yields 0, so callers show it whole.
        /// Example: "ab%0Acd" gives 2.
        /// </summary>
        private int ParseOnMultiline(string value)
        {
            Regex regEx = new Regex(MULTILINE_DIV);
            int startIndex = 0;
            if (value != null)
            {
                if (regEx.IsMatch(value))
                {
                    startIndex = regEx.Match(value).Index;
                }
            }
            return startIndex;
        }

        /// <summary>
        /// Recursively copies srcNode's children into viewNode, keeping only children whose
        /// DevicesCount equals srcNode's. Branches recurse. Every other node becomes a leaf with
        /// value text, a capability tooltip and a Tag holding the merged node that nodeSelected
        /// edits. Branch view nodes get no Tag, which is how nodeSelected ignores them.
        /// </summary>
        private void AddChildNodes(ref MultiDeviceSettingsTreeNode srcNode, TreeNode viewNode)
        {
            int startIndex;

            for (int i = 0; i < srcNode.Children.Count; i++)
            {
                MultiDeviceSettingsTreeNode currentNode = srcNode.Children[i];
                if (currentNode.DevicesCount == srcNode.DevicesCount)
                {
                    TreeNode newViewNode = viewNode.Nodes.Add(currentNode.NodeName);

                    if (currentNode.WhatAmI == DeviceSettingsTreeNode.NodeType.Branch)
                    {
                        AddChildNodes(ref currentNode, newViewNode);
                    }
                    else
                    {
                        // Leaf text is "name = value unit". Example: Gain with setting "12%0A3"
                        // and unit dB has startIndex 2, so it shows "Gain = 12... dB".
                        StringBuilder build = new StringBuilder(currentNode.NodeName);

                        build.Append(" = ");

                        if ((startIndex = ParseOnMultiline(currentNode.Setting)) != 0)
                        {
                            build.Append(currentNode.Setting, 0, startIndex);
                            build.Append(MULTILINE_REP);
                        }
                        else
                        {
                            build.Append(currentNode.Setting);
                        }

                        if (currentNode.Capabilities.Unit != "")
                        {
                            build.Append(" ");
                            build.Append(currentNode.Capabilities.Unit);
                        }

                        newViewNode.Text = build.ToString();

                        // The same builder is reused for the tooltip: type first, then
                        // type-specific limits, then the access levels, one per line.
                        build.Clear();
                        build.Append("Type = ");
                        build.Append(currentNode.Capabilities.Type);
                        build.Append("\r\n");
                        // Only Enum, Int, Real and String add limits. Any other type shows just
                        // its type and access lines.
                        if (currentNode.Capabilities.Type == DeviceSettingsTreeNode.LeafType.Enum)
                        {
                            build.Append("Enum vals = \r\n");
                            foreach (String enumVal in currentNode.Capabilities.EnumList)
                            {
                                build.Append("\t");
                                build.Append(enumVal);
                                build.Append("\r\n");
                            }
                        }
                        else if (currentNode.Capabilities.Type == DeviceSettingsTreeNode.LeafType.Int)
                        {
                            build.Append("Min Range = ");
                            build.Append(currentNode.Capabilities.MinRange);
                            build.Append("\r\n");
                            build.Append("Max Range = ");
                            build.Append(currentNode.Capabilities.MaxRange);
                            build.Append("\r\n");
                            build.Append("Radix = ");
                            build.Append(currentNode.Capabilities.Radix);
                            build.Append("\r\n");
                        }
                        else if (currentNode.Capabilities.Type == DeviceSettingsTreeNode.LeafType.Real)
                        {
                            build.Append("Min Range = ");
                            build.Append(currentNode.Capabilities.RMinRange);
                            build.Append("\r\n");
                            build.Append("Max Range = ");
                            build.Append(currentNode.Capabilities.RMaxRange);
                            build.Append("\r\n");
                        }
                        else if (currentNode.Capabilities.Type == DeviceSettingsTreeNode.LeafType.String)
                        {
                            build.Append("Min Length = ");
                            build.Append(currentNode.Capabilities.MinLength);
                            build.Append("\r\n");
                            build.Append("Max Length= ");
                            build.Append(currentNode.Capabilities.MaxLength);
                            build.Append("\r\n");
                        }
                        build.Append("Access = ");
                        build.Append(currentNode.Capabilities.Access);
                        build.Append("\r\n");
                        build.Append("Write Access level = ");
                        build.Append(currentNode.Capabilities.WriteAccessLevel);
                        build.Append("\r\n");
                        build.Append("Read Access level = ");
                        build.Append(currentNode.Capabilities.ReadAccessLevel);
                        build.Append("\r\n");

                        newViewNode.ToolTipText = build.ToString();

                        // Colour is set only for NodeType.Leaf. Empty access is grey and
                        // write-only is dark red; other access kinds keep the default colour.
                        if (currentNode.WhatAmI == DeviceSettingsTreeNode.NodeType.Leaf)
                        {
                            if (currentNode.Capabilities.Access == DeviceSettingsTreeNode.LeafAccess.Empty)
                            {
                                newViewNode.ForeColor = Color.Gray;
                            }
                            else if (currentNode.Capabilities.Access == DeviceSettingsTreeNode.LeafAccess.W_O)
                            {
                                newViewNode.ForeColor = Color.DarkRed;
                            }
                        }

                        newViewNode.Tag = currentNode;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the set dialog for the selected leaf, then rewrites that node's text from the
        /// devices' current values. Nodes without a Tag, such as branches, and leaves with Empty
        /// access do nothing.
        /// </summary>
        private void nodeSelected(object sender, EventArgs e)
        {
            DeviceSettingsTreeNode settingSelected = null;
            if (m_devSetTreeView.SelectedNode != null)
            {
                settingSelected = (DeviceSettingsTreeNode)m_devSetTreeView.SelectedNode.Tag;
            }

            if (settingSelected != null)
            {
                if (settingSelected.Capabilities.Access != DeviceSettingsTreeNode.LeafAccess.Empty)
                {
                    // Only R_W counts as readable. A write-only setting is stored and shown as an
                    // empty value after the dialog closes.
                    bool readable = settingSelected.Capabilities.Access == DeviceSettingsTreeNode.LeafAccess.R_W;
                    using (DeviceSettingsSetDialog dialog = new DeviceSettingsSetDialog())
                    {
                        // Each leaf type picks the FillDialog overload that takes its own limits.
                        // The dialog is given every device. A type outside these four shows no
                        // dialog but is still re-read below.
                        switch (settingSelected.Capabilities.Type)
                        {
                            case DeviceSettingsTreeNode.LeafType.Enum:
                                {
                                    dialog.FillDialog(settingSelected.Capabilities.EnumList, settingSelected.NodeName, settingSelected.Setting, readable);
                                    dialog.TreeKey = settingSelected.TreeKey;
                                    dialog.Devices = m_devices;

                                    dialog.ShowDialog();
                                    break;
                                }
                            case DeviceSettingsTreeNode.LeafType.Int:
                                {
                                    dialog.FillDialog(settingSelected.NodeName, settingSelected.Setting, settingSelected.Capabilities.Unit, settingSelected.Capabilities.MinRange, settingSelected.Capabilities.MaxRange, readable);
                                    dialog.TreeKey = settingSelected.TreeKey;
                                    dialog.Devices = m_devices;

                                    dialog.ShowDialog();
                                    break;
                                }
                            case DeviceSettingsTreeNode.LeafType.Real:
                                {
                                    dialog.FillDialog(settingSelected.NodeName, settingSelected.Setting, settingSelected.Capabilities.Unit, settingSelected.Capabilities.RMinRange, settingSelected.Capabilities.RMaxRange, readable);
                                    dialog.TreeKey = settingSelected.TreeKey;
                                    dialog.Devices = m_devices;

                                    dialog.ShowDialog();
                                    break;
                                }
                            case DeviceSettingsTreeNode.LeafType.String:
                                {
                                    dialog.FillDialog(settingSelected.NodeName, settingSelected.Setting, settingSelected.Capabilities.MinLength, settingSelected.Capabilities.MaxLength, readable);
                                    dialog.TreeKey = settingSelected.TreeKey;
                                    dialog.Devices = m_devices;

                                    dialog.ShowDialog();
                                    break;
                                }
                        }
                    }

                    //re-read the setting in case the set changed it (through error limiting)
                    string settingValue = "";
                    if (readable)
                    {
                        if (m_devices.Count() == 1) //easy if there's 1 device
                        {
                            settingValue = m_devices[0].DeviceSettings.GetLeafSetting(settingSelected.TreeKey);
                        }
                        else //otherwise we have to look for any discrepancies
                        {
                            // Any later device whose value differs from the running value blanks
                            // the result, and it stays blank. Example: values 5, 5, 7 give "".
                            settingValue = m_devices[0].DeviceSettings.GetLeafSetting(settingSelected.TreeKey);
                            for (int i = 1; i < m_devices.Count(); i++)
                            {
                                if (settingValue != m_devices[i].DeviceSettings.GetLeafSetting(settingSelected.TreeKey))
                                {
                                    settingValue = "";
                                }
                            }
                        }
                    }
                    // Line breaks are stored as MULTILINE_DIV so that ParseOnMultiline can cut the
                    // displayed text, as in AddChildNodes.
                    settingSelected.Setting = settingValue.Replace(Environment.NewLine, MULTILINE_DIV);

                    int startIndex;
                    // Rebuilds the node text the same way AddChildNodes does. The tooltip keeps
                    // the text built at load time.
                    StringBuilder build = new StringBuilder(settingSelected.NodeName);
                    build.Append(" = ");

                    if ((startIndex = ParseOnMultiline(settingSelected.Setting)) != 0)
                    {
                        build.Append(settingSelected.Setting, 0, startIndex);
                        build.Append(MULTILINE_REP);
                    }
                    else
                    {
                        build.Append(settingSelected.Setting);
                    }

                    if (settingSelected.Capabilities.Unit != "")
                    {
                        build.Append(" ");
                        build.Append(settingSelected.Capabilities.Unit);
                    }

                    m_devSetTreeView.SelectedNode.Text = build.ToString();

                }
            }
        }

        private void toggleCollapseButton_Click(object sender, EventArgs e)
        {
            m_devSetTreeView.BeginUpdate();
            // BeginUpdate and EndUpdate batch the redraw of the whole expand or collapse.
            if (m_collapsed)
            {
                m_devSetTreeView.ExpandAll();
                m_collapsed = false;
            }
            else
            {
                m_devSetTreeView.CollapseAll();
                m_collapsed = true;
            }
            m_devSetTreeView.EndUpdate();
        }

        /// <summary>
        /// Every text change first clears all highlights, so only the current text is ever
        /// highlighted. An empty box just restores the white background.
        /// </summary>
        private void filterTextBox_TextChanged(object sender, EventArgs e)
        {
            ClearBackColor();
            if (m_filterTextBox.Text != "")
            {
                m_filterTextBox.BackColor = Color.SandyBrown;
                FindByText();
            }
            else
            {
                m_filterTextBox.BackColor = Color.White;
            }
        }

        private void FindByText()
        {
            TreeNodeCollection nodes = m_devSetTreeView.Nodes;
            // Smart case: a filter with no capitals matches regardless of case, otherwise case
            // must match exactly. Example: "gain" finds "Gain = 3", but "Gain" does not find
            // "gain".
            bool onlyLower = m_filterTextBox.Text == m_filterTextBox.Text.ToLower();
            foreach (TreeNode n in nodes)
            {
                // Top-level nodes have no parent, so only the node itself is highlighted. Its
                // children are searched whether or not it matched.
                if (SmartCaseSearch(onlyLower, n.Text))
                {
                    n.BackColor = Color.SandyBrown;
                }
                FindRecursive(onlyLower, n);
            }
        }

        private void FindRecursive(bool isOnlyLower, TreeNode treeNode)
        {
            foreach (TreeNode tn in treeNode.Nodes)
            {
                // A match highlights the node and each ancestor up to the root, so a match inside
                // a collapsed branch shows through its parents.
                if (SmartCaseSearch(isOnlyLower, tn.Text))
                {
                    tn.BackColor = Color.SandyBrown;
                    TreeNode parentTn = tn.Parent;
                    while (parentTn != null)
                    {
                        parentTn.BackColor = Color.SandyBrown;
                        parentTn = parentTn.Parent;
                    }
                }
                FindRecursive(isOnlyLower, tn);
            }
        }

        /// <summary>
        /// Leaf text includes the value and unit, so values are searched as well as names. In the
        /// lower-case case only the haystack needs lowering, because the filter already is lower
        /// case.
        /// </summary>
        private bool SmartCaseSearch(bool onlyLower, string Haystack)
        {
            bool results = false;
            if (onlyLower)
            {
                if (Haystack.ToLower().Contains(m_filterTextBox.Text))
                {
                    results = true;
                }
            }
            else
            {
                if (Haystack.Contains(m_filterTextBox.Text))
                {
                    results = true;
                }
            }
            return results;
        }

        private void ClearBackColor()
        {
            // Resets every node to white, walking the tree the same way FindByText does.
            TreeNodeCollection nodes = m_devSetTreeView.Nodes;
            foreach (TreeNode n in nodes)
            {
                n.BackColor = Color.White;
                ClearRecursive(n);
            }
        }

        private void ClearRecursive(TreeNode treeNode)
        {
            foreach (TreeNode tn in treeNode.Nodes)
            {
                tn.BackColor = Color.White;
                ClearRecursive(tn);
            }

        }

        /// <summary>
        /// Reads BC_FD_capabilities.txt from the startup folder. Each trimmed, non-blank line is
        /// split by HttpApi.MakeKeyPairVars on a space into a pair added to m_bcFdCapabilities. Any
        /// exception, such as a missing file or a duplicate key from Dictionary.Add, shows an error
        /// and returns false, which fails PreValidate. Pairs added before the failure stay in the
        /// dictionary.
        /// </summary>
        private bool LoadOEMCapabilities()
        {
            bool results = false;
            try
            {
                string[] capabilityText = System.IO.File.ReadAllLines(System.IO.Path.Combine(Application.StartupPath, "BC_FD_capabilities.txt"));
                foreach (String line in capabilityText)
                {
                    string trimmedLine = line.Trim();
                    if (!(trimmedLine.Equals("")))
                    {
                        KeyValuePair<String, String> pair = HttpApi.MakeKeyPairVars(trimmedLine, ' ');

                        m_bcFdCapabilities.Add(pair.Key, pair.Value);
                    }
                }
                results = true;
            }
            catch (Exception ex)
            {
                ResourceManager resource = new ResourceManager("DordaNex.LocalizationStrings", Assembly.GetExecutingAssembly());

                string msg = String.Format(resource.GetString("Error parsing the BC_FD capabilities. OS Reported : {0}"), ex.Message);
                string capt = resource.GetString("Error");

                MessageBox.Show(msg, capt, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return results;
        }
    }
}
