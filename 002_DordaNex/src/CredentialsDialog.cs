/*
 * Collects a user name and password and either hands them back to the caller or, when SendToDevice
 * is set, sends them to every device in Devices. OK checks that both password boxes match and then
 * calls PostData, which starts one asynchronous request per supported device and counts them. Each
 * reply arrives in OnRequestCompleted, which updates the stored device password, collects failures
 * in the shared digest box and counts replies. When replies equal requests, OnRequestCompleted
 * re-enables the inputs, shows the digest and closes the form.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;

namespace DordaNex
{
    public partial class CredentialsDialog : Form
    {
        /// <summary>
        /// Reset to zero at the start of each PostData and raised once per request started;
        /// OnRequestCompleted compares the reply count with it to find the last reply.
        /// </summary>
        int                 m_requestsSent;
        /// <summary>
        /// Counts replies across one PostData round and is set back to zero only after the last
        /// reply, once the digest has been shown.
        /// </summary>
        int                 m_requestsReceived;
        /// <summary>
        /// Shared by PostData and OnRequestCompleted to collect one line per failed device; it is
        /// shown once per round and then cleared.
        /// </summary>
        DigestMessageBox    m_digestMessageBox;

        private bool        m_sendToDevice;

        //[DEV-170]
        readonly ResourceManager m_resource = new ResourceManager("DordaNex.LocalizationStrings", Assembly.GetExecutingAssembly());

        public CredentialsDialog()
        {
            InitializeComponent();
            m_digestMessageBox = new DigestMessageBox(m_resource.GetString("The new credentials are sent to the devices."));
            //[DEV-170]
            m_textBoxPassword.UseSystemPasswordChar = false;
            // Both password boxes start readable because the show-password box starts checked;
            // checkBoxShowPassword_CheckedChanged keeps them in step after that.
            m_retypePassTextBox.UseSystemPasswordChar = false;
        }

        public string UserName
        {
            get { return m_textBoxUser.Text; }
        }

        public string Password
        {
            get { return m_textBoxPassword.Text; }
        }

        //[DEV-170]
        public string Password2
        {
            get { return m_retypePassTextBox.Text; }
        }

        /// <summary>
        /// Setting this to false hides the retype controls, and OK then skips the password
        /// comparison; setting it to true does not show them again.
        /// </summary>
        public bool SendToDevice
        {
            get { return m_sendToDevice; }
            set
            {
                m_sendToDevice = value;
                if (!m_sendToDevice)
                {
                    m_retypePassLabel.Hide();
                    m_retypePassTextBox.Hide();
                }
            }
        }

        /// <summary>
        /// PostData enumerates this and OnRequestCompleted counts it, so it must not be null when
        /// OK is pressed with SendToDevice true.
        /// </summary>
        public Device[] Devices { get; set; }
        
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Only the send path needs the retyped password; the plain path closes with OK and
            // leaves the caller to read UserName and Password.
            if(m_sendToDevice)
            {
                //[DEV-170]
                if (Password.Equals(Password2))
                {
                    // Reached only when both boxes hold the same text under an ordinal,
                    // case-sensitive comparison; the form stays open here and closes later, from
                    // OnRequestCompleted or at the end of PostData.
                    PostData();
                }
                else
                {
                    string message = m_resource.GetString("Both passwords are not equal, please try again");
                    string title = m_resource.GetString("Warning");
                    MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void checkBoxShowPassword_CheckedChanged(object sender, EventArgs e)
        {
            // The check box means "show", so each password box masks its text only while the box
            // is unchecked.
            m_textBoxPassword.UseSystemPasswordChar = !m_checkBoxShowPassword.Checked;
            //[DEV-170]
            m_retypePassTextBox.UseSystemPasswordChar = !m_checkBoxShowPassword.Checked;

        }

        private void OnEnterPassword(object sender, KeyPressEventArgs e)
        {
            // Enter in the password box acts like OK, password comparison included; the retype box
            // has no such handler.
            if (e.KeyChar == '\r')
                buttonOK_Click(sender, e);
        }

        /// <summary>
        /// Enter in the user box only moves focus to the password box.
        /// </summary>
        private void OnEnterUsername(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
                m_textBoxPassword.Focus();
        }

        private void PostData()
        {
            // Counts only requests actually started in this round; devices that are skipped or
            // rejected add nothing.
            m_requestsSent = 0;
            // Inputs are disabled before any request starts; the line after the loop re-enables
            // them only when nothing was sent.
            setEnable(false);
            string hash;
            foreach (Device device in Devices)
            {
                // SQSM devices take the new password through the settings API and BC6x devices
                // through pwdgrp.cgi; other types get no request, only a "not supported" line in
                // the digest.
                switch (device.DeviceType)
                {
                    case Obnenex.SA.ArcsDriver.Common.ArcsDeviceType.SQSM:
                        if (device.HasSupportForChangingCredentialsUsingObnenexMAPI())
                        {
                            // The list below has no quoting, so a password holding one of its
                            // separators is not sent.
                            if (Password.IndexOfAny(new char[] { ',', '[', ']' }) >= 0)
                            {
                                m_digestMessageBox.AddErrorMessage(device.IPAddress.ToString() + ": " + m_resource.GetString("Invalid syntax"));
                            }
                            else if (device.UserExistsOnThisDevice(UserName, out hash))
                            {
                                ObnenexHttpApiParameter param = new ObnenexHttpApiParameter(null);
                                param.RequestCompleted += new HttpApiParameter.RequestCompletedDelegate(OnRequestCompleted);

                                // For user "op", stored hash "h1" and password "pw", the argument
                                // is "[],[op,h1,pw]"; the hash comes from UserExistsOnThisDevice.
                                string arguments = string.Format("[],[{0},{1},{2}]", UserName, hash, Password);
                                param.SetTreeElement(device, @"Services.UserManagement.StoreUser", arguments);

                                ++m_requestsSent;
                            }
                            else
                            {
                                // This failure is shown at once in its own modal box and is not
                                // added to the shared digest, so it does not count towards
                                // hasErrors. If every device ends here, the form stays open with
                                // its inputs enabled.
                                new DigestMessageBox(
                                    string.Format(m_resource.GetString("The specified username ({0}) does not exist on this device ({1})."), UserName, device.IPAddress.ToString())
                                    ) { FailBoxIcon = MessageBoxIcon.Error }.ShowDialog();
                            }
                        }
                        else
                        {
                            new DigestMessageBox(
                                string.Format(m_resource.GetString("Changing credentials is not supported on this device ({0})."), device.IPAddress.ToString())
                                ){ FailBoxIcon = MessageBoxIcon.Error }.ShowDialog();
                        }
                    break;
                    case Obnenex.SA.ArcsDriver.Common.ArcsDeviceType.BC6x:
                        // The BC6x request goes out with no syntax or user-existence check, and
                        // its reply goes to the same OnRequestCompleted.
                        OemHttpApiParameter oemParam = new OemHttpApiParameter();
                        oemParam.RequestCompleted += new HttpApiParameter.RequestCompletedDelegate(OnRequestCompleted);
                        oemParam.setUsernamePassword(device, UserName, Password);
                        ++m_requestsSent;
                    break;
                    default:
                        m_digestMessageBox.AddErrorMessage(
                            string.Format(m_resource.GetString("Changing credentials is not supported on this device ({0})."), device.IPAddress.ToString()));
                    break;
                }
            }
            // The inputs stay disabled until the last reply has come, because the replies read
            // the user name and password from them.
            setEnable(m_requestsSent == 0);
            // With no request sent no reply shows the digest, so it is shown here.
            if (m_requestsSent == 0 && m_digestMessageBox.hasErrors)
            {
                m_digestMessageBox.ShowDialog();
                m_digestMessageBox.Clear();
                Close();
            }
        }

        /// <summary>
        /// Switches all input controls together, the retype box included; the labels are left as
        /// they are.
        /// </summary>
        private void setEnable(bool Enable)
        {
            m_buttonCancel.Enabled = Enable;
            m_buttonOK.Enabled = Enable;
            m_checkBoxShowPassword.Enabled = Enable;
            m_textBoxPassword.Enabled = Enable;
            m_textBoxUser.Enabled = Enable;
            //[DEV-170]
            m_retypePassTextBox.Enabled = Enable;

        }

        /// <summary>
        /// Runs once per request started in PostData; the handler is removed first, so a given
        /// parameter object reports here at most once.
        /// </summary>
        private void OnRequestCompleted(HttpApiParameter sender)
        {
            sender.RequestCompleted -= new HttpApiParameter.RequestCompletedDelegate(OnRequestCompleted);

            // No ping support
            if ((sender.Error != ErrorCode.NOT_REACHABLE) &&
                (sender.Error != ErrorCode.NOT_IMPLEMENTED) &&
                (sender.Error != ErrorCode.INCOMPATIBLE_DEVICE))
            {
                // Any reply other than these three means the device answered, so its IP error flag
                // is cleared; a service-unavailable reply still leaves the missing trigger set.
                sender.Target.Status_ipError = false;

                // Device could be in the middle of a software upgrade
                if (sender.Error != ErrorCode.SERVICE_UNAVAILABLE)
                {
                    sender.Target.ClearMissingTrigger();
                }
            }

            switch(sender.Error)
            {
                case ErrorCode.OK:
                    // The stored password is replaced only when the device's stored user name
                    // equals the one just changed.
                    if(sender.Target.UserName == UserName)
                    {
                        sender.Target.UpdateUserPassword(UserName, Password);
                    }
                    break;

                case ErrorCode.UNAUTHORIZED:
                    // For BC6x an unauthorized reply still updates the stored password, with no
                    // name check and no digest line; for other types it is reported.
                    if(sender.Target.DeviceType == Obnenex.SA.ArcsDriver.Common.ArcsDeviceType.BC6x)
                    {
                        sender.Target.UpdateUserPassword(UserName, Password);
                    }
                    else
                    {
                        m_digestMessageBox.AddErrorMessage(sender.Target.IPAddress.ToString() + ": " + sender.Error);
                    }
                    break;

                default:
                    m_digestMessageBox.AddErrorMessage(sender.Target.IPAddress.ToString() + ": " + sender.Error);
                    break;
            }

            ++m_requestsReceived;

            // The denominator is all devices, not the requests sent: with 3 devices of which one
            // is unsupported, the last reply shows "device 2 of 3".
            Text = string.Format(m_resource.GetString("Change credentials in device {0} of {1}"), m_requestsReceived, Devices.Count());
            // On the last reply the digest is shown even when it holds no errors, unlike the
            // no-request path in PostData.
            if (m_requestsReceived == m_requestsSent)
            {
                setEnable(true);
                m_digestMessageBox.ShowDialog();
                m_digestMessageBox.Clear();
                // Resetting here lets a later round count from zero; m_requestsSent is reset by
                // PostData instead.
                m_requestsReceived = 0;
                Close();
            }
        }
    }
}
