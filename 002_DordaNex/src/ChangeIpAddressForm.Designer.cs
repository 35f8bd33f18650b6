namespace DordaNex
{
    using System.Windows.Forms;
    public partial class ChangeIpAddressForm : System.Windows.Forms.Form
    {
        public delegate void DeviceEventIpChangedDelegate(object sender, EventIpChangedArgs e);
        
        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private IPAddressControlLib.IPAddressControl m_currentIpAddress;
        private IPAddressControlLib.IPAddressControl m_newIpAddress;
        private IPAddressControlLib.IPAddressControl m_newNetmask;
        private IPAddressControlLib.IPAddressControl m_newGateway;
        private IPAddressControlLib.IPAddressControl m_currentNetmask;
        private IPAddressControlLib.IPAddressControl m_currentGateway;
        private Label label3;
        private Label label4;
        private Label m_newNetmaskLabel;
        private Label m_newGatewayLabel;
        private Label m_newIPAddressLabel;
        private RadioButton m_radioStaticIP;
        private RadioButton m_radioEnableDCHP;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangeIpAddressForm));
            this.label1 = new System.Windows.Forms.Label();
            this.m_cancelIPButton = new System.Windows.Forms.Button();
            this.m_changeIPButton = new System.Windows.Forms.Button();
            this.m_currentIpAddress = new IPAddressControlLib.IPAddressControl();
            this.m_newIpAddress = new IPAddressControlLib.IPAddressControl();
            this.m_newNetmask = new IPAddressControlLib.IPAddressControl();
            this.m_newGateway = new IPAddressControlLib.IPAddressControl();
            this.m_currentNetmask = new IPAddressControlLib.IPAddressControl();
            this.m_currentGateway = new IPAddressControlLib.IPAddressControl();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.m_newNetmaskLabel = new System.Windows.Forms.Label();
            this.m_newGatewayLabel = new System.Windows.Forms.Label();
            this.m_newIPAddressLabel = new System.Windows.Forms.Label();
            this.m_radioStaticIP = new System.Windows.Forms.RadioButton();
            this.m_radioEnableDCHP = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_cancelIPButton
            // 
            resources.ApplyResources(this.m_cancelIPButton, "m_cancelIPButton");
            this.m_cancelIPButton.BackColor = System.Drawing.SystemColors.Control;
            this.m_cancelIPButton.Name = "m_cancelIPButton";
            this.m_cancelIPButton.UseVisualStyleBackColor = false;
            this.m_cancelIPButton.Click += new System.EventHandler(this.OnCancelIpButtonClick);
            // 
            // m_changeIPButton
            // 
            resources.ApplyResources(this.m_changeIPButton, "m_changeIPButton");
            this.m_changeIPButton.BackColor = System.Drawing.SystemColors.Control;
            this.m_changeIPButton.Name = "m_changeIPButton";
            this.m_changeIPButton.UseVisualStyleBackColor = false;
            this.m_changeIPButton.Click += new System.EventHandler(this.OnChangeIpButtonClick);
            // 
            // m_currentIpAddress
            // 
            this.m_currentIpAddress.AllowInternalTab = false;
            resources.ApplyResources(this.m_currentIpAddress, "m_currentIpAddress");
            this.m_currentIpAddress.AutoHeight = true;
            this.m_currentIpAddress.BackColor = System.Drawing.SystemColors.Window;
            this.m_currentIpAddress.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_currentIpAddress.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.m_currentIpAddress.Name = "m_currentIpAddress";
            this.m_currentIpAddress.ReadOnly = true;
            // 
            // m_newIpAddress
            // 
            this.m_newIpAddress.AllowInternalTab = false;
            resources.ApplyResources(this.m_newIpAddress, "m_newIpAddress");
            this.m_newIpAddress.AutoHeight = true;
            this.m_newIpAddress.BackColor = System.Drawing.SystemColors.Window;
            this.m_newIpAddress.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_newIpAddress.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.m_newIpAddress.Name = "m_newIpAddress";
            this.m_newIpAddress.ReadOnly = false;
            this.m_newIpAddress.Leave += new System.EventHandler(this.OnNewIpAddressLeave);
            // 
            // m_newNetmask
            // 
            this.m_newNetmask.AllowInternalTab = false;
            resources.ApplyResources(this.m_newNetmask, "m_newNetmask");
            this.m_newNetmask.AutoHeight = true;
            this.m_newNetmask.BackColor = System.Drawing.SystemColors.Window;
            this.m_newNetmask.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_newNetmask.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.m_newNetmask.Name = "m_newNetmask";
            this.m_newNetmask.ReadOnly = false;
            this.m_newNetmask.TextChanged += new System.EventHandler(this.OnNetmaskTextChanged);
            // 
            // m_newGateway
            // 
            this.m_newGateway.AllowInternalTab = false;
            resources.ApplyResources(this.m_newGateway, "m_newGateway");
            this.m_newGateway.AutoHeight = true;
            this.m_newGateway.BackColor = System.Drawing.SystemColors.Window;
            this.m_newGateway.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_newGateway.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.m_newGateway.Name = "m_newGateway";
            this.m_newGateway.ReadOnly = false;
            // 
            // m_currentNetmask
            // 
            this.m_currentNetmask.AllowInternalTab = false;
            resources.ApplyResources(this.m_currentNetmask, "m_currentNetmask");
            this.m_currentNetmask.AutoHeight = true;
            this.m_currentNetmask.BackColor = System.Drawing.SystemColors.Window;
            this.m_currentNetmask.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_currentNetmask.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.m_currentNetmask.Name = "m_currentNetmask";
            this.m_currentNetmask.ReadOnly = true;
            // 
            // m_currentGateway
            // 
            this.m_currentGateway.AllowInternalTab = false;
            resources.ApplyResources(this.m_currentGateway, "m_currentGateway");
            this.m_currentGateway.AutoHeight = true;
            this.m_currentGateway.BackColor = System.Drawing.SystemColors.Window;
            this.m_currentGateway.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_currentGateway.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.m_currentGateway.Name = "m_currentGateway";
            this.m_currentGateway.ReadOnly = true;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // m_newNetmaskLabel
            // 
            resources.ApplyResources(this.m_newNetmaskLabel, "m_newNetmaskLabel");
            this.m_newNetmaskLabel.Name = "m_newNetmaskLabel";
            // 
            // m_newGatewayLabel
            // 
            resources.ApplyResources(this.m_newGatewayLabel, "m_newGatewayLabel");
            this.m_newGatewayLabel.Name = "m_newGatewayLabel";
            // 
            // m_newIPAddressLabel
            // 
            resources.ApplyResources(this.m_newIPAddressLabel, "m_newIPAddressLabel");
            this.m_newIPAddressLabel.Name = "m_newIPAddressLabel";
            // 
            // m_radioStaticIP
            // 
            resources.ApplyResources(this.m_radioStaticIP, "m_radioStaticIP");
            this.m_radioStaticIP.Name = "m_radioStaticIP";
            this.m_radioStaticIP.TabStop = true;
            this.m_radioStaticIP.UseVisualStyleBackColor = true;
            this.m_radioStaticIP.CheckedChanged += new System.EventHandler(this.OnRadioStaticIpCheckedChanged);
            // 
            // m_radioEnableDCHP
            // 
            resources.ApplyResources(this.m_radioEnableDCHP, "m_radioEnableDCHP");
            this.m_radioEnableDCHP.Name = "m_radioEnableDCHP";
            this.m_radioEnableDCHP.TabStop = true;
            this.m_radioEnableDCHP.UseVisualStyleBackColor = true;
            this.m_radioEnableDCHP.CheckedChanged += new System.EventHandler(this.OnRadioEnableDhcpCheckedChanged);
            // 
            // ChangeIpAddressForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_radioEnableDCHP);
            this.Controls.Add(this.m_radioStaticIP);
            this.Controls.Add(this.m_newIPAddressLabel);
            this.Controls.Add(this.m_newGatewayLabel);
            this.Controls.Add(this.m_newNetmaskLabel);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.m_currentGateway);
            this.Controls.Add(this.m_currentNetmask);
            this.Controls.Add(this.m_newGateway);
            this.Controls.Add(this.m_newNetmask);
            this.Controls.Add(this.m_newIpAddress);
            this.Controls.Add(this.m_currentIpAddress);
            this.Controls.Add(this.m_changeIPButton);
            this.Controls.Add(this.m_cancelIPButton);
            this.Controls.Add(this.label1);
            this.Name = "ChangeIpAddressForm";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnFormClosed);
            this.Load += new System.EventHandler(this.OnChangeIpAddressFormLoad);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Label label1;
        private Button m_cancelIPButton;
        private Button m_changeIPButton;
    }

}
