using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace DordaNex
{
    /// <summary>
    /// Lets the user enter one new value for a leaf of the settings tree and sends it to every
    /// device of the tree. A value outside the leaf's bounds is refused before anything is sent.
    /// The dialog closes once every device has replied, so the tree view can re-read the setting
    /// from the devices' local trees afterwards.
    /// </summary>
    public class DeviceSettingsSetDialog : Form
    {
        /// <summary>
        /// The kind of leaf, chosen by the FillDialog overload the tree view calls.
        /// </summary>
        private enum ValueKind
        {
            Enum,
            Int,
            Real,
            String
        }

        private ValueKind m_valueKind;
        private long m_minRange;
        private long m_maxRange;
        private double m_realMinRange;
        private double m_realMaxRange;
        private int m_minLength;
        private int m_maxLength;

        private string m_treeKey;
        private Device[] m_devices;
        private string m_newValue;
        private int m_requestsSent;
        private int m_requestsReceived;
        private DigestMessageBox m_digestMessageBox;
        private readonly ResourceManager m_resource = new ResourceManager("DordaNex.LocalizationStrings", Assembly.GetExecutingAssembly());

        private System.ComponentModel.IContainer components = null;
        private Label m_nameLabel;
        private TextBox m_valueTextBox;
        private ComboBox m_valueComboBox;
        private Label m_unitLabel;
        private Button m_okButton;
        private Button m_cancelButton;

        public DeviceSettingsSetDialog()
        {
            InitializeComponent();
            Text = m_resource.GetString("Change setting for device");
            m_digestMessageBox = new DigestMessageBox(Properties.Resources.DeviceSettingsSent);
        }

        /// <summary>
        /// The dotted key of the leaf, as the devices' SetTreeElement and UpdateTreeSetting take it.
        /// </summary>
        public string TreeKey
        {
            set { m_treeKey = value; }
        }

        /// <summary>
        /// The devices that all get the new value.
        /// </summary>
        public Device[] Devices
        {
            set { m_devices = value; }
        }

        /// <summary>
        /// An enumerated leaf: the value is picked from the list. The current setting is selected
        /// only when the leaf is readable and the setting is one of the list.
        /// </summary>
        public void FillDialog(List<string> enumValues, string name, string setting, bool readable)
        {
            m_valueKind = ValueKind.Enum;
            FillName(name, "");

            m_valueTextBox.Visible = false;
            m_valueComboBox.Visible = true;
            if (enumValues != null)
            {
                m_valueComboBox.Items.AddRange(enumValues.ToArray());
            }
            if (readable && m_valueComboBox.Items.Contains(setting))
            {
                m_valueComboBox.SelectedItem = setting;
            }
        }

        /// <summary>
        /// An integer leaf: a whole number from min to max, both included.
        /// </summary>
        public void FillDialog(string name, string setting, string unit, long min, long max, bool readable)
        {
            m_valueKind = ValueKind.Int;
            m_minRange = min;
            m_maxRange = max;
            FillName(name, unit);
            FillSetting(setting, readable);
        }

        /// <summary>
        /// A real leaf: a number with a '.' as decimal separator, from min to max, both included.
        /// </summary>
        public void FillDialog(string name, string setting, string unit, double min, double max, bool readable)
        {
            m_valueKind = ValueKind.Real;
            m_realMinRange = min;
            m_realMaxRange = max;
            FillName(name, unit);
            FillSetting(setting, readable);
        }

        /// <summary>
        /// A string leaf: a text of minLength to maxLength characters, both included.
        /// </summary>
        public void FillDialog(string name, string setting, int minLength, int maxLength, bool readable)
        {
            m_valueKind = ValueKind.String;
            m_minLength = minLength;
            m_maxLength = maxLength;
            FillName(name, "");
            FillSetting(setting, readable);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void FillName(string name, string unit)
        {
            m_nameLabel.Text = name;
            m_unitLabel.Text = unit;
        }

        private void FillSetting(string setting, bool readable)
        {
            // A write-only leaf has no known value, so the box starts empty.
            m_valueTextBox.Text = readable ? setting : "";
        }

        /// <summary>
        /// Checks the entered value against the leaf's type and bounds. On a refusal the user is
        /// told why, and false is returned.
        /// </summary>
        private bool TryGetValue(out string value)
        {
            string message = null;
            value = m_valueTextBox.Text;

            switch (m_valueKind)
            {
                case ValueKind.Enum:
                    // With nothing picked there is nothing to send.
                    value = m_valueComboBox.SelectedItem as string;
                    return value != null;

                case ValueKind.Int:
                    long number;
                    if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    {
                        message = m_resource.GetString("Invalid syntax");
                    }
                    else if (number < m_minRange || number > m_maxRange)
                    {
                        message = string.Format(m_resource.GetString("Value exceeding bounds minimum: {0} maximum: {1}"), m_minRange, m_maxRange);
                    }
                    break;

                case ValueKind.Real:
                    double real;
                    if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
                    {
                        message = m_resource.GetString("Invalid syntax");
                    }
                    else if (real < m_realMinRange || real > m_realMaxRange)
                    {
                        message = string.Format(m_resource.GetString("Value exceeding bounds minimum: {0} maximum: {1}"), m_realMinRange, m_realMaxRange);
                    }
                    break;

                case ValueKind.String:
                    if (value.Length < m_minLength || value.Length > m_maxLength)
                    {
                        message = string.Format(m_resource.GetString("String exceeding bounds minimum length: {0} maximum length: {1}"), m_minLength, m_maxLength);
                    }
                    break;
            }

            if (message != null)
            {
                MessageBox.Show(message, m_resource.GetString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        private void OnOkButtonClick(object sender, EventArgs e)
        {
            string value;
            if (!TryGetValue(out value))
            {
                return;
            }

            m_newValue = value;
            SetEnableFields(false);

            // Counted before anything is sent, so a reply that arrives while the loop still runs
            // cannot match an incomplete total.
            m_requestsSent = m_devices.Length;
            m_requestsReceived = 0;
            foreach (Device device in m_devices)
            {
                HttpApiParameter http = device.GetHttpApi();
                http.RequestCompleted += new HttpApiParameter.RequestCompletedDelegate(OnRequestCompleted);
                http.SetTreeElement(device, m_treeKey, m_newValue);
            }
        }

        private void OnCancelButtonClick(object sender, EventArgs e)
        {
            Close();
        }

        private void OnRequestCompleted(HttpApiParameter sender)
        {
            // Each request object reports once, so its handler is detached here.
            sender.RequestCompleted -= new HttpApiParameter.RequestCompletedDelegate(OnRequestCompleted);

            if ((sender.Error != ErrorCode.NOT_REACHABLE) &&
                (sender.Error != ErrorCode.NOT_IMPLEMENTED) &&
                (sender.Error != ErrorCode.INCOMPATIBLE_DEVICE))
            {
                sender.Target.Status_ipError = false;

                // Device could be in the middle of a software upgrade
                if (sender.Error != ErrorCode.SERVICE_UNAVAILABLE)
                {
                    sender.Target.ClearMissingTrigger();
                }
            }

            if (sender.Error == ErrorCode.OK)
            {
                // The local tree is what the tree view shows once the dialog has closed.
                sender.Target.UpdateTreeSetting(m_treeKey, m_newValue);
            }
            else
            {
                m_digestMessageBox.AddErrorMessage(sender.Target.IPAddress.ToString() + ": " + sender.Error);
            }

            ++m_requestsReceived;
            Text = string.Format(m_resource.GetString("Change setting for device {0} of {1}"), m_requestsReceived, m_requestsSent);

            if (m_requestsReceived == m_requestsSent)
            {
                m_digestMessageBox.ShowDialog();
                m_digestMessageBox.Clear();
                Close();
            }
        }

        private void SetEnableFields(bool enabled)
        {
            m_valueTextBox.Enabled = enabled;
            m_valueComboBox.Enabled = enabled;
            m_okButton.Enabled = enabled;
            m_cancelButton.Enabled = enabled;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The text box is shown for numbers and strings, the combo box for enumerated leaves.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_nameLabel = new System.Windows.Forms.Label();
            this.m_valueTextBox = new System.Windows.Forms.TextBox();
            this.m_valueComboBox = new System.Windows.Forms.ComboBox();
            this.m_unitLabel = new System.Windows.Forms.Label();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_nameLabel
            // 
            this.m_nameLabel.AutoSize = true;
            this.m_nameLabel.Location = new System.Drawing.Point(12, 12);
            this.m_nameLabel.Name = "m_nameLabel";
            this.m_nameLabel.TabIndex = 4;
            // 
            // m_valueTextBox
            // 
            this.m_valueTextBox.Location = new System.Drawing.Point(12, 32);
            this.m_valueTextBox.Name = "m_valueTextBox";
            this.m_valueTextBox.Size = new System.Drawing.Size(240, 20);
            this.m_valueTextBox.TabIndex = 0;
            // 
            // m_valueComboBox
            // 
            this.m_valueComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_valueComboBox.Location = new System.Drawing.Point(12, 32);
            this.m_valueComboBox.Name = "m_valueComboBox";
            this.m_valueComboBox.Size = new System.Drawing.Size(240, 21);
            this.m_valueComboBox.TabIndex = 1;
            this.m_valueComboBox.Visible = false;
            // 
            // m_unitLabel
            // 
            this.m_unitLabel.AutoSize = true;
            this.m_unitLabel.Location = new System.Drawing.Point(258, 35);
            this.m_unitLabel.Name = "m_unitLabel";
            this.m_unitLabel.TabIndex = 5;
            // 
            // m_okButton
            // 
            this.m_okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_okButton.Location = new System.Drawing.Point(156, 68);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(75, 23);
            this.m_okButton.TabIndex = 2;
            this.m_okButton.Text = "OK";
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Click += new System.EventHandler(this.OnOkButtonClick);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_cancelButton.Location = new System.Drawing.Point(237, 68);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_cancelButton.TabIndex = 3;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            this.m_cancelButton.Click += new System.EventHandler(this.OnCancelButtonClick);
            // 
            // DeviceSettingsSetDialog
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(324, 103);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_unitLabel);
            this.Controls.Add(this.m_valueComboBox);
            this.Controls.Add(this.m_valueTextBox);
            this.Controls.Add(this.m_nameLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeviceSettingsSetDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
