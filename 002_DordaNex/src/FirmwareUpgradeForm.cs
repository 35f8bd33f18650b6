using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Resources;
using System.Reflection;
using System.ComponentModel;
using Obnenex.SA.ArcsDriver.Common;
using Json = System.Web.Script.Serialization.JavaScriptSerializer;

namespace DordaNex
{
    /// <summary>
    /// Dialog that uploads one firmware file to every selected device at once, shows combined
    /// progress and collects per-device errors into one digest shown at the end.
    /// </summary>
    public class FirmwareUpgradeForm : Form
    {
        #region Private data members

        private bool m_isDisposed;
        private List<Device> m_deviceList;
        private ResourceManager m_resource;
        private List<WebClientBase> m_clientList;
        private bool m_formClosed;
        private DigestMessageBox m_digestMessageBox;
        private IContainer components;
        private OpenFileDialog m_selectFirmwareFileDialog;
        private TextBox m_firmwareFileTextBox;
        private Label m_selectFirmwareLabel;
        private Button m_browseButton;
        private Label m_userMessageLabel;
        private Button m_uploadButton;
        private Button m_cancelButton;
        private ProgressBar m_progressBar;

        #endregion

        /// <summary>
        /// Constructor of the FirmwareUpgradeForm.
        /// </summary>
        public FirmwareUpgradeForm(List<Device> selectedDevices)
        {
            // Runs first so the designer-created controls exist before the title and other state
            // are set.
            InitializeComponent();

            // Get resource manager.
            m_resource = new ResourceManager("DordaNex.LocalizationStrings", Assembly.GetExecutingAssembly());

            // Get the selected devices.
            m_deviceList = selectedDevices;

            // If there is only one device selected, set the form's title to include device's stuff.
            if (1 == m_deviceList.Count)
            {
                Device device = m_deviceList[0];
                // With several devices selected the title keeps its designer value; only a single
                // device gets its address and name in the title.
                this.Text = string.Format(m_resource.GetString("Firmware upgrade {0} {1}"), device.IPAddress.ToString(), device.DeviceName);
            }

            // Prevent device refresh.
            foreach (Device dev in m_deviceList)
            {
                // Refresh stays disabled for the whole upgrade; it is turned back on per device
                // when its upload completes and for all devices in Close.
                dev.DisableDeviceRefresh();
            }
            m_clientList = new List<WebClientBase>();
            m_digestMessageBox = new DigestMessageBox(m_resource.GetString("Firmware upgrade completed!"));
        }

        /// <summary>
        /// Destructor of the FirmwareUpgradeForm.
        /// </summary>
        ~FirmwareUpgradeForm()
        {
            // Finalizer path only releases unmanaged resources, so components are not touched
            // here.
            Dispose(false);
        }

        /// <summary>
        /// Closes the FirmwareUpgradeForm.
        /// </summary>
        public new void Close()
        {
            // Guard makes Close idempotent: the cancel button and the FormClosing handler can both
            // call it, and refresh must not be re-enabled twice.
            if (!m_formClosed)
            {
                // Cancel upload.
                foreach (WebClientBase client in m_clientList)
                {
                    // Uploads still running are cancelled before the form goes away so their
                    // callbacks do not keep updating the form; neither do rebooting devices.
                    client.CancelAsync();
                    client.Device.BasicSettingsUpdated -= OnBasicSettingsUpdated;
                }

                // Enable device refresh.
                foreach (Device dev in m_deviceList)
                {
                    dev.EnableDeviceRefresh();
                }

                // Set before base.Close because base.Close raises FormClosing, whose handler calls
                // Close again; the flag stops that re-entry.
                m_formClosed = true;
                // Now close the form.
                base.Close();
            }
        }

        /// <summary>
        /// Custom dispose function.
        /// </summary>
        /// <param name="isDisposing">If true, managed AND unmanaged resource are freed.
        /// If false, only unmanaged resources are freed.</param>
        protected override void Dispose(bool isDisposing)
        {
            // Repeated Dispose calls, from both the finalizer and an explicit dispose, do nothing
            // after the first.
            if (!m_isDisposed)
            {
                if (isDisposing)
                {
                    if (components != null)
                    {
                        components.Dispose();
                        components = null;
                    }
                }
                base.Dispose(isDisposing);
                m_isDisposed = true;
            }
        }

        /// <summary>
        /// Event handler for upload button click event.
        /// Starts firmware upgrade for the devices selected.
        /// </summary>
        private void m_uploadButton_Click(object sender, EventArgs e)
        {
            // We are going to try to upload now. So, we put try inside here.
            try
            {
                //Upload the file to the server.
                string fileStr = m_firmwareFileTextBox.Text;
                // The path is checked only when upload is pressed, since the text box accepts any
                // typed text.
                if (!File.Exists(fileStr))
                {
                    // Alert the user that the file cannot be found.
                    string caption = m_resource.GetString("Warning");
                    string message = string.Format(m_resource.GetString("The file {0} cannot be found!"), fileStr);
                    MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    return;
                }

                m_progressBar.Value = 0;
                // Marquee until the first progress event arrives, because no byte totals are known
                // yet.
                m_progressBar.Style = ProgressBarStyle.Marquee;
                m_userMessageLabel.Text = m_resource.GetString("Upgrade can take several minutes. Please wait...");

                // Clear digest message box.
                m_digestMessageBox.Clear();

                // Disable upload button.
                m_uploadButton.Enabled = false;

                // Previous run's clients are dropped so completion and progress totals count only
                // this run's devices.
                m_clientList.Clear();

                // Now upload it.
                foreach (Device dev in m_deviceList)
                {
                    WebClientBase client = null;
                    if (ArcsDeviceType.HX_Series == dev.DeviceType)
                    {
                        client = new ObnenexWebClient(dev, fileStr);
                    }
                    else if (ArcsDeviceType.OEM == dev.DeviceType)
                    {
                        client = new OemWebClient(dev, fileStr);
                    }
                    else
                    {
                        // A device of any other type has no upload client: it is reported as not
                        // supported.
                        m_digestMessageBox.AddErrorMessage(m_resource.GetString("Firmware upgrade for this device is not supported!"));
                        dev.EnableDeviceRefresh();
                        continue;
                    }
                    // Added before the upload starts so completion handlers always see every
                    // client of this run in the list.
                    m_clientList.Add(client);

                    // The client is disposed when its upload has completed, not here, because
                    // the upload is still running when StartFileUploadAsync returns.
                    // Handlers are attached before StartFileUploadAsync so an early completion
                    // or progress event is not missed.
                    client.FileUploadAsyncCompleted += OnFileUploadAsyncCompleted;
                    client.UploadProgressChanged += OnUploadProgressChanged;
                    client.StartFileUploadAsync();
                }
                // With no client started no upload completes, so the run ends here.
                if (m_clientList.Count == 0)
                {
                    OnFileUploadAsyncCompleted(this, EventArgs.Empty);
                }
            }
            catch (WebException ex)
            {
                // The error is shown, and the button and the progress bar are reset for another
                // try.
                string errorMessage = String.Format(Properties.Resources.ErrorOccuredMessage, ex.Message);
                MessageBox.Show(errorMessage, m_resource.GetString("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_uploadButton.Enabled = true;
                m_progressBar.Style = ProgressBarStyle.Blocks;
            }
        }

        /// <summary>
        /// Event handler for cancel button click event. Closes the dialog box.
        /// </summary>
        private void m_cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Event handler for file text box changed event. Once text is typed into
        /// the file text box or is changed, the upload button should be enabled.
        /// </summary>
        private void m_firmwareFileTextBox_TextChanged(object sender, EventArgs e)
        {
            // Any edit re-enables upload, including after a finished run has disabled it.
            m_uploadButton.Enabled = true;
        }

        /// <summary>
        /// Event handler for the browse button click event.
        /// Called when user click the browse button to select firmware.
        /// </summary>
        private void m_browseButton_Click(object sender, EventArgs e)
        {
            if (DialogResult.OK == m_selectFirmwareFileDialog.ShowDialog())
            {
                // Clearing first makes TextChanged fire even when the same file is picked again.
                m_firmwareFileTextBox.Clear();
                m_firmwareFileTextBox.Text = m_selectFirmwareFileDialog.FileName;
            }
        }

        /// <summary>
        /// File Uploaded Eventhandler.
        /// This function is called whenever a file upload has finished.
        /// </summary>
        private void OnFileUploadAsyncCompleted(object sender, EventArgs args)
        {
            // Completion can arrive after the form is disposed; nothing is touched then.
            if (!m_isDisposed)
            {
                WebClientBase client = null;
                if (sender is ObnenexWebClient)
                {
                    client = (ObnenexWebClient)sender;
                }
                else if (sender is OemWebClient)
                {
                    client = (OemWebClient)sender;
                }
                if (client != null)
                {
                    // unregister callbacks
                    client.UploadProgressChanged -= OnUploadProgressChanged;
                    // Handlers are detached once done so a client cannot report progress or
                    // completion twice to this form.
                    client.FileUploadAsyncCompleted -= OnFileUploadAsyncCompleted;

                    // set uploads as ready
                    client.UploadCompleted = true;

                    if (ErrorCode.OK != client.ErrorCode)
                    {
                        // An error occured during upload.
                        client.BytesSent = 0;
                        // Failed uploads count as zero bytes so they stop weighing in the combined
                        // progress percentage.
                        client.TotalBytes = 0;

                        var message = string.Empty;
                        switch (client.ErrorCode)
                        {
                            case ErrorCode.UNAUTHORIZED:
                                message = string.Format(DordaNex.Properties.Resources.IncorrectCredentialsForDevice, client.Device.IPAddress);
                                break;

                            case ErrorCode.SERVICE_UNAVAILABLE:
                                message = string.Format(m_resource.GetString("The service is unavailable for {0}"), client.Device.IPAddress.ToString());
                                break;

                            case ErrorCode.NOT_REACHABLE:
                                message = string.Format(DordaNex.Properties.Resources.UnreachableForDevice, client.Device.IPAddress);
                                break;

                            case ErrorCode.NOT_IMPLEMENTED:
                            case ErrorCode.INCOMPATIBLE_DEVICE:
                                message = m_resource.GetString("Firmware upgrade for this device is not supported!");
                                break;

                            // Unknown error codes get the same "not supported" message as the two
                            // explicit cases above.
                            default:
                                message = m_resource.GetString("Firmware upgrade for this device is not supported!");
                                break;
                        }
                        // Errors are collected and shown together once every device has finished,
                        // not one dialog per failure.
                        m_digestMessageBox.AddErrorMessage(message);
                    }
                    // Enable Refresh
                    client.Device.EnableDeviceRefresh();
                    client.Dispose();
                }

                // Check to see if everything has been uploaded.
                bool allUploadsCompleted = true;
                bool rebootsInProgress = false;
                foreach (WebClientBase uploadClient in m_clientList)
                {
                    if (!uploadClient.UploadCompleted)
                    {
                        // One unfinished client is enough to postpone the final handling.
                        allUploadsCompleted = false;
                    }
                    // Only successful uploads whose device is rebooting are waited on; failed ones
                    // are already final.
                    if ((ErrorCode.OK == uploadClient.ErrorCode) && uploadClient.Rebooting)
                    {
                        rebootsInProgress = true;
                        // subscribe to receive notifications of settings changed; a device
                        // subscribed at an earlier completion is not subscribed twice
                        uploadClient.Device.BasicSettingsUpdated -= OnBasicSettingsUpdated;
                        uploadClient.Device.BasicSettingsUpdated += OnBasicSettingsUpdated;
                    }
                }

                // only handle "completed" when all uploads are completed
                if (allUploadsCompleted)
                {
                    // Reached once per run, when the last upload finishes.
                    m_progressBar.Value = 100;
                    if (rebootsInProgress)
                    {
                        m_progressBar.Style = ProgressBarStyle.Marquee;
                        m_userMessageLabel.Text = m_resource.GetString("Ready, devices rebooting, please wait...");
                    }
                    else
                    {
                        // With no device rebooting the run is finished now and the digest is shown
                        // immediately.
                        m_userMessageLabel.Text = Properties.Resources.Ready;

                        m_progressBar.Style = ProgressBarStyle.Blocks;
                        m_progressBar.Value = 0;
                        // Show the message box.
                        m_digestMessageBox.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for basic settings updated event.
        /// This function is called by the device whenever the base settings of the device are
        /// updated. In this case, we use it to monitor the reboot of the device after firmware
        /// upgrade. When all devices are updated and reboot, firmware upgrade is done.
        /// </summary>
        private void OnBasicSettingsUpdated(object sender, BasicSettingsEventArgs args)
        {
            // find which client matches this event
            bool rebootsInProgress = false;
            // Devices are matched by serial number, since a rebooted device may come back as a
            // different object or address.
            foreach (WebClientBase uploadClient in m_clientList)
            {
                if (uploadClient.Device.SerialNumber == args.Device.SerialNumber)
                {
                    // The device has reported settings again after reboot, so its reboot wait ends
                    // and it stops being listened to.
                    uploadClient.Rebooting = false;
                    uploadClient.Device.BasicSettingsUpdated -= OnBasicSettingsUpdated;
                }
                if (uploadClient.Rebooting)
                {
                    rebootsInProgress = true;
                }
            }

            // check to see if all rebooting is finished
            if (!rebootsInProgress)
            {
                // Runs when the last rebooting device reports back; the digest is shown here
                // instead of in the completion handler.
                m_userMessageLabel.Text = Properties.Resources.Ready;
                m_progressBar.Style = ProgressBarStyle.Blocks;
                m_progressBar.Value = 0;
                // Show the message box.
                m_digestMessageBox.ShowDialog();
            }
        }


        /// <summary>
        /// This function is called by the WebClient whenever the progress of an
        /// upload changes. This function updates the progressbar.
        /// </summary>
        protected void OnUploadProgressChanged(object sender, UploadProgressChangedEventArgs args)
        {
            // Progress is stored per client so the bar reflects all devices together, not just the
            // one reporting.
            WebClientBase client = null;
            if (sender is ObnenexWebClient)
            {
                client = (ObnenexWebClient)sender;
            }
            else if (sender is OemWebClient)
            {
                client = (OemWebClient)sender;
            }
            if (client != null)
            {
                client.BytesSent = args.BytesSent;
                client.TotalBytes = args.TotalBytesToSend;
                // Switches from marquee to a real percentage as soon as byte counts are known.
                m_progressBar.Style = ProgressBarStyle.Blocks;
            }

            // calculate total
            double totalBytes = 0;
            double bytesSent = 0;
            foreach (WebClientBase uploadClient in m_clientList)
            {
                totalBytes += uploadClient.TotalBytes;
                bytesSent += uploadClient.BytesSent;
            }

            // update progress
            if (totalBytes > 0)
            {
                // Weighted by bytes, e.g. 30 of 100 plus 50 of 300 sent gives 80/400 = 20 percent.
                double percentDone = (bytesSent / totalBytes) * 100;
                // Adding 0.5 before truncation rounds to the nearest percent, so 19.6 shows as 20.
                m_progressBar.Value = (int)(percentDone + 0.5d);
            }
        }

        /// <summary>
        /// This function is called when the form is closing.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing by the window frame still runs Close's cancel and refresh steps; the flag
            // prevents recursion from base.Close.
            if (!m_formClosed)
            {
                Close();
            }
        }

        #region Windows form designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FirmwareUpgradeForm));
            this.m_selectFirmwareFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.m_firmwareFileTextBox = new System.Windows.Forms.TextBox();
            this.m_selectFirmwareLabel = new System.Windows.Forms.Label();
            this.m_browseButton = new System.Windows.Forms.Button();
            this.m_userMessageLabel = new System.Windows.Forms.Label();
            this.m_uploadButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // m_selectFirmwareFileDialog
            // 
            this.m_selectFirmwareFileDialog.DefaultExt = "sqrfw";
            resources.ApplyResources(this.m_selectFirmwareFileDialog, "m_selectFirmwareFileDialog");
            this.m_selectFirmwareFileDialog.FilterIndex = 3;
            // 
            // m_firmwareFileTextBox
            // 
            resources.ApplyResources(this.m_firmwareFileTextBox, "m_firmwareFileTextBox");
            this.m_firmwareFileTextBox.Name = "m_firmwareFileTextBox";
            this.m_firmwareFileTextBox.TextChanged += new System.EventHandler(this.m_firmwareFileTextBox_TextChanged);
            // 
            // m_selectFirmwareLabel
            // 
            resources.ApplyResources(this.m_selectFirmwareLabel, "m_selectFirmwareLabel");
            this.m_selectFirmwareLabel.Name = "m_selectFirmwareLabel";
            // 
            // m_browseButton
            // 
            resources.ApplyResources(this.m_browseButton, "m_browseButton");
            this.m_browseButton.Name = "m_browseButton";
            this.m_browseButton.UseVisualStyleBackColor = true;
            this.m_browseButton.Click += new System.EventHandler(this.m_browseButton_Click);
            // 
            // m_userMessageLabel
            // 
            resources.ApplyResources(this.m_userMessageLabel, "m_userMessageLabel");
            this.m_userMessageLabel.Name = "m_userMessageLabel";
            // 
            // m_uploadButton
            // 
            resources.ApplyResources(this.m_uploadButton, "m_uploadButton");
            this.m_uploadButton.Name = "m_uploadButton";
            this.m_uploadButton.UseVisualStyleBackColor = true;
            this.m_uploadButton.Click += new System.EventHandler(this.m_uploadButton_Click);
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // m_progressBar
            // 
            resources.ApplyResources(this.m_progressBar, "m_progressBar");
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Step = 1;
            // 
            // FirmwareUpgradeForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_progressBar);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_uploadButton);
            this.Controls.Add(this.m_userMessageLabel);
            this.Controls.Add(this.m_browseButton);
            this.Controls.Add(this.m_selectFirmwareLabel);
            this.Controls.Add(this.m_firmwareFileTextBox);
            this.Name = "FirmwareUpgradeForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
