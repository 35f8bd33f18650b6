/*
 * Reads a device's parameter list over HTTP and copies brand, model, name, subnet, gateway,
 * firmware and MAC into an ArcsDeviceBE, then adds a default video input and audio input when the
 * device has none. FillDeviceInformation does the work synchronously. FillDeviceInformationAsync
 * registers the caller's task ID in m_userStateToLifetime and runs FillDeviceInformationWorker
 * through a delegate's asynchronous call. The worker calls FillDeviceInformation and posts a
 * FillDeviceAsyncCompletedEventArgs through the AsyncOperation, so FillDeviceInformationCompleted
 * is raised on the synchronization context that was current when the task was started. The logging
 * and HTTP seams must be supplied, through Initialize or the Seam setters, before either fill
 * call.
 */
namespace Obnenex.SA.ArcsDriver.RenvoTec
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.Net;
    using System.Threading;
    using Obnenex.SA.ArcsDriver.Common;
    using Obnenex.SA.ArcsDriver.HTTP;

    public class BC_FD_DeviceInformation : IBC_FD_DeviceInformation
    {
        #region [Fields & Constructor]

        /// <summary>
        /// Built once in the constructor and reused as the callback posted to the caller's context
        /// by every completed async operation.
        /// </summary>
        private SendOrPostCallback m_onFillDeviceInformationCompletedDelegate;
        private IArcsLogging m_log;
        private IArcsHTTP m_arcsHttp;

        public BC_FD_DeviceInformation()
        {
            m_onFillDeviceInformationCompletedDelegate = new SendOrPostCallback(FillDeviceInformationCompletedCallback);
        }
        #endregion

        #region [Implementations]

        #region [IDeviceInfo member implementations]

        public event EventHandler<FillDeviceAsyncCompletedEventArgs> FillDeviceInformationCompleted;

        #endregion

        #region [IBC_DeviceInformation member implementations]

        /// <summary>
        /// Setter-only alternative to Initialize; FillDeviceInformation uses m_log on its failure
        /// paths, so this setter or Initialize must run first.
        /// </summary>
        public IArcsLogging Seam_Logging
        {
            set
            {
                m_log = value;
            }
        }

        public IArcsHTTP Seam_ArcsHTTP
        {
            set
            {
                m_arcsHttp = value;
            }
        }

        #endregion [IBC_DeviceInformation member implementations]

        #region [IMake_DeviceInformation member implementations]

        public void Initialize(IArcsLogging logging, IArcsHTTP arcsHTTP)
        {
            m_log = logging;
            m_arcsHttp = arcsHTTP;
        }

        /// <summary>
        /// The device is passed by ref and updated field by field, so an exception partway through
        /// leaves the fields already written in place. The catch maps any exception to an error
        /// code through CommonErrorConvert, including a FormatException from IPAddress.Parse on a
        /// malformed subnet or gateway.
        /// </summary>
        public ArcsErrorCode FillDeviceInformation(ref ArcsDeviceBE device)
        {
            try
            {
                var values = m_arcsHttp.GetHTTPVars(string.Empty, ConstValues.URI_FORMATTER_HTTP_GET, device.IPAddress, device.UserName, device.Password);
                // Returns before any field is written, so a rejected login leaves the device
                // unchanged.
                if (values.Count == 0)
                {
                    m_log.Error("BCxx_FDxx - FillDeviceInformation; got empty response, so this is a user account, not an administrator account.");
                    return ArcsErrorCode.SYS_RESULT_InvalidAuthentication;
                }

                string brand = GetValue(values, ConstValues.KEY_BRAND);
                // The brand is compared case-insensitively. A missing brand yields null, which
                // never equals the supported brand, so the device is returned unchanged.
                if (!ConstValues.SUPPORTED_BRAND.Equals(brand, StringComparison.OrdinalIgnoreCase))
                {
                    return ArcsErrorCode.SYS_RESULT_UnsupportedBrand;
                }
                device.Brand = brand;
                device.WebPage = device.IPAddress.ToString();

                // Device Model Name
                device.Model = GetValue(values, ConstValues.KEY_PROD_SHORTNAME);
                if (string.IsNullOrEmpty(device.Model))
                    device.Model = ConstValues.MODEL_NAME_UNKNOWN;

                // Device Name
                device.Name = GetValue(values, ConstValues.KEY_DEVICE_NAME);
                if (string.IsNullOrEmpty(device.Name) || ConstValues.DEFAULT_DEVICE_NAME == device.Name)
                {
                    device.Name = string.Format(CultureInfo.InvariantCulture, ConstValues.FORMATTER_DEVICE_NAME, device.Model, Properties.Resources.on, device.IPAddress);
                }

                string subnet = GetValue(values, ConstValues.KEY_SUBNET);
                if (!string.IsNullOrEmpty(subnet) && !string.IsNullOrWhiteSpace(subnet))
                {
                    device.Subnet = IPAddress.Parse(subnet);
                }
                else
                {
                    device.Subnet = IPAddress.Parse("0.0.0.0");
                }

                string gateway = GetValue(values, ConstValues.KEY_GATEWAY);
                if (!string.IsNullOrEmpty(gateway) && !string.IsNullOrWhiteSpace(gateway))
                {
                    device.Gateway = IPAddress.Parse(gateway);
                }
                else
                {
                    device.Gateway = IPAddress.Parse("0.0.0.0");
                }

                string firmware = GetValue(values, ConstValues.KEY_FIRMWARE);
                if (!string.IsNullOrEmpty(firmware) && !string.IsNullOrWhiteSpace(firmware))
                {
                    device.Firmware = firmware;
                }
                else
                {
                    device.Firmware = "N/A";
                }

                // Device MAC Address & Serial Number
                string mac = GetValue(values, ConstValues.KEY_MAC_ADDRESS);
                // The serial number is the MAC with its colons removed; for example,
                // 00:11:22:33:44:55 becomes 001122334455.
                if (!string.IsNullOrEmpty(mac) && !string.IsNullOrWhiteSpace(mac))
                {
                    device.MACAddress = mac;
                    device.SerialNumber = mac.Replace(":", "");
                }
                else
                {
                    device.MACAddress = "N/A";
                    device.SerialNumber = "N/A";
                }

                // These calls come after Name is final because each added input copies the device
                // name.
                AddVideoInput(ref device);
                AddAudioInput(ref device);

                return ArcsErrorCode.SYS_RESULT_NoError;
            }
            catch (Exception ex)
            {
                return CommonErrorConvert.Convert(ex, m_log, device);
            }
        }

        /// <summary>
        /// A duplicate task ID throws ArgumentException here, on the caller's thread, before the
        /// worker starts. Otherwise the method returns at once, and the result arrives only through
        /// FillDeviceInformationCompleted.
        /// </summary>
        public void FillDeviceInformationAsync(ArcsDeviceBE device, object taskID)
        {
            FillDeviceInformationHandler workerDelegate = new FillDeviceInformationHandler(FillDeviceInformationWorker);
            workerDelegate.BeginInvoke(device, CreateAsyncOperation(taskID), new AsyncCallback(FillDeviceInformationAsyncCallback), workerDelegate);
        }

        #endregion [IBC_DeviceInformation member implementations]

        #endregion [Implementations]

        #region [Private Supports]

        /// <summary>
        /// Recovers the delegate from AsyncState and calls EndInvoke to finish the asynchronous
        /// call; an exception thrown by the worker itself would resurface here.
        /// </summary>
        private void FillDeviceInformationAsyncCallback(IAsyncResult asyncRes)
        {
            FillDeviceInformationHandler del = (FillDeviceInformationHandler)asyncRes.AsyncState;
            del.EndInvoke(asyncRes);
        }

        /// <summary>
        /// Adds an input only when the list is empty, so filling the same device again does not
        /// duplicate it; the single input uses physical input 1.
        /// </summary>
        private void AddVideoInput(ref ArcsDeviceBE device)
        {
            if (device.VideoInputs.Count > 0)
                return;

            ArcsVideoInputBE input = new ArcsVideoInputBE(Guid.NewGuid());
            input.Name = device.Name;
            input.DeviceID = device.ID;
            input.PhysicalInput = 1;
            device.VideoInputs.Add(input);
        }

        /// <summary>
        /// Follows the same rule as AddVideoInput, creating audio input 1 for the device.
        /// </summary>
        private void AddAudioInput(ref ArcsDeviceBE device)
        {
            if (device.AudioInputs.Count > 0)
                return;

            ArcsAudioInputBE input = new ArcsAudioInputBE(device.ID, 1);
            input.Name = device.Name;
            device.AudioInputs.Add(input);
        }

        /// <summary>
        /// Keys come back with a prefix, so Brand.Brand is looked up as root.Brand.Brand; an absent
        /// key returns null.
        /// </summary>
        private static string GetValue(Dictionary<string, string> keyValues, string key)
        {
            string full = string.Format(CultureInfo.InvariantCulture, ConstValues.KEY_PREFIX, key);
            if (keyValues.ContainsKey(full))
                return keyValues[full];
            return null;
        }

        /// <summary>
        /// AsyncOperationManager.CreateOperation captures the current SynchronizationContext, which
        /// is where the completion event is later raised. The ref-flag form of Monitor.Enter lets
        /// finally release the lock only if it was actually acquired.
        /// </summary>
        private AsyncOperation CreateAsyncOperation(object taskId)
        {
            AsyncOperation result = AsyncOperationManager.CreateOperation(taskId);
            bool isSuccess = false;
            try
            {
                Monitor.Enter(m_userStateToLifetime.SyncRoot, ref isSuccess);
                if (m_userStateToLifetime.Contains(taskId))
                {
                    throw new ArgumentException("Task ID parameter must be unique", "taskId");
                }
                m_userStateToLifetime[taskId] = result;
            }
            finally
            {
                if (isSuccess)
                {
                    Monitor.Exit(m_userStateToLifetime.SyncRoot);
                }
            }
            return result;
        }

        /// <summary>
        /// The task counts as active while its ID still maps to an entry, since HybridDictionary
        /// returns null for a missing key. If the task is inactive at the start, the fill is
        /// skipped. The state read after the fill sets the canceled flag that is passed on.
        /// </summary>
        void FillDeviceInformationWorker(ArcsDeviceBE device, AsyncOperation asyncOp)
        {
            Exception e = null;
            // Check that the task is still active
            // The operation may have been cancelled before
            // the worker thread was scheduled.
            ArcsErrorCode errorCode = ArcsErrorCode.SYS_RESULT_NoError;

            bool isActive;
            lock (m_userStateToLifetime.SyncRoot)
            {
                isActive = null != m_userStateToLifetime[asyncOp.UserSuppliedState];
            }
            if (isActive)
            {
                try
                {
                    errorCode = this.FillDeviceInformation(ref device);
                }
                catch (Exception ex)
                {
                    e = ex;
                }
            }

            lock (m_userStateToLifetime.SyncRoot)
            {
                isActive = null != m_userStateToLifetime[asyncOp.UserSuppliedState];
            }
            this.CompleteFillDeviceInformation(device, errorCode, e, !isActive, asyncOp);
        }

        /// <summary>
        /// Removing the entry frees the task ID for reuse. PostOperationCompleted delivers the
        /// event args to the captured context and also ends the AsyncOperation, so nothing can be
        /// posted to it again.
        /// </summary>
        private void CompleteFillDeviceInformation(ArcsDeviceBE device, ArcsErrorCode errorCode, Exception exception, bool canceled, AsyncOperation asyncOp)
        {
            if (!canceled)
            {
                bool isSuccess = false;
                try
                {
                    Monitor.Enter(m_userStateToLifetime.SyncRoot, ref isSuccess);
                    m_userStateToLifetime.Remove(asyncOp.UserSuppliedState);
                }
                finally
                {
                    if (isSuccess)
                    {
                        Monitor.Exit(m_userStateToLifetime.SyncRoot);
                    }
                }
            }
            var e = new FillDeviceAsyncCompletedEventArgs(device, errorCode, exception, canceled, asyncOp.UserSuppliedState);
            asyncOp.PostOperationCompleted(m_onFillDeviceInformationCompletedDelegate, e);
        }

        /// <summary>
        /// Runs on the captured context. The args are cast with as, so a state of any other type
        /// reaches the handlers as null.
        /// </summary>
        private void FillDeviceInformationCompletedCallback(Object operationState)
        {
            if (this.FillDeviceInformationCompleted != null)
            {
                this.FillDeviceInformationCompleted(this, operationState as FillDeviceAsyncCompletedEventArgs);
            }
        }

        private delegate void FillDeviceInformationHandler(ArcsDeviceBE device, AsyncOperation asyncOp);

        /// <summary>
        /// Maps each pending task ID to its AsyncOperation. Every access locks on SyncRoot because
        /// the caller's thread and the worker threads touch it concurrently.
        /// </summary>
        private HybridDictionary m_userStateToLifetime = new HybridDictionary();
        #endregion
    }
}
