using System;
using System.ComponentModel;

namespace Obnenex.SA.ArcsDriver.Common
{
    /// <summary>
    /// Contains details about the result of the asynchronous execution of FillDevice method.
    /// </summary>
    public class FillDeviceAsyncCompletedEventArgs : AsyncCompletedEventArgs
    {
        #region Variables
        ArcsDeviceBE m_device;
        ArcsErrorCode m_errorCode;
        #endregion Variables

        #region Properties
        /// <summary>
        /// The filled device.
        /// </summary>
        public ArcsDeviceBE Device 
        { 
            get
            {
                // RaiseExceptionIfNecessary throws a TargetInvocationException wrapping Error when
                // Error is set, and an InvalidOperationException when Cancelled is true. Check
                // Error and Cancelled before reading Device.
                RaiseExceptionIfNecessary();
                return m_device;
            }
        }


        /// <summary>
        /// The eventual error code.
        /// </summary>
        public ArcsErrorCode ErrorCode 
        {
            get
            {
                // Same guard: the error code cannot be read after a failed or cancelled operation.
                RaiseExceptionIfNecessary();
                return m_errorCode;
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Constructor of FillDeviceAsyncCompletedEventArgs instances.
        /// </summary>
        /// <param name="error">See <see cref="AsyncCompletedEventArgs"/> documentation for details.</param>
        /// <param name="cancelled">See <see cref="AsyncCompletedEventArgs"/> documentation for details.</param>
        /// <param name="userState">See <see cref="AsyncCompletedEventArgs"/> documentation for details.</param>
        public FillDeviceAsyncCompletedEventArgs(ArcsDeviceBE device, ArcsErrorCode errorCode, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            // Both values are stored even when error or cancelled is set. The getters then throw
            // instead of returning them.
            m_device = device;
            m_errorCode = errorCode;
        }
        #endregion Constructors
    }
}
