/*
 * Holds the device list and backup folder shared by the backup and restore controllers, creating
 * the folder at construction if it is missing. The dialog lifecycle (Run, Start, Cancel, Dispose)
 * is left to subclasses.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace DordaNex
{
    /// <summary>
    /// Base Upc for backup/Restore settings User Process Controller
    /// </summary>
    public abstract class BaseBackupRestoreUpc : IBackupRestoreUpc
    {
        public IList<Device> Devices { get; private set; }
        public string BackupFolder { get; private set; }
        protected DigestMessageBox DigestMessageBox { get; set; }
        protected IBackupRestoreView View { get; set; }

        protected BaseBackupRestoreUpc(IList<Device> devices, string backupFolder)
        {
            Devices = devices;
            CreateBackupFolder(backupFolder);
        }

        private void CreateBackupFolder(string backupFolder)
        {
            BackupFolder = backupFolder;
            if (!Directory.Exists(BackupFolder))
            {
                Directory.CreateDirectory(BackupFolder);
            }
        }

        /// <summary>
        /// Open backup folder in Explorer
        /// </summary>
        public void OpenBackupFolderLocation()
        {
            // Process.Start with a folder path hands it to the shell, which opens it in the
            // default file browser.
            Process.Start(BackupFolder);
        }

        public abstract void Dispose();
        public abstract void Run();
        public abstract void Start();
        public abstract void Cancel();
    }
}
