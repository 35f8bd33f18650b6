/*
 * Implements a fixed-size backup dialog that forwards user actions to the presenter passed in. It
 * exposes write-only properties that the presenter uses to set the title, label, progress bar and
 * folder link. Pressing Start disables Start and enables Cancel before asking the presenter to
 * start. Any close, whether from Cancel or from the presenter, asks the presenter to cancel.
 */
using System;
using System.Windows.Forms;

namespace DordaNex
{
    public partial class BackupForm : Form, IBackupRestoreView
    {
        private readonly IBackupRestoreUpc m_upc;

        public BackupForm(IBackupRestoreUpc upc)
        {
            m_upc = upc;
            InitializeComponent();
            // The dialog starts idle, with Start enabled and Cancel disabled.
            ToggleStartCancelButtons(false);
        }

        public string Title { set { Text = value; } }

        public string ProgressLabel { set { m_backupLabel.Text = value; } }

        public ProgressBarStyle ProgressStyle { set { m_backupProgressBar.Style = value; } }

        public int ProgressValue { set { m_backupProgressBar.Value = value; } }

        public string BackupLocationLinkLabel { set { backupLocationLinkLabel.Text = value; } }

        private void OnCancelButtonClicked(object sender, EventArgs e)
        {
            // Closing raises FormClosing, so a running job is cancelled through OnFormClosing
            // rather than here.
            Close();
        }

        private void OnStartButtonClicked(object sender, EventArgs e)
        {
            ToggleStartCancelButtons(true);
            m_upc.Start();
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            m_upc.Cancel();
        }

        private void OnBackupLocationLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            m_upc.OpenBackupFolderLocation();
        }

        private void ToggleStartCancelButtons(bool isInProgress)
        {
            m_startButton.Enabled = !isInProgress;
            m_cancelButton.Enabled = isInProgress;
        }

        /// <summary>
        /// These explicit implementations let the view interface reach the Form's own ShowDialog
        /// and Close.
        /// </summary>
        DialogResult IBackupRestoreView.ShowDialog()
        {
            return ShowDialog();
        }

        void IBackupRestoreView.Close()
        {
            Close();
        }
    }
}
