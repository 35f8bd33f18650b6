/*
 * Dialog for three autodetect flags in the application settings. The constructor copies each
 * stored flag into its check box, and OK writes all three back and sets DialogResult.OK before
 * closing.
 */
using System;
using System.Windows.Forms;

namespace DordaNex
{
    public partial class ApplicationSettingsForm : Form
    {
        public ApplicationSettingsForm()
        {
            InitializeComponent();

            m_sadpCheckBox.Checked = Properties.Settings.Default.SADP_autodetect;
            m_upnpCheckBox.Checked = Properties.Settings.Default.UPNP_autodetect;
            m_broadcastCheckBox.Checked = Properties.Settings.Default.Binary_autodetect;
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.SADP_autodetect = m_sadpCheckBox.Checked;
            Properties.Settings.Default.UPNP_autodetect = m_upnpCheckBox.Checked;
            Properties.Settings.Default.Binary_autodetect = m_broadcastCheckBox.Checked;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Closes without copying the check boxes back, so the settings keep their earlier values.
        /// </summary>
        private void button_Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
