namespace DordaNex
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// Dialog that renames one device. The address is shown read-only, and the new name is sent
    /// through the device's HTTP API.
    /// </summary>
    public class AssignNameToDeviceForm : Form
    {
        private Device m_device;
        private IContainer components;
        private Label label2;
        private Button buttonChange;
        private Label label1;
        private TextBox m_deviceNameTextBox;
        private Button buttonCancel;
        private IPAddressControlLib.IPAddressControl m_ipAddressControl;       
       
        public AssignNameToDeviceForm()
        {
            this.InitializeComponent();
        }

        public AssignNameToDeviceForm(Device device)
        {
            this.InitializeComponent();

            m_device = device;

            System.Resources.ResourceManager resources = new System.Resources.ResourceManager("DordaNex.LocalizationStrings", System.Reflection.Assembly.GetExecutingAssembly());
            this.Text = String.Format(resources.GetString("Change name {0} {1}"),
                    m_device.IPAddress.ToString(),
                    m_device.DeviceName);
            // MaxLength only limits what the user types. A longer name assigned on the next line
            // is shown in full.
            m_deviceNameTextBox.MaxLength = 32;
            m_deviceNameTextBox.Text = m_device.DeviceName;

            m_ipAddressControl.Text = m_device.IPAddress.ToString();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void buttonChange_Click(object sender, EventArgs e)
        {
            HttpApiParameter http = m_device.GetHttpApi();
            // The handler is attached before UnitNameSet is called, so a completion raised during
            // that call still reaches this form.
            http.RequestCompleted += new HttpApiParameter.RequestCompletedDelegate(onRequestCompleted);
            http.UnitNameSet(m_device, m_deviceNameTextBox.Text);
            // Input stays disabled until onRequestCompleted re-enables it, so a second change
            // cannot be sent while one is pending.
            SetEnableFields(false);
        }

        /// <summary>
        /// Handles the rename result. It re-enables input and shows the outcome. On OK it stores
        /// the new name on the device and closes the form. It always detaches itself at the end.
        /// </summary>
        private void onRequestCompleted(HttpApiParameter sender)
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager("DordaNex.LocalizationStrings", System.Reflection.Assembly.GetExecutingAssembly());
            bool operationOK = false;
            string caption = resources.GetString("Error");
            string message = "";

            SetEnableFields(true);
            switch (sender.RequestType)
            {
                #region UNITNAMESET
                case HttpApiParameter.OpType.UNITNAMESET:
                    // Any other error means the device answered, so its IP error flag is cleared.
                    // SERVICE_UNAVAILABLE still leaves the missing trigger set.
                    if (sender.Error != ErrorCode.NOT_REACHABLE &&
                        sender.Error != ErrorCode.NOT_IMPLEMENTED &&
                        sender.Error != ErrorCode.INCOMPATIBLE_DEVICE)
                    {
                        m_device.Status_ipError = false;
                        if (sender.Error != ErrorCode.SERVICE_UNAVAILABLE)
                            m_device.ClearMissingTrigger();
                    }
                    
                    caption = resources.GetString("Change Unit Name");
                    switch (sender.Error)
                    {
                        case ErrorCode.OK:
                            operationOK = true;
                            message = String.Format(resources.GetString("Name successfully changed to {0}"), sender.UnitName);
                            break;
                        case ErrorCode.UNAUTHORIZED:
                            message = String.Format(resources.GetString("Name change failed of device {0} because device credentials are incorrect"), sender.Target.IPAddress.ToString());
                            break;
                        case ErrorCode.NOT_IMPLEMENTED:
                        case ErrorCode.INCOMPATIBLE_DEVICE:
                            message = String.Format(resources.GetString("Name changed failed of device {0} because this operation is incompatible with this device"), sender.Target.IPAddress.ToString());
                            break;
                        case ErrorCode.NOT_REACHABLE:
                        default:
                            message = String.Format(resources.GetString("Name changed failed of device {0}: Cause unknown"), sender.Target.IPAddress.ToString());
                            break;
                    }

                    break;
                #endregion
                default:
                    break;
            }

            if (operationOK)
            {
                MessageBox.Show(message, resources.GetString("Success"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // The name comes from the request's UnitName, not from the text box.
                m_device.DeviceName = sender.UnitName;
                this.Close();
            }
            else if (message.Length > 0)
            {
                // A completion of any other request type leaves message empty, so nothing is
                // shown.
                MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // A new delegate for the same target and method compares equal, so this removes the
            // handler attached in buttonChange_Click.
            sender.RequestCompleted -= new HttpApiParameter.RequestCompletedDelegate(onRequestCompleted);
        }

        private void SetEnableFields(bool enabled)
        {
            m_deviceNameTextBox.Enabled = enabled;
            buttonChange.Enabled = enabled;
            buttonCancel.Enabled = enabled;
            if (!enabled)
                Cursor.Current = Cursors.WaitCursor;
            else
                Cursor.Current = Cursors.Default;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AssignNameToDeviceForm));
            this.label2 = new System.Windows.Forms.Label();
            this.buttonChange = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.m_deviceNameTextBox = new System.Windows.Forms.TextBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.m_ipAddressControl = new IPAddressControlLib.IPAddressControl();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // buttonChange
            // 
            this.buttonChange.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.buttonChange, "buttonChange");
            this.buttonChange.Name = "buttonChange";
            this.buttonChange.UseVisualStyleBackColor = false;
            this.buttonChange.Click += new System.EventHandler(this.buttonChange_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_deviceNameTextBox
            // 
            resources.ApplyResources(this.m_deviceNameTextBox, "m_deviceNameTextBox");
            this.m_deviceNameTextBox.Name = "m_deviceNameTextBox";
            // 
            // buttonCancel
            // 
            this.buttonCancel.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = false;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // m_ipAddressControl
            // 
            this.m_ipAddressControl.AllowInternalTab = false;
            this.m_ipAddressControl.AutoHeight = true;
            this.m_ipAddressControl.BackColor = System.Drawing.SystemColors.Window;
            this.m_ipAddressControl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_ipAddressControl.Cursor = System.Windows.Forms.Cursors.IBeam;
            resources.ApplyResources(this.m_ipAddressControl, "m_ipAddressControl");
            this.m_ipAddressControl.MinimumSize = new System.Drawing.Size(99, 21);
            this.m_ipAddressControl.Name = "m_ipAddressControl";
            this.m_ipAddressControl.ReadOnly = true;
            // 
            // AssignNameToDeviceForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_ipAddressControl);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.m_deviceNameTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonChange);
            this.Controls.Add(this.label2);
            this.Name = "AssignNameToDeviceForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
