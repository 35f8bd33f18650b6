/*
 * Imports devices by IP address, either a single address or a file of addresses, and reports the
 * end through ImportFinished. StartDetecting offers to clear the current list, removes duplicate
 * addresses and drops addresses already listed, then starts a device detector and a timeout timer
 * together. Each detected address is removed from the remaining list and advances the progress
 * bar. The import ends when no addresses remain or the timer ticks, whichever comes first.
 * HandleImportFinished then stops both, adds each undetected address as a bare device, shows a
 * warning, hides the progress bar and raises ImportFinished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using Obnenex.SA.ArcsDriver.Common;
using DordaNex.Properties;

namespace DordaNex
{
    public class ImportDevicesFormUPC
    {
        /// <summary>
        /// The timeout is 10 s plus 2 s per distinct address, capped at 30 s.
        /// </summary>
        private const int DEFAULT_TIMEOUT_IN_SECONDS = 10;
        private const int TIMEOUT_PER_DEVICE_IN_SECONDS = 2;
        private const int MAX_TIMEOUT_IN_SECONDS = 30;
        private const int MILLISECONDS_IN_ONE_SECOND = 1000;

        /// <summary>
        /// Raised when an import ends, and also when the file to import does not exist.
        /// </summary>
        public event EventHandler ImportFinished;

        private readonly DeviceListData m_deviceList;
        private readonly DeviceDetector m_deviceDetector;
        /// <summary>
        /// Lets HandleImportFinished run once per scan, even when the timer tick and the last
        /// detection both reach it.
        /// </summary>
        private bool m_isDetecting = false;
        private readonly ActionProgress m_progressBar;
        private List<IPAddress> m_remainingDevices;
        /// <summary>
        /// Counts distinct addresses, including those already listed, so these count as done from
        /// the start. With 4 addresses and 1 already listed, progress starts at 1 of 4.
        /// </summary>
        private int m_totalDevicesToFind;
        public bool DeviceScanWasStarted { get; private set; }

        private readonly ResourceManager m_resourceManager = new ResourceManager("DordaNex.LocalizationStrings",
            Assembly.GetExecutingAssembly());
        private readonly Timer m_timer = new Timer();

        public ImportDevicesFormUPC(DeviceListData deviceList,
            DeviceDetector deviceDetector, ActionProgress progressBar)
        {
            m_deviceList = deviceList;
            m_deviceDetector = deviceDetector;
            m_progressBar = progressBar;
        }

        public void ImportSingleDevice(IPAddress target)
        {
            DeviceScanWasStarted = true;
            StartDetecting(new List<IPAddress> { target });
        }

        public bool ImportDevicesFromFile(string filename)
        {
            if (!File.Exists(filename))
            {
                string warningString = m_resourceManager.GetString("Warning");
                string messageString = string.Format(Resources.FileNotFound, filename);
                MessageBox.Show(messageString, warningString, MessageBoxButtons.OK,
                    MessageBoxIcon.Exclamation);
                // A missing file still raises ImportFinished, so listeners see an end, but
                // DeviceScanWasStarted is left unchanged.
                FireImportFinishedEvent();

                return false;
            }
            DeviceScanWasStarted = true;
            StartDetecting(ReadIpAddressesFromFile(filename));

            return true;
        }

        private void OnDeviceDetected(IPAddress address)
        {
            // Ignores addresses that were not requested, were already listed or were already
            // reported.
            if (!m_remainingDevices.Contains(address))
            {
                return;
            }
            m_remainingDevices.Remove(address);
            UpdateProgressBar();

            if (m_remainingDevices.Count == 0)
            {
                HandleImportFinished();
            }
        }

        private void OnTimerExpired(object sender, EventArgs e)
        {
            HandleImportFinished();
        }

        private void StartDetecting(List<IPAddress> addresses)
        {
            ClearDeviceList();

            m_remainingDevices = addresses.Distinct().ToList();

            m_totalDevicesToFind = m_remainingDevices.Count;

            m_progressBar.Progress = 0;
            m_progressBar.ProgressCount = m_totalDevicesToFind;
            m_progressBar.SetActionText(Resources.ImportingDevices);
            m_progressBar.Show();

            // If every address is already listed, the list is empty here and the import ends
            // right after the start below.
            m_remainingDevices = m_remainingDevices.Where(i => !m_deviceList.Exists(i)).ToList();
            // An empty or fully listed input still shows the progress bar and starts the timer and
            // detector, then finishes at once below.
            bool nothingToDetect = m_remainingDevices.Count == 0;

            UpdateProgressBar();

            StartTimer();
            StartDetector();

            // Set before the immediate finish, because HandleImportFinished does nothing while
            // this flag is false.
            m_isDetecting = true;
            if (nothingToDetect)
            {
                HandleImportFinished();
            }
        }

        private void ClearDeviceList()
        {
            if (m_deviceList.Count <= 0) return;

            string warningString = m_resourceManager.GetString("Warning");
            string messageString = Resources.DeleteDevices;
            var dialogResult = MessageBox.Show(messageString, warningString,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);
            // Answering No keeps the existing devices, and the filter in StartDetecting then skips
            // their addresses.
            if (dialogResult == DialogResult.Yes)
            {
                m_deviceList.ClearList();
            }
        }

        private void UpdateProgressBar()
        {
            m_progressBar.Progress = m_totalDevicesToFind - m_remainingDevices.Count;
        }

        private void HandleImportFinished()
        {
            if (!m_isDetecting)
            {
                return;
            }

            m_isDetecting = false;

            // Unsubscribing before stopping means late detections or ticks no longer reach this
            // scan.
            StopDetector();
            StopTimer();

            if (m_remainingDevices.Count > 0)
            {
                m_remainingDevices.ForEach(address =>
                    {
                        // Each undetected address becomes a placeholder device with a new Guid and
                        // only its IP address set, so it still appears in the list.
                        var device = new ArcsDeviceBE(Guid.NewGuid()) { IPAddress = address };

                        m_deviceList.AddDeviceFromDatabase(device, false, false, string.Empty);
                    });

                ImportDevicesWarningBox.Show(m_remainingDevices);
            }
            m_progressBar.Hide();
            FireImportFinishedEvent();
        }

        private void StartDetector()
        {
            m_deviceDetector.DeviceDetected += OnDeviceDetected;
            m_deviceDetector.StartDetection(m_remainingDevices.ToList());
        }

        private void StopDetector()
        {
            m_deviceDetector.DeviceDetected -= OnDeviceDetected;
            m_deviceDetector.StopDetection();
        }

        private void StartTimer()
        {
            // Tick is subscribed on each start and unsubscribed in StopTimer, so only one handler
            // is attached at a time.
            m_timer.Tick += OnTimerExpired;
            // 5 addresses give 10 + 10 = 20 s; 12 addresses give 34 s, which is capped to 30 s.
            int timeoutInSeconds = DEFAULT_TIMEOUT_IN_SECONDS + (m_totalDevicesToFind * TIMEOUT_PER_DEVICE_IN_SECONDS);
            timeoutInSeconds = Math.Min(timeoutInSeconds, MAX_TIMEOUT_IN_SECONDS);
            m_timer.Interval = timeoutInSeconds * MILLISECONDS_IN_ONE_SECOND;
            m_timer.Start();
        }

        private void StopTimer()
        {
            m_timer.Tick -= OnTimerExpired;
            m_timer.Stop();
        }

        private void FireImportFinishedEvent()
        {
            if (ImportFinished != null)
            {
                ImportFinished(this, EventArgs.Empty);
            }
        }

        private static List<IPAddress> ReadIpAddressesFromFile(string filename)
        {
            List<IPAddress> ipAddresses = new List<IPAddress>();

            using (StreamReader streamReader = new StreamReader(filename))
            {
                string line;
                while ((line = streamReader.ReadLine()) != null)
                {
                    IPAddress address;
                    // Expects one address per line. Lines that fail validation are skipped without
                    // notice, and duplicates are removed later in StartDetecting.
                    if (SubnetLogic.IsIpAddressValid(line, out address))
                    {
                        ipAddresses.Add(address);
                    }
                }
            }

            return ipAddresses;
        }
    }
}
