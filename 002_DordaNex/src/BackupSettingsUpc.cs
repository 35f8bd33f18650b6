/*
 * Backs up the plain settings of each device into one text file per device while a dialog shows
 * progress. Run builds the dialog and blocks in ShowDialog. The dialog's Start runs BackupSettings
 * on a BackgroundWorker, which reports progress after each device and checks for cancellation
 * between devices. Per-device failures are collected in DigestMessageBox, which the completion
 * handler shows before it closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace DordaNex
{
    public class BackupSettingsUpc : BaseBackupRestoreUpc
    {
        private bool m_alreadyDisposed;
        private readonly BackgroundWorker m_bgWorker = new BackgroundWorker();

        public BackupSettingsUpc(IList<Device> devices, string backupFolder) : base(devices, backupFolder)
        {
            DigestMessageBox = new DigestMessageBox(Properties.Resources.Ready);
            InitializeBackgroundWorker();
        }

        private void InitializeBackgroundWorker()
        {
            m_bgWorker.WorkerReportsProgress = true;
            m_bgWorker.WorkerSupportsCancellation = true;
            m_bgWorker.DoWork += OnBackgroundWorkerDoWork;
            m_bgWorker.ProgressChanged += OnBackgroundWorkerProgressChanged;
            m_bgWorker.RunWorkerCompleted += OnBackgroundWorkerCompleted;
        }

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // This guard makes repeated Dispose calls harmless, and the worker is disposed only
            // when isDisposing is true.
            if (m_alreadyDisposed)
                return;

            if (isDisposing)
                m_bgWorker.Dispose();

            m_alreadyDisposed = true;
        }

        public override void Run()
        {
            // A single device gets a title with its IP address and name, while zero or several
            // devices get the generic title.
            var title = Devices.Count == 1
                ? string.Format(Properties.Resources.BackupSettingsForDevice, Devices[0].IPAddress, Devices[0].DeviceName)
                : Properties.Resources.BackupSelectedDevices;

            // The using block disposes the form once ShowDialog returns, whether the backup
            // finished or the user closed the dialog.
            using (View = new BackupForm(this) { Title = title, ProgressLabel = Properties.Resources.PressStartBackup, BackupLocationLinkLabel = BackupFolder })
            {
                View.ShowDialog();
            }

            // Clearing View makes the worker handlers, which all check it, ignore events that
            // arrive after the dialog has gone.
            View = null;
        }

        public override void Start()
        {
            // RunWorkerAsync throws if the worker is already running, so a second Start while busy
            // is ignored.
            if (m_bgWorker.IsBusy)
                return;

            View.ProgressLabel = Properties.Resources.BackupRunning;
            View.ProgressStyle = ProgressBarStyle.Blocks;
            m_bgWorker.RunWorkerAsync();
        }

        public override void Cancel()
        {
            // CancelAsync only sets CancellationPending, and BackupSettings checks that before
            // each device, so the device being read finishes first.
            if (m_bgWorker.IsBusy && m_bgWorker.WorkerSupportsCancellation)
                m_bgWorker.CancelAsync();
        }

        private void OnBackgroundWorkerDoWork(object sender, DoWorkEventArgs args)
        {
            if (View == null)
                return;

            // This runs on the worker thread, and an exception thrown here arrives in
            // OnBackgroundWorkerCompleted as args.Error.
            BackupSettings(ref args);
        }

        private void OnBackgroundWorkerProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            if (View == null)
                return;

            View.ProgressValue = args.ProgressPercentage;
        }

        private void OnBackgroundWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            if (View == null)
                return;

            if (args.Cancelled)
            {
                View.ProgressLabel = Properties.Resources.Cancelled;
                View.ProgressValue = 0;
            }
            else if (args.Error != null)
            {
                var message = string.Format(Properties.Resources.ErrorOccuredMessage, args.Error.Message);
                DigestMessageBox.AddErrorMessage(message);
            }
            else
            {
                View.ProgressLabel = Properties.Resources.Ready;
                View.ProgressValue = 100;
            }
            // The digest also holds the per-device errors gathered by BackupSettings, so it can
            // appear after a cancelled or otherwise successful run.
            if (DigestMessageBox.hasErrors)
                DigestMessageBox.ShowDialog();
            View.Close();
        }

        private void BackupSettings(ref DoWorkEventArgs args)
        {
            var backupCounter = 0;
            foreach (var device in Devices)
            {
                // Each device gets its own file, named by its IP address in the backup folder, and
                // the writer below overwrites it in ASCII.
                var settingFileNamePath = Path.Combine(BackupFolder, device.IPAddress + ".txt");
                if (m_bgWorker.CancellationPending)
                {
                    // Setting Cancel makes the completed event report Cancelled, and devices not
                    // yet reached keep their old files.
                    args.Cancel = true;
                    break;
                }

                // The file is written only when the settings came: a failed device keeps its
                // previous backup.
                List<string> deviceConfigurationSettings;
                var errorCode = GetDeviceSettings(device, out deviceConfigurationSettings);
                if (errorCode == ErrorCode.OK && deviceConfigurationSettings != null)
                {
                    using (var streamWriter = new StreamWriter(settingFileNamePath, false, Encoding.ASCII))
                    {
                        streamWriter.AutoFlush = false;
                        foreach (var setting in deviceConfigurationSettings)
                        {
                            streamWriter.WriteLine(setting);
                        }
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                }
                else
                {
                    DigestMessageBox.AddErrorMessage(CreateErrorMessage(errorCode, device));
                }

                backupCounter++;
                // Failed devices are counted too, so the bar still reaches 100. With 3 devices the
                // reports are 33, 66 and 100, because the int cast truncates.
                var progressPercentage = (int)(((float)backupCounter / Devices.Count) * 100d);
                m_bgWorker.ReportProgress(progressPercentage);
            }
        }

        private static ErrorCode GetDeviceSettings(Device device, out List<string> settings)
        {
            // Starting from null lets the caller detect a call that returns OK without filling the
            // list.
            settings = null;
            return device.GetHttpApi().GetAllPlainSettings(device, ref settings);
        }

        private static string CreateErrorMessage(ErrorCode errorCode, Device device)
        {
            switch (errorCode)
            {
                // This case is reached when the call returned OK but left the settings null, since
                // BackupSettings sends that case here.
                case ErrorCode.OK:
                    return string.Format(Properties.Resources.CouldNotRetrieveSettings, device.IPAddress);
                case ErrorCode.UNAUTHORIZED:
                    return string.Format(Properties.Resources.IncorrectCredentialsForDevice, device.IPAddress);
                case ErrorCode.INCOMPATIBLE_DEVICE:
                case ErrorCode.NOT_IMPLEMENTED:
                    return string.Format(Properties.Resources.IncompatibleOperationForDevice, device.IPAddress);
                default:
                    return string.Format(Properties.Resources.UnreachableForDevice, device.IPAddress);
            }
        }

    }
}
