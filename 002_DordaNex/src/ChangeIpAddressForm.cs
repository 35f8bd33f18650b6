/*
 * Lets the user switch a device between DHCP and static addressing and send a new IP address,
 * netmask and gateway through the m_upc object passed to the constructor. On load it fills the
 * read-only current fields and the editable new fields from m_upc, then subscribes to its success
 * and failure events. Clicking change validates the input, pings a changed address to detect a
 * conflict, sends the settings and puts the form into a waiting state. The outcome comes back
 * through those events, which end the waiting state, and success also closes the form.
 */
using System;
using System.Drawing;
using System.Data;
using System.Net;
using System.Net.NetworkInformation;
using System.Resources;
using System.Windows.Forms;

namespace DordaNex
{
    public partial class ChangeIpAddressForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Supplies the device values and receives the send; this form disposes it when it closes.
        /// </summary>
        private ChangeIpAddressFormUPC m_upc;

        /// <summary>
        /// Lookup keys are the English message texts themselves, some with {0}/{1} placeholders for
        /// string.Format.
        /// </summary>
        ResourceManager resource =
            new ResourceManager("DordaNex.LocalizationStrings",
                                System.Reflection.Assembly.GetExecutingAssembly());

        public ChangeIpAddressForm(ChangeIpAddressFormUPC upc)
        {
            InitializeComponent();
            // Must be non-null, because Load and every later handler dereference it.
            m_upc = upc;
        }

        private void OnChangeIpAddressFormLoad(object sender, System.EventArgs e)
        {
            m_radioStaticIP.Checked = !m_upc.DhcpEnabled;
            m_radioEnableDCHP.Checked = m_upc.DhcpEnabled;
            SetEnableFields(!m_upc.DhcpEnabled);

            Text = string.Format(resource.GetString("Change Network Settings {0} {1}"), m_upc.IpAddress, m_upc.DeviceName);

            // Current and new fields start equal, so unless the user edits the address, the
            // equality check before the ping skips it.
            m_currentIpAddress.Text = m_newIpAddress.Text = m_upc.IpAddress;
            m_currentGateway.Text = m_newGateway.Text = m_upc.Gateway;
            m_currentNetmask.Text = m_newNetmask.Text = m_upc.SubnetMask;

            m_upc.NetworkSettingsChangeSuccessful +=
                new EventHandler<NetworkSettingsChangeEventArgs>(OnNetworkSettingsChangeSuccessful);
            m_upc.NetworkSettingsChangeFailed +=
                new EventHandler<NetworkSettingsChangeEventArgs>(OnNetworkSettingsChangeFailed);
        }

        private void OnChangeIpButtonClick(object sender, System.EventArgs e)
        {
            try
            {
                string caption = resource.GetString("Error");

                IPAddress newIPAddress;
                // The parsed address from the out parameter is used later to compare with the
                // current address and as the ping target.
                if (!SubnetLogic.IsIpAddressValid(m_newIpAddress.Text, out newIPAddress))
                {
                    string message =
                        resource.GetString("The IP address is invalid or empty. Please enter a valid IP address.");
                    System.Windows.Forms.MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Validates the control's parsed IPAddress value rather than its text.
                if (!SubnetLogic.IsSubnetMaskValid(m_newNetmask.IPAddress))
                {
                    string message =
                        resource.GetString("The subnet mask is invalid or empty. Please enter a valid netmask.");
                    System.Windows.Forms.MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                //Only ping if the IpAddress has changed
                if (!newIPAddress.Equals(m_currentIpAddress.IPAddress))
                {
                    // True means the user has already been warned about a conflict or an
                    // unexpected ping status, so nothing is sent.
                    if (this.SendPingRequest(newIPAddress))
                        return;
                }
                
                // In DHCP mode the disabled fields still hold the prefilled values, which is why
                // validation passes before the DHCP flag is sent.
                m_upc.SendNewNetworkSettings(m_newIpAddress.IPAddress, m_newNetmask.IPAddress, m_newGateway.IPAddress, m_radioEnableDCHP.Checked);
                // Stays in waiting until a success or failure event calls SetWaiting(false).
                SetWaiting(true);
            }
            catch (Exception ex)
            {
                // SetWaiting comes after the send, so if anything throws, the form never enters
                // waiting and stays usable.
                System.Windows.Forms.MessageBox.Show(ex.Message, resource.GetString("Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns true when the address must not be used.
        /// </summary>
        private bool SendPingRequest(IPAddress targetAddr)
        {
            Ping pinger = new Ping();
            bool foundError = false;

            using (pinger)
            {
                // Synchronous Send blocks the UI thread until a reply arrives or the call times
                // out.
                PingReply reply = pinger.Send(targetAddr.ToString());
                // A reply means another host already holds the address.
                if (reply.Status == IPStatus.Success)
                {
                    string message = string.Format(resource.GetString("IP address {0} is already present on the network"), targetAddr);
                    string caption = resource.GetString("Warning");

                    MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    foundError = true;
                }
                else if (reply.Status != IPStatus.TimedOut && reply.Status != IPStatus.DestinationHostUnreachable)
                {
                    // probably IP address is not on network, timeout is expected
                    string message = string.Format(resource.GetString("Ping returned {0}. Aborting configuration."), reply.Status);
                    // TimedOut and DestinationHostUnreachable count as a free address; any other
                    // status aborts.
                    string caption = resource.GetString("Error");

                    MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    foundError = true;
                }
            }

            return foundError;
        }

        private void OnCancelIpButtonClick(object sender, System.EventArgs e)
        {
            CloseThisForm();
        }

        private void OnRadioStaticIpCheckedChanged(object sender, System.EventArgs e)
        {
            SetEnableFields(true);
        }

        private void OnRadioEnableDhcpCheckedChanged(object sender, System.EventArgs e)
        {
            SetEnableFields(false);
        }

        private void OnFormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // Every close path ends here, including the Close after success, so m_upc is disposed
            // whenever the form closes.
            m_upc.Dispose();
        }

        private void CloseThisForm()
        {
            Close();
        }

        /// <summary>
        /// Update forces an immediate repaint of the three address controls.
        /// </summary>
        private void SetEnableFields(bool enabled)
        {
            m_newIpAddress.Enabled = enabled;
            m_newGateway.Enabled = enabled;
            m_newNetmask.Enabled = enabled;
            m_newNetmaskLabel.Enabled = enabled;
            m_newGatewayLabel.Enabled = enabled;
            m_newIPAddressLabel.Enabled = enabled;
            m_newIpAddress.Update();
            m_newGateway.Update();
            m_newNetmask.Update();
        }

        private void SetWaiting(bool waiting)
        {
            // Example: once waiting ends with the DHCP radio checked, the fields remain disabled;
            // while waiting they are always disabled.
            SetEnableFields(!waiting && m_radioStaticIP.Checked);
            m_radioStaticIP.Enabled = !waiting;
            m_radioEnableDCHP.Enabled = !waiting;
            m_cancelIPButton.Enabled = !waiting;
            m_changeIPButton.Enabled = !waiting;
            System.Windows.Forms.Cursor.Current = waiting ? Cursors.WaitCursor : Cursors.Default;
        }

        /// <summary>
        ///  When the user changes IP address and moves into the netmask,
        ///  change the netmask to a default choice.
        /// </summary>
        private void OnNewIpAddressLeave(object sender, System.EventArgs e)
        {
            // Placeholders only; the out parameter overwrites newAddr.
            IPAddress newAddr = IPAddress.Any;
            IPAddress netmask = IPAddress.Any;

            if (SubnetLogic.IsIpAddressValid(m_newIpAddress.Text, out newAddr))
            {
                bool successOrNot = false;
                // The netmask field is changed only when this call reports success.
                netmask = SubnetLogic.GetDefaultSubnetMask(newAddr, out successOrNot);

                if (successOrNot)
                {
                    m_newNetmask.Text = netmask.ToString();
                    // Setting Text on the line above raises OnNetmaskTextChanged, which sets White
                    // first, so this color survives until the user's next edit.
                    m_newNetmask.BackColor = Color.SandyBrown;
                }
            }
        }

        private void OnNetmaskTextChanged(object sender, EventArgs e)
        {
            // Clears the auto-fill highlight on any later change.
            m_newNetmask.BackColor = Color.White;
        }

        //Callback for successful change of network settings by user
        private void OnNetworkSettingsChangeSuccessful(Object sender, NetworkSettingsChangeEventArgs e)
        {
            System.Windows.Forms.MessageBox.Show(e.Message, resource.GetString("Success"), MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
            SetWaiting(false);
            // Close raises FormClosed, which disposes m_upc.
            Close();
        }

        //Callback for unsuccessful change of network settings by user
        private void OnNetworkSettingsChangeFailed(Object sender, NetworkSettingsChangeEventArgs e)
        {
            System.Windows.Forms.MessageBox.Show(e.Message, resource.GetString("Error"), MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            // The form stays open with its controls re-enabled so the user can retry.
            SetWaiting(false);
        }
    }
}
