using System;
using System.Windows.Forms;

namespace DordaNex
{
    /// <summary>
    /// The dialog that shows a backup or restore run (BackupForm).
    /// </summary>
    public interface IBackupRestoreView : IDisposable
    {
        string Title { set; }

        string ProgressLabel { set; }

        ProgressBarStyle ProgressStyle { set; }

        int ProgressValue { set; }

        string BackupLocationLinkLabel { set; }

        DialogResult ShowDialog();

        void Close();
    }

    /// <summary>
    /// The presenter of a backup or restore run; Run shows the view and returns when it closes.
    /// </summary>
    public interface IBackupRestoreUpc : IDisposable
    {
        void Run();

        void Start();

        void Cancel();

        void OpenBackupFolderLocation();
    }
}
