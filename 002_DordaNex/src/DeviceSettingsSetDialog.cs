using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace DordaNex
{
    /// <summary>
    /// Dialog that changes one setting of the settings tree (TreeKey) in every device of Devices:
    /// a list of the allowed values for an enumeration, else a text box checked against the bounds.
    /// </summary>
    public class DeviceSettingsSetDialog : Form
    {
        private readonly ResourceManager m_resourceManager = new ResourceManager("DordaNex.LocalizationStrings", Assembly.GetExecutingAssembly());
        private readonly Label m_nameLabel = new Label();
        private readonly ComboBox m_valueComboBox = new ComboBox();
        private readonly TextBox m_valueTextBox = new TextBox();
        private readonly Button m_okButton = new Button();
        private readonly Button m_cancelButton = new Button();
        private Func<string, string> m_check = value => null;
        private DigestMessageBox m_digest;
        private string m_value;
        private int m_devicesDone;

        public string TreeKey { get; set; }

        public Device[] Devices { get; set; }

        public DeviceSettingsSetDialog()
        {
            Text = m_resourceManager.GetString("Change setting for device");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(360, 110);
            m_nameLabel.SetBounds(12, 12, 336, 20);
            m_valueComboBox.SetBounds(12, 38, 336, 21);
            m_valueComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_valueTextBox.SetBounds(12, 38, 336, 21);
            m_okButton.SetBounds(192, 74, 75, 25);
            m_okButton.Text = "OK";
            m_okButton.Click += OnOkButtonClick;
            m_cancelButton.SetBounds(273, 74, 75, 25);
            m_cancelButton.Text = "Cancel";
            m_cancelButton.DialogResult = DialogResult.Cancel;
            AcceptButton = m_okButton;
            CancelButton = m_cancelButton;
            Controls.AddRange(new Control[] { m_nameLabel, m_valueComboBox, m_valueTextBox, m_okButton, m_cancelButton });
        }

        public void FillDialog(List<string> enumValues, string name, string setting, bool readable)
        {
            ShowName(name, null);
            m_valueTextBox.Visible = false;
            m_valueComboBox.Items.AddRange(enumValues.ToArray());
            m_valueComboBox.SelectedItem = readable ? setting : null;
        }

        public void FillDialog(string name, string setting, string unit, long min, long max, bool readable)
        {
            ShowText(name, unit, setting, readable);
            m_check = value =>
            {
                long number;
                if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    return m_resourceManager.GetString("Invalid syntax");
                return number < min || number > max ? string.Format(m_resourceManager.GetString("Value exceeding bounds minimum: {0} maximum: {1}"), min, max) : null;
            };
        }

        public void FillDialog(string name, string setting, string unit, double min, double max, bool readable)
        {
            ShowText(name, unit, setting, readable);
            m_check = value =>
            {
                double number;
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    return m_resourceManager.GetString("Invalid syntax");
                return number < min || number > max ? string.Format(m_resourceManager.GetString("Value exceeding bounds minimum: {0} maximum: {1}"), min, max) : null;
            };
        }

        public void FillDialog(string name, string setting, int minLength, int maxLength, bool readable)
        {
            ShowText(name, null, setting, readable);
            m_check = value => value.Length < minLength || value.Length > maxLength
                ? string.Format(m_resourceManager.GetString("String exceeding bounds minimum length: {0} maximum length: {1}"), minLength, maxLength)
                : null;
        }

        private void ShowName(string name, string unit)
        {
            m_nameLabel.Text = string.IsNullOrEmpty(unit) ? name : string.Format("{0} ({1})", name, unit);
        }

        private void ShowText(string name, string unit, string setting, bool readable)
        {
            ShowName(name, unit);
            m_valueComboBox.Visible = false;
            m_valueTextBox.Text = readable ? setting : string.Empty;
        }

        /// <summary>
        /// Sends the value to every device; the dialog closes when all have answered.
        /// </summary>
        private void OnOkButtonClick(object sender, EventArgs e)
        {
            m_value = m_valueComboBox.Visible ? Convert.ToString(m_valueComboBox.SelectedItem) : m_valueTextBox.Text;
            string problem = m_check(m_value);
            if (problem != null)
            {
                MessageBox.Show(problem, m_resourceManager.GetString("Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            m_okButton.Enabled = false;
            m_cancelButton.Enabled = false;
            m_digest = new DigestMessageBox(m_resourceManager.GetString("An error occured."));
            m_devicesDone = 0;
            foreach (Device device in Devices)
            {
                HttpApiParameter param = device.GetHttpApi();
                param.RequestCompleted += OnSetTreeElementCompleted;
                param.SetTreeElement(device, TreeKey, m_value);
            }
        }

        private void OnSetTreeElementCompleted(HttpApiParameter sender)
        {
            if (sender.RequestType != HttpApiParameter.OpType.TREEKEYSET)
            {
                return;
            }
            sender.RequestCompleted -= OnSetTreeElementCompleted;
            if (sender.Error == ErrorCode.OK)
            {
                sender.Target.UpdateTreeSetting(TreeKey, m_value);
            }
            else
            {
                m_digest.AddErrorMessage(string.Format("{0}: {1}", sender.Target.IPAddress, sender.Error));
            }
            m_devicesDone++;
            Text = string.Format(m_resourceManager.GetString("Change setting for device {0} of {1}"), m_devicesDone, Devices.Length);
            if (m_devicesDone == Devices.Length)
            {
                if (m_digest.hasErrors)
                {
                    m_digest.ShowDialog();
                }
                DialogResult = DialogResult.OK;
            }
        }
    }
}
