using System;
using System.Net;

namespace DordaNex
{
    /// <summary>
    /// Uploads a firmware file to a device of the Obnenex HTTP family as a multipart POST. After a
    /// good upload the device reboots (Rebooting).
    /// </summary>
    public class ObnenexWebClient : WebClientBase
    {
        /// <summary>
        /// The upload resource, beside the family's other /api/ resources.
        /// </summary>
        private const string UPGRADE_PATH = "/api/upgrade.cgi";

        public ObnenexWebClient(Device device, string filename) : base(device, filename)
        {
            m_url = new Uri("http://" + device.IPAddress + UPGRADE_PATH);
            UploadFileCompleted += OnUploadFileCompleted;
        }

        public override void StartFileUploadAsync()
        {
            SetCredentials(m_device.UserName, m_device.Password);
            UploadFileAsync(m_url, "POST", m_uploadFile);
        }

        protected override void OnUploadFileCompleted(object sender, UploadFileCompletedEventArgs args)
        {
            UploadFileCompleted -= OnUploadFileCompleted;
            m_uploadCompleted = true;
            if (args.Cancelled)
            {
                m_errorCode = ErrorCode.NOT_REACHABLE;
            }
            else if (args.Error != null)
            {
                m_message = args.Error.Message;
                WebException webException = args.Error as WebException;
                HttpWebResponse response = webException != null ? webException.Response as HttpWebResponse : null;
                m_errorCode = HttpApiParameter.ConvertHttpApiExceptionToErrorCode(args.Error, response != null ? response.StatusCode : 0);
            }
            else
            {
                m_errorCode = ErrorCode.OK;
                m_reboot = true;
            }
            RaiseFileUploadAsyncCompleted();
        }
    }
}
