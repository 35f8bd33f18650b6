namespace DordaNex
{
    partial class ImportDevicesForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportDevicesForm));
            this.m_manualRadioButton = new System.Windows.Forms.RadioButton();
            this.m_importFromFileRadioButton = new System.Windows.Forms.RadioButton();
            this.m_groupBox = new System.Windows.Forms.GroupBox();
            this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_searchDeviceRichTextBox = new System.Windows.Forms.RichTextBox();
            this.m_browseButton = new System.Windows.Forms.Button();
            this.m_filenameTextBox = new System.Windows.Forms.TextBox();
            this.m_ipAddressControl = new IPAddressControlLib.IPAddressControl();
            this.m_ipAddressLabel = new System.Windows.Forms.Label();
            this.m_filenameLabel = new System.Windows.Forms.Label();
            this.m_closeButton = new System.Windows.Forms.Button();
            this.m_importIPListScanButton = new System.Windows.Forms.Button();
            this.m_manualScanButton = new System.Windows.Forms.Button();
            this.m_groupBox.SuspendLayout();
            this.m_tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_manualRadioButton
            // 
            resources.ApplyResources(this.m_manualRadioButton, "m_manualRadioButton");
            this.m_manualRadioButton.Checked = true;
            this.m_tableLayoutPanel.SetColumnSpan(this.m_manualRadioButton, 2);
            this.m_manualRadioButton.Name = "m_manualRadioButton";
            this.m_manualRadioButton.TabStop = true;
            this.m_manualRadioButton.UseVisualStyleBackColor = true;
            // 
            // m_importFromFileRadioButton
            // 
            resources.ApplyResources(this.m_importFromFileRadioButton, "m_importFromFileRadioButton");
            this.m_tableLayoutPanel.SetColumnSpan(this.m_importFromFileRadioButton, 2);
            this.m_importFromFileRadioButton.Name = "m_importFromFileRadioButton";
            this.m_importFromFileRadioButton.UseVisualStyleBackColor = true;
            // 
            // m_groupBox
            // 
            this.m_groupBox.Controls.Add(this.m_tableLayoutPanel);
            resources.ApplyResources(this.m_groupBox, "m_groupBox");
            this.m_groupBox.Name = "m_groupBox";
            this.m_groupBox.TabStop = false;
            // 
            // m_tableLayoutPanel
            // 
            resources.ApplyResources(this.m_tableLayoutPanel, "m_tableLayoutPanel");
            this.m_tableLayoutPanel.Controls.Add(this.m_searchDeviceRichTextBox, 0, 0);
            this.m_tableLayoutPanel.Controls.Add(this.m_manualRadioButton, 0, 1);
            this.m_tableLayoutPanel.Controls.Add(this.m_browseButton, 2, 4);
            this.m_tableLayoutPanel.Controls.Add(this.m_filenameTextBox, 1, 4);
            this.m_tableLayoutPanel.Controls.Add(this.m_ipAddressControl, 1, 2);
            this.m_tableLayoutPanel.Controls.Add(this.m_ipAddressLabel, 0, 2);
            this.m_tableLayoutPanel.Controls.Add(this.m_filenameLabel, 0, 4);
            this.m_tableLayoutPanel.Controls.Add(this.m_importFromFileRadioButton, 0, 3);
            this.m_tableLayoutPanel.Controls.Add(this.m_closeButton, 4, 5);
            this.m_tableLayoutPanel.Controls.Add(this.m_importIPListScanButton, 4, 4);
            this.m_tableLayoutPanel.Controls.Add(this.m_manualScanButton, 4, 2);
            this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
            // 
            // m_searchDeviceRichTextBox
            // 
            this.m_searchDeviceRichTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.m_searchDeviceRichTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_tableLayoutPanel.SetColumnSpan(this.m_searchDeviceRichTextBox, 5);
            resources.ApplyResources(this.m_searchDeviceRichTextBox, "m_searchDeviceRichTextBox");
            this.m_searchDeviceRichTextBox.Name = "m_searchDeviceRichTextBox";
            // 
            // m_browseButton
            // 
            resources.ApplyResources(this.m_browseButton, "m_browseButton");
            this.m_browseButton.Name = "m_browseButton";
            this.m_browseButton.UseVisualStyleBackColor = true;
            this.m_browseButton.Click += new System.EventHandler(this.OnBrowseButtonClick);
            // 
            // m_filenameTextBox
            // 
            resources.ApplyResources(this.m_filenameTextBox, "m_filenameTextBox");
            this.m_filenameTextBox.Name = "m_filenameTextBox";
            this.m_filenameTextBox.Enter += new System.EventHandler(this.OnFilenameEnter);
            // 
            // m_ipAddressControl
            // 
            this.m_ipAddressControl.AllowInternalTab = false;
            resources.ApplyResources(this.m_ipAddressControl, "m_ipAddressControl");
            this.m_ipAddressControl.AutoHeight = true;
            this.m_ipAddressControl.BackColor = System.Drawing.SystemColors.Window;
            this.m_ipAddressControl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_ipAddressControl.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.m_ipAddressControl.MinimumSize = new System.Drawing.Size(87, 20);
            this.m_ipAddressControl.Name = "m_ipAddressControl";
            this.m_ipAddressControl.ReadOnly = false;
            this.m_ipAddressControl.Enter += new System.EventHandler(this.OnIpAddressEnter);
            // 
            // m_ipAddressLabel
            // 
            resources.ApplyResources(this.m_ipAddressLabel, "m_ipAddressLabel");
            this.m_ipAddressLabel.Name = "m_ipAddressLabel";
            // 
            // m_filenameLabel
            // 
            resources.ApplyResources(this.m_filenameLabel, "m_filenameLabel");
            this.m_filenameLabel.Name = "m_filenameLabel";
            // 
            // m_closeButton
            // 
            resources.ApplyResources(this.m_closeButton, "m_closeButton");
            this.m_closeButton.Name = "m_closeButton";
            this.m_closeButton.UseVisualStyleBackColor = true;
            this.m_closeButton.Click += new System.EventHandler(this.OnCloseButtonClick);
            // 
            // m_importIPListScanButton
            // 
            resources.ApplyResources(this.m_importIPListScanButton, "m_importIPListScanButton");
            this.m_importIPListScanButton.Name = "m_importIPListScanButton";
            this.m_importIPListScanButton.UseVisualStyleBackColor = true;
            this.m_importIPListScanButton.Click += new System.EventHandler(this.OnImportIpListScanButtonClick);
            // 
            // m_manualScanButton
            // 
            resources.ApplyResources(this.m_manualScanButton, "m_manualScanButton");
            this.m_manualScanButton.Name = "m_manualScanButton";
            this.m_manualScanButton.UseVisualStyleBackColor = true;
            this.m_manualScanButton.Click += new System.EventHandler(this.OnManualScanButtonClick);
            // 
            // ImportDevicesForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_groupBox);
            this.Name = "ImportDevicesForm";
            this.m_groupBox.ResumeLayout(false);
            this.m_groupBox.PerformLayout();
            this.m_tableLayoutPanel.ResumeLayout(false);
            this.m_tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.RadioButton m_manualRadioButton;
        private System.Windows.Forms.RadioButton m_importFromFileRadioButton;
        private System.Windows.Forms.GroupBox m_groupBox;
        private System.Windows.Forms.Label m_filenameLabel;
        private System.Windows.Forms.Label m_ipAddressLabel;
        private System.Windows.Forms.TextBox m_filenameTextBox;
        private System.Windows.Forms.Button m_browseButton;
        private System.Windows.Forms.Button m_closeButton;
        private System.Windows.Forms.Button m_importIPListScanButton;
        private System.Windows.Forms.Button m_manualScanButton;
        private IPAddressControlLib.IPAddressControl m_ipAddressControl;
        private System.Windows.Forms.RichTextBox m_searchDeviceRichTextBox;
        private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanel;
    }
}
