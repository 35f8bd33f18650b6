/*
 * Lets the user post saved settings files to a list of devices and waits for every reply before
 * closing. Clicking OK walks the devices and starts a post for each OBNENEX or OEM device whose
 * file exists, with RestoreLoaded subscribed to that post's completion. RestoreLoaded counts the
 * replies, adds failures to the digest box and updates the title. Once the reply count matches the
 * post count and posting has finished, it shows the digest and closes the form. Cancel sets a flag
 * that the OK loop checks, then closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obnenex.SA.ArcsDriver.Common;

namespace DordaNex
{
    /// <summary>
    /// The purpose of this class is to let the users sent the information of the 
    /// restored settings to the restored device.
    /// </summary>
    public class RestoreForm : Form
    {
        private IContainer components = null;
        private Button m_restoreOkButton;
        private Button m_restoreCancelButton;
        private ProgressBar m_progressBar;
        private List<Device> m_deviceList;
        private string m_sourceDir;
        /// <summary>
        /// Counts the replies handled so far and is compared against m_deviceRestoreTotal.
        /// </summary>
        private int m_deviceRestoreCount;
        /// <summary>
        /// Counts the posts started, so it grows only while the OK loop runs.
        /// </summary>
        private int m_deviceRestoreTotal;
        /// <summary>
        /// Stays false until the loop ends, so an early reply cannot close the form while later
        /// devices are still uncounted. For example, with one post started and already answered,
        /// the count 1 equals the total 1 before the second device has been added.
        /// </summary>
        private bool m_allPosted;
        private bool m_cancelled;
        private DigestMessageBox m_digestMessageBox;
        private System.Resources.ResourceManager m_resource;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(RestoreForm));
            this.m_restoreOkButton = new Button();
            this.m_restoreCancelButton = new Button();
            this.m_progressBar = new ProgressBar();
            this.SuspendLayout();
            //
            // m_restoreOkButton
            //
            this.m_restoreOkButton.BackColor = SystemColors.Control;
            resources.ApplyResources(this.m_restoreOkButton, "m_restoreOkButton");
            this.m_restoreOkButton.Name = "m_restoreOkButton";
            this.m_restoreOkButton.UseVisualStyleBackColor = false;
            this.m_restoreOkButton.Click += new System.EventHandler(this.m_restoreOkButton_Click);
            //
            // m_restoreCancelButton
            //
            this.m_restoreCancelButton.BackColor = SystemColors.Control;
            resources.ApplyResources(this.m_restoreCancelButton, "m_restoreCancelButton");
            this.m_restoreCancelButton.Name = "m_restoreCancelButton";
            this.m_restoreCancelButton.UseVisualStyleBackColor = false;
            this.m_restoreCancelButton.Click += new System.EventHandler(this.m_restoreCancelButton_Click);
            //
            // m_progressBar
            //
            resources.ApplyResources(this.m_progressBar, "m_progressBar");
            this.m_progressBar.Name = "m_progressBar";
            //
            // RestoreForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.m_progressBar);
            this.Controls.Add(this.m_restoreCancelButton);
            this.Controls.Add(this.m_restoreOkButton);
            this.Name = "RestoreForm";
            this.ResumeLayout(false);
        }
        #endregion            

        /// <summary>
        /// Constructor of the class. Initializes class members.
        /// </summary>
        /// <param name="devices">List of devices to restore the files to.</param>
        /// <param name="dir">Source directory for restore files.</param> 
        public RestoreForm(List<Device> devices, string dir)
        {
            // Strings are looked up by their English text as the key.
            m_resource = new System.Resources.ResourceManager("DordaNex.LocalizationStrings", System.Reflection.Assembly.GetExecutingAssembly());
            m_digestMessageBox = new DigestMessageBox(m_resource.GetString("The new settings are sent to the devices"));
            m_deviceList = devices;
            m_sourceDir = dir;
            InitializeComponent();
        }

        /// <summary>
        /// Parse the response of a restore request.
        /// </summary>
        /// <param name="sender"></param>
        private void RestoreLoaded(HttpApiParameter sender)
        {
            // If the device was not reachable, does not implement the request or is incompatible,
            // its IP error flag is left unchanged. Every other outcome clears the flag, including
            // failures.
            if (sender.Error != ErrorCode.NOT_REACHABLE && sender.Error != ErrorCode.NOT_IMPLEMENTED && sender.Error != ErrorCode.INCOMPATIBLE_DEVICE)
            {
                sender.Target.Status_ipError = false;

                // SERVICE_UNAVAILABLE still clears the IP error but keeps the missing trigger.
                if (sender.Error != ErrorCode.SERVICE_UNAVAILABLE)
                {
                    sender.Target.ClearMissingTrigger();
                }
            }

            switch (sender.Error)
            {
                case ErrorCode.OK:
                    break;
                default:
                    // Every code other than OK, including SERVICE_UNAVAILABLE, adds an "IP: code"
                    // line to the digest.
                    m_digestMessageBox.AddErrorMessage(sender.Target.IPAddress + ": " + sender.Error);
                    break;
            }

            m_deviceRestoreCount++;

            // Detaches the handler so this request object cannot call back into the form again.
            sender.RequestCompleted -= RestoreLoaded;

            Text = string.Format(m_resource.GetString("Restore for device {0} of {1}"), m_deviceRestoreCount, m_deviceRestoreTotal);

            // For example, with three files posted, the third reply makes the count 3 equal the
            // total 3. This shows the digest and then closes the form.
            if (m_deviceRestoreCount == m_deviceRestoreTotal && m_allPosted)
            {
                m_progressBar.Style = ProgressBarStyle.Continuous;
                m_digestMessageBox.ShowDialog();
                Close();
            }
        }

        private void m_restoreOkButton_Click(object sender, EventArgs e)
        {
            m_progressBar.Style = ProgressBarStyle.Marquee;

            foreach (Device d in m_deviceList)
            {
                // Builds the path "<source dir>\<device IP address>.txt".
                string fileName = m_sourceDir + "\\" + d.IPAddress + ".txt";

                if (m_cancelled)
                    break;

                if (System.IO.File.Exists(fileName))
                {
                    // Only OBNENEX and OEM devices are counted and posted; other types are skipped
                    // even if a file exists.
                    if (d.DeviceType == ArcsDeviceType.OBNENEX)
                    {
                        m_deviceRestoreTotal++;

                        ObnenexHttpApiParameter parms = new ObnenexHttpApiParameter();
                        parms.RequestCompleted += RestoreLoaded;

                        parms.PostSettingsFile(d, fileName);
                    }
                    else if (d.DeviceType == ArcsDeviceType.OEM)
                    {
                        m_deviceRestoreTotal++;

                        OemHttpApiParameter parms = new OemHttpApiParameter();
                        parms.RequestCompleted += RestoreLoaded;

                        parms.PostSettingsFile(d, fileName);
                    }
                }
            }
            m_allPosted = true;
            // With no posts started, no reply will ever arrive to close the form, so the user is
            // warned and the form closes here.
            if (m_deviceRestoreTotal == 0)
            {
                string message = m_resource.GetString("No backup files sent to the devices. Are the backup files available?");
                string caption = m_resource.GetString("Warning");
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Close();
            }
        }

        private void m_restoreCancelButton_Click(object sender, EventArgs e)
        {
            // Stops the OK loop before it posts to any further device.
            m_cancelled = true;
            Close();
        }
    }
}
