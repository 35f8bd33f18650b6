namespace DordaNex
{
    partial class ApplicationSettingsForm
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ApplicationSettingsForm));
            this.m_upnpCheckBox = new System.Windows.Forms.CheckBox();
            this.m_broadcastCheckBox = new System.Windows.Forms.CheckBox();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.m_sadpCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // m_upnpCheckBox
            // 
            resources.ApplyResources(this.m_upnpCheckBox, "m_upnpCheckBox");
            this.m_upnpCheckBox.Name = "m_upnpCheckBox";
            this.toolTip1.SetToolTip(this.m_upnpCheckBox, resources.GetString("m_upnpCheckBox.ToolTip"));
            this.m_upnpCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_broadcastCheckBox
            // 
            resources.ApplyResources(this.m_broadcastCheckBox, "m_broadcastCheckBox");
            this.m_broadcastCheckBox.Name = "m_broadcastCheckBox";
            this.toolTip1.SetToolTip(this.m_broadcastCheckBox, resources.GetString("m_broadcastCheckBox.ToolTip"));
            this.m_broadcastCheckBox.UseVisualStyleBackColor = true;
            // 
            // button_OK
            // 
            resources.ApplyResources(this.button_OK, "button_OK");
            this.button_OK.Name = "button_OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            resources.ApplyResources(this.button_Cancel, "button_Cancel");
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // m_sadpCheckBox
            // 
            resources.ApplyResources(this.m_sadpCheckBox, "m_sadpCheckBox");
            this.m_sadpCheckBox.Name = "m_sadpCheckBox";
            this.m_sadpCheckBox.UseVisualStyleBackColor = true;
            // 
            // ApplicationSettingsForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_sadpCheckBox);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.m_broadcastCheckBox);
            this.Controls.Add(this.m_upnpCheckBox);
            this.Name = "ApplicationSettingsForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox m_upnpCheckBox;
        private System.Windows.Forms.CheckBox m_broadcastCheckBox;
        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.CheckBox m_sadpCheckBox;
    }
}
