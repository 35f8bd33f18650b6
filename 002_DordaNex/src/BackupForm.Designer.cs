namespace DordaNex
{
    partial class BackupForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ProgressBar m_backupProgressBar;
        private System.Windows.Forms.Label m_backupLabel;
        private System.Windows.Forms.Button m_startButton;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.LinkLabel backupLocationLinkLabel;
        private System.Windows.Forms.Label label1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(BackupForm));
            m_backupProgressBar = new System.Windows.Forms.ProgressBar();
            m_backupLabel = new System.Windows.Forms.Label();
            m_startButton = new System.Windows.Forms.Button();
            m_cancelButton = new System.Windows.Forms.Button();
            backupLocationLinkLabel = new System.Windows.Forms.LinkLabel();
            label1 = new System.Windows.Forms.Label();
            SuspendLayout();

            resources.ApplyResources(m_backupProgressBar, "m_backupProgressBar");
            m_backupProgressBar.Name = "m_backupProgressBar";
            m_backupProgressBar.Step = 1;

            resources.ApplyResources(m_backupLabel, "m_backupLabel");
            m_backupLabel.Name = "m_backupLabel";

            resources.ApplyResources(m_startButton, "m_startButton");
            m_startButton.Name = "m_startButton";
            m_startButton.UseVisualStyleBackColor = true;
            m_startButton.Click += OnStartButtonClicked;

            resources.ApplyResources(m_cancelButton, "m_cancelButton");
            m_cancelButton.Name = "m_cancelButton";
            m_cancelButton.UseVisualStyleBackColor = true;
            m_cancelButton.Click += OnCancelButtonClicked;

            backupLocationLinkLabel.AutoEllipsis = true;
            resources.ApplyResources(backupLocationLinkLabel, "backupLocationLinkLabel");
            backupLocationLinkLabel.Name = "backupLocationLinkLabel";
            backupLocationLinkLabel.TabStop = true;
            backupLocationLinkLabel.LinkClicked += OnBackupLocationLinkClicked;

            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";

            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(label1);
            Controls.Add(backupLocationLinkLabel);
            Controls.Add(m_cancelButton);
            Controls.Add(m_startButton);
            Controls.Add(m_backupLabel);
            Controls.Add(m_backupProgressBar);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "BackupForm";
            FormClosing += OnFormClosing;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
