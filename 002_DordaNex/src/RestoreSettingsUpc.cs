using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace DordaNex
{
    /// <summary>
    /// For restoring settings, instances of this class will process the Restore methodology
    /// </summary>
    public class RestoreSettingsUpc : BaseBackupRestoreUpc
    {
        int m_deviceRestoreCount;
        int m_deviceRestoreTotal;
        bool m_allPosted;
        bool m_cancelled;

        /// <summary>
        /// Constructor for RestoreSettingsUpc instances
        /// </summary>
        /// <param name="devices">Selected devices to restore backup config to</param>
        /// <param name="backupFolder">Root backup folder where all saved backup files are located</param>
        public RestoreSettingsUpc(IList<Device> devices, string backupFolder): base(devices, backupFolder)
        {
            DigestMessageBox = new DigestMessageBox(DordaNex.Properties.Resources.DeviceSettingsSent);
        }

        /// <summary>
        /// Dispose RestoreSettingsUpc
        /// </summary>
        public override void Dispose()
        {
        }

        /// <summary>
        /// Run the restore settings backup Upc
        /// </summary>
        public override void Run()
        {
            View = new BackupForm(this)
            {
                Title = DordaNex.Properties.Resources.RestoreSelectedDevices,
                ProgressLabel = DordaNex.Properties.Resources.PressStartRestore,
                BackupLocationLinkLabel = BackupFolder
            };
            // Run blocks until the dialog closes; View is cleared afterwards, so Start must only
            // run while it is shown, and the completion handler ignores later replies.
            using (View)
            {
                View.ShowDialog();
            }
            View = null;
        }

        /// <summary>
        /// Start restore process, go through all selected devices
        /// </summary>
        public override void Start()
        {
            View.ProgressStyle = ProgressBarStyle.Marquee;
            foreach (var device in Devices)
            {
                // Cancel only stops further posts; requests already sent still complete and are
                // counted.
                if(m_cancelled)
                    break;
                string backupFilePath = Path.Combine(BackupFolder, device.IPAddress + ".txt");
                if (File.Exists(backupFilePath))
                {
                    m_deviceRestoreTotal++;
                    HttpApiParameter apiParameter = device.GetHttpApi();
                    apiParameter.RequestCompleted += OnRestoreLoaded;
                    apiParameter.PostSettingsFile(device, backupFilePath);
                }
            }
            // Set after posting so a reply arriving mid-loop cannot close the view while the total
            // is still growing.
            m_allPosted = true;
            // With no files found no reply will ever arrive, so the view is closed here instead.
            if (m_deviceRestoreTotal == 0)
            {
                MessageBox.Show(DordaNex.Properties.Resources.BackupFilesNotFound, 
                    DordaNex.Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                View.Close();
            }
        }

        /// <summary>
        /// stop restore process
        /// </summary>
        public override void Cancel()
        {
            m_cancelled = true;
        }

        /// <summary>
        /// When a device restore file post request was completed
        /// add result message to digest message box and stop the restore proccess if it's done
        /// </summary>
        /// <param name="sender">HttpApiParameter object which is returned</param>
        private void OnRestoreLoaded(HttpApiParameter sender)
        {
            // Unsubscribed first so a reused HttpApiParameter does not call this handler twice.
            sender.RequestCompleted -= OnRestoreLoaded;
            
            // Any reply short of unreachable, unimplemented or incompatible proves the device is
            // on the network, so its IP error is cleared.
            if (sender.Error != ErrorCode.NOT_REACHABLE && sender.Error != ErrorCode.NOT_IMPLEMENTED && sender.Error != ErrorCode.INCOMPATIBLE_DEVICE)
            {
                sender.Target.Status_ipError = false;
                if(sender.Error != ErrorCode.SERVICE_UNAVAILABLE)
                    sender.Target.ClearMissingTrigger();
            }
            if (sender.Error != ErrorCode.NO_ERROR)
            {
                DigestMessageBox.AddErrorMessage(sender.Target.IPAddress + ": " + sender.Error);
            }
            m_deviceRestoreCount++;
            // Replies arriving after the dialog has closed find no view and are ignored.
            if (View == null)
                return;
            View.Title = string.Format(DordaNex.Properties.Resources.RestoreDeviceProgress, m_deviceRestoreCount, m_deviceRestoreTotal);
            // Closes only when every post has replied and the posting loop has finished.
            if (m_deviceRestoreCount == m_deviceRestoreTotal && m_allPosted)
            {
                View.ProgressStyle = ProgressBarStyle.Continuous;
                DigestMessageBox.ShowDialog();
                View.Close();
            }
        }
    }
}
