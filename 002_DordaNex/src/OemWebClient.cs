/*
 * Uploads a file to an OEM device in three steps chained by completion callbacks: a before-upgrade
 * request, the file post, then an after-upgrade call. StartFileUploadAsync starts the first step,
 * BeforeUpgradeCompleted starts the post only on success, and OnUploadCompleted runs the
 * after-upgrade step. Each step stores its result in m_errorCode, and a failed step or the final
 * step ends in RaiseFileUploadAsyncCompleted, so callers read the last error recorded.
 */
using System;
using System.Net;

namespace DordaNex
{
    public class OemWebClient: WebClientBase
    {
        public OemWebClient(Device device, string filename): base(device, filename)
        {
        }

        public override void StartFileUploadAsync()
        {
            try
            {
                OemHttpApiParameter param = new OemHttpApiParameter();
                param.RequestCompleted += new HttpApiParameter.RequestCompletedDelegate(BeforeUpgradeCompleted);
                param.BeforeUpgrade(m_device);
            }
            catch (Exception ex)
            {
                // A failure while starting is reported as unreachable with the exception text, and
                // completion is raised at once rather than from a callback.
                m_message = ex.Message;
                m_errorCode = ErrorCode.NOT_REACHABLE;
                UploadFileCompleted -= new UploadFileCompletedEventHandler(OnUploadFileCompleted);
                RaiseFileUploadAsyncCompleted();
            }
        }
        /// <summary>
        /// Runs after the file post; the handler is removed first, so it handles one reply.
        /// </summary>
        private void OnUploadCompleted(HttpApiParameter sender)
        {
            sender.RequestCompleted -= new HttpApiParameter.RequestCompletedDelegate(OnUploadCompleted);

            m_errorCode = sender.Error;

            // No ping support
            if ((sender.Error != ErrorCode.NOT_REACHABLE) &&
                (sender.Error != ErrorCode.NOT_IMPLEMENTED) &&
                (sender.Error != ErrorCode.INCOMPATIBLE_DEVICE))
            {
                m_device.Status_ipError = false;

                // Device could be in the middle of a software upgrade
                if (sender.Error != ErrorCode.SERVICE_UNAVAILABLE)
                {
                    m_device.ClearMissingTrigger();
                }
            }

            switch (sender.Error)
            {
                case ErrorCode.OK:
                    OemHttpApiParameter param = new OemHttpApiParameter();
                    // AfterUpgrade returns its error code directly, and that code replaces the
                    // post's OK result, so the caller sees the after-upgrade outcome.
                    m_errorCode = param.AfterUpgrade(m_device);
                    break;

                default:
                    break;
            }
            RaiseFileUploadAsyncCompleted();
        }

        /// <summary>
        /// Overridden to do nothing because completion is raised from OnUploadCompleted or
        /// BeforeUpgradeCompleted instead.
        /// </summary>
        protected override void OnUploadFileCompleted(object sender, UploadFileCompletedEventArgs args)
        {
            return; //NOOP for OemWebClient
        }

        void BeforeUpgradeCompleted(HttpApiParameter sender)
        {
            // Replies of any other request type are ignored and raise nothing, and this handler
            // stays attached.
            if (HttpApiParameter.OpType.BEFOREUPGRADE == sender.RequestType)
            {
                m_errorCode = sender.Error;

                // No ping support
                if ((sender.Error != ErrorCode.NOT_REACHABLE) &&
                    (sender.Error != ErrorCode.NOT_IMPLEMENTED) &&
                    (sender.Error != ErrorCode.INCOMPATIBLE_DEVICE))
                {
                    m_device.Status_ipError = false;

                    // Device could be in the middle of a software upgrade
                    if (sender.Error != ErrorCode.SERVICE_UNAVAILABLE)
                    {
                        m_device.ClearMissingTrigger();
                    }
                }

                // Only an OK reply starts the post, whose reply goes to OnUploadCompleted; any
                // other code is passed on unchanged.
                if (ErrorCode.OK == m_errorCode)
                {
                    OemHttpApiParameter param = new OemHttpApiParameter();
                    param.RequestCompleted += new HttpApiParameter.RequestCompletedDelegate(OnUploadCompleted);
                    param.PostFile(m_device, m_uploadFile);         // Start file upload
                }
                else
                {
                    RaiseFileUploadAsyncCompleted();                // Return error code
                }
            }
        }
    }
}
