namespace DordaNex
{
    partial class CredentialsDialog
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button m_buttonOK;
        private System.Windows.Forms.Button m_buttonCancel;
        private System.Windows.Forms.CheckBox m_checkBoxShowPassword;
        private System.Windows.Forms.TextBox m_textBoxUser;
        private System.Windows.Forms.TextBox m_textBoxPassword;
        private System.Windows.Forms.Label labelUsername;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Label m_retypePassLabel;
        private System.Windows.Forms.TextBox m_retypePassTextBox;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CredentialsDialog));
            this.m_buttonOK = new System.Windows.Forms.Button();
            this.m_buttonCancel = new System.Windows.Forms.Button();
            this.m_checkBoxShowPassword = new System.Windows.Forms.CheckBox();
            this.m_textBoxUser = new System.Windows.Forms.TextBox();
            this.m_textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelUsername = new System.Windows.Forms.Label();
            this.labelPassword = new System.Windows.Forms.Label();
            this.m_retypePassLabel = new System.Windows.Forms.Label();
            this.m_retypePassTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // m_buttonOK
            // 
            resources.ApplyResources(this.m_buttonOK, "m_buttonOK");
            this.m_buttonOK.Name = "m_buttonOK";
            this.m_buttonOK.UseVisualStyleBackColor = true;
            this.m_buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // m_buttonCancel
            // 
            resources.ApplyResources(this.m_buttonCancel, "m_buttonCancel");
            this.m_buttonCancel.Name = "m_buttonCancel";
            this.m_buttonCancel.UseVisualStyleBackColor = true;
            this.m_buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // m_checkBoxShowPassword
            // 
            resources.ApplyResources(this.m_checkBoxShowPassword, "m_checkBoxShowPassword");
            this.m_checkBoxShowPassword.Checked = true;
            this.m_checkBoxShowPassword.CheckState = System.Windows.Forms.CheckState.Checked;
            this.m_checkBoxShowPassword.Name = "m_checkBoxShowPassword";
            this.m_checkBoxShowPassword.UseVisualStyleBackColor = true;
            this.m_checkBoxShowPassword.CheckedChanged += new System.EventHandler(this.checkBoxShowPassword_CheckedChanged);
            // 
            // m_textBoxUser
            // 
            resources.ApplyResources(this.m_textBoxUser, "m_textBoxUser");
            this.m_textBoxUser.Name = "m_textBoxUser";
            this.m_textBoxUser.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnEnterUsername);
            // 
            // m_textBoxPassword
            // 
            resources.ApplyResources(this.m_textBoxPassword, "m_textBoxPassword");
            this.m_textBoxPassword.Name = "m_textBoxPassword";
            this.m_textBoxPassword.UseSystemPasswordChar = true;
            this.m_textBoxPassword.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnEnterPassword);
            // 
            // labelUsername
            // 
            resources.ApplyResources(this.labelUsername, "labelUsername");
            this.labelUsername.Name = "labelUsername";
            // 
            // labelPassword
            // 
            resources.ApplyResources(this.labelPassword, "labelPassword");
            this.labelPassword.Name = "labelPassword";
            // 
            // m_retypePassLabel
            // 
            resources.ApplyResources(this.m_retypePassLabel, "m_retypePassLabel");
            this.m_retypePassLabel.Name = "m_retypePassLabel";
            // 
            // m_retypePassTextBox
            // 
            resources.ApplyResources(this.m_retypePassTextBox, "m_retypePassTextBox");
            this.m_retypePassTextBox.Name = "m_retypePassTextBox";
            this.m_retypePassTextBox.UseSystemPasswordChar = true;
            // 
            // CredentialsDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_retypePassTextBox);
            this.Controls.Add(this.m_retypePassLabel);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.labelUsername);
            this.Controls.Add(this.m_textBoxPassword);
            this.Controls.Add(this.m_textBoxUser);
            this.Controls.Add(this.m_checkBoxShowPassword);
            this.Controls.Add(this.m_buttonCancel);
            this.Controls.Add(this.m_buttonOK);
            this.Name = "CredentialsDialog";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
