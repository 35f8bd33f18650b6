using System;
using System.ComponentModel;

namespace Obnenex.SA.ArcsDriver.Common
{
    /// <summary>
    /// Contains details about the result of the asynchronous execution of RequestStatus method.
    /// </summary>
    public class RequestStatusAsyncCompletedEventArgs : AsyncCompletedEventArgs
    {
        #region Variables
        ArcsDeviceStatus m_status;
        #endregion Variables

        #region Constructors

        /// <summary>
        /// Constructor of RequestStatusAsyncCompletedEventArgs instances.
        /// </summary>
        public RequestStatusAsyncCompletedEventArgs(ArcsDeviceStatus status, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            m_status = status;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The status of the device.
        /// </summary>
        public ArcsDeviceStatus Status 
        { 
            get
            {
                // Throws when Error is set or Cancelled is true. Handlers of
                // AsyncRequestStatusCompleted must check those first, because the stored status
                // alone does not show them.
                RaiseExceptionIfNecessary();
                return m_status;
            }
        }
        #endregion Properties
    }
}
