namespace DordaNex
{
    partial class DeviceSettingsTreeView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceSettingsTreeView));
            this.m_devSetTreeView = new System.Windows.Forms.TreeView();
            this.filterLabel = new System.Windows.Forms.ToolStripLabel();
            this.m_filterTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toggleCollapseButton = new System.Windows.Forms.ToolStripButton();
            this.m_settingsTreeToolStrip = new System.Windows.Forms.ToolStrip();
            this.m_splitContainer = new System.Windows.Forms.SplitContainer();
            this.m_settingsTreeToolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_splitContainer)).BeginInit();
            this.m_splitContainer.Panel1.SuspendLayout();
            this.m_splitContainer.Panel2.SuspendLayout();
            this.m_splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_devSetTreeView
            // 
            resources.ApplyResources(this.m_devSetTreeView, "m_devSetTreeView");
            this.m_devSetTreeView.Name = "m_devSetTreeView";
            // 
            // filterLabel
            // 
            this.filterLabel.Name = "filterLabel";
            resources.ApplyResources(this.filterLabel, "filterLabel");
            // 
            // m_filterTextBox
            // 
            this.m_filterTextBox.Name = "m_filterTextBox";
            resources.ApplyResources(this.m_filterTextBox, "m_filterTextBox");
            this.m_filterTextBox.TextChanged += new System.EventHandler(this.filterTextBox_TextChanged);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // toggleCollapseButton
            // 
            resources.ApplyResources(this.toggleCollapseButton, "toggleCollapseButton");
            this.toggleCollapseButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toggleCollapseButton.Name = "toggleCollapseButton";
            this.toggleCollapseButton.Click += new System.EventHandler(this.toggleCollapseButton_Click);
            // 
            // m_settingsTreeToolStrip
            // 
            resources.ApplyResources(this.m_settingsTreeToolStrip, "m_settingsTreeToolStrip");
            this.m_settingsTreeToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.filterLabel,
            this.m_filterTextBox,
            this.toolStripSeparator1,
            this.toggleCollapseButton});
            this.m_settingsTreeToolStrip.Name = "m_settingsTreeToolStrip";
            // 
            // m_splitContainer
            // 
            resources.ApplyResources(this.m_splitContainer, "m_splitContainer");
            this.m_splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.m_splitContainer.Name = "m_splitContainer";
            // 
            // m_splitContainer.Panel1
            // 
            this.m_splitContainer.Panel1.Controls.Add(this.m_settingsTreeToolStrip);
            // 
            // m_splitContainer.Panel2
            // 
            this.m_splitContainer.Panel2.Controls.Add(this.m_devSetTreeView);
            // 
            // DeviceSettingsTreeView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_splitContainer);
            this.Name = "DeviceSettingsTreeView";
            this.Shown += new System.EventHandler(this.DeviceSettingsTreeView_Shown);
            this.m_settingsTreeToolStrip.ResumeLayout(false);
            this.m_settingsTreeToolStrip.PerformLayout();
            this.m_splitContainer.Panel1.ResumeLayout(false);
            this.m_splitContainer.Panel1.PerformLayout();
            this.m_splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_splitContainer)).EndInit();
            this.m_splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.TreeView m_devSetTreeView;
        private System.Windows.Forms.ToolStripLabel filterLabel;
        private System.Windows.Forms.ToolStripTextBox m_filterTextBox;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toggleCollapseButton;
        private System.Windows.Forms.ToolStrip m_settingsTreeToolStrip;
        private System.Windows.Forms.SplitContainer m_splitContainer;

    }
}
