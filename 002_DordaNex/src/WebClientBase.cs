/*
 * Base WebClient for uploading a file to one device. It holds the device, the file name and the
 * upload outcome: completion, reboot, error code and message. Subclasses start the upload in
 * StartFileUploadAsync, handle the result in OnUploadFileCompleted and announce the end through
 * RaiseFileUploadAsyncCompleted. SetCredentials should run before an upload so requests carry the
 * device credentials. BytesSent and TotalBytes are plain settable values for progress reporting.
 */
using System;
using System.Net;
using Obnenex.SA.ArcsDriver.HTTP;

namespace DordaNex
{
    public abstract class WebClientBase : WebClient
    {
        public abstract void StartFileUploadAsync();

        protected CredentialCache m_credentialCache;
        protected Device m_device;
        protected String m_message = string.Empty;
        protected String m_uploadFile;
        protected Uri m_url;
        /// <summary>
        /// Stays false until set, either by a subclass or through UploadCompleted.
        /// </summary>
        protected bool m_uploadCompleted = false;
        protected bool m_reboot = false;
        /// <summary>
        /// Starts as None, so no error is reported until a subclass sets one.
        /// </summary>
        protected ErrorCode m_errorCode = ErrorCode.None;

        public WebClientBase(Device device, String filename)
        {
            m_device = device;
            m_uploadFile = filename;
        }

        public void SetCredentials(string username, string password)
        {
            System.Text.StringBuilder url = new System.Text.StringBuilder();
            url.Append("http://");
            url.Append(m_device.IPAddress.ToString());
            Uri deviceUri = new Uri(url.ToString());

            m_credentialCache = CredentialCacheProvider.CreateCredentialCache(deviceUri, username, password);
            // Assigning to WebClient.Credentials makes every later request from this client use
            // the cache.
            Credentials = m_credentialCache;
        }

        public bool UploadCompleted
        {
            get { return m_uploadCompleted; }
            set { m_uploadCompleted = value; }
        }

        protected abstract void OnUploadFileCompleted(object sender, UploadFileCompletedEventArgs args);

        public bool Rebooting
        {
            get { return m_reboot; }
            set { m_reboot = value; }
        }

        public ErrorCode ErrorCode
        {
            get { return m_errorCode; }
        }

        public string Message
        {
            get { return m_message; }
        }

        public Device Device
        {
            get { return m_device; }
        }

        /// <summary>
        /// Occurs when async update is finished
        /// </summary>
        public event EventHandler<EventArgs> FileUploadAsyncCompleted;

        protected virtual void RaiseFileUploadAsyncCompleted()
        {
            // Copying to a local means a subscriber removed after the null check cannot cause a
            // null invocation.
            EventHandler<EventArgs> handler = FileUploadAsyncCompleted;

            if (handler != null)
            {
                EventArgs args = new EventArgs();

                handler(this, args);
            }
        }

        /// <summary>
        /// Returns the bytes sent to the Server
        /// </summary>
        public Int64 BytesSent { get;  set; }

        /// <summary>
        /// Returns the file size
        /// </summary>
        public Int64 TotalBytes { get; set; }
    }

}
