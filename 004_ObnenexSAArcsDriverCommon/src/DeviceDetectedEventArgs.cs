using System;

namespace Obnenex.SA.ArcsDriver.Common
{
    /// <summary>
    /// Device detected event argument.
    /// </summary>
    public class DeviceDetectedEventArgs : EventArgs
    {
        #region Variables
        /// <summary>
        /// Both values are fixed at construction. The device is stored as given and may be null,
        /// for example together with an error code.
        /// </summary>
        ArcsDeviceBE m_detectedDevice;
        ArcsErrorCode m_error;

        #endregion Variables

        #region Constructor
        /// <summary>
        /// Constructor with the value of the event and an error code.
        /// </summary>
        /// <param name="detectedDevice">The device being detected.</param>
        /// <param name="error">One of the value of the ErrorCodeEnum</param>
        public DeviceDetectedEventArgs(ArcsDeviceBE detectedDevice, ArcsErrorCode error)
        {
            m_detectedDevice = detectedDevice;
            m_error = error;
        }

        /// <summary>
        /// Constructor with the value of the event and a default error code.
        /// </summary>
        /// <param name="detectedDevice">The device being detected.</param>
        public DeviceDetectedEventArgs(ArcsDeviceBE detectedDevice):this(detectedDevice,ArcsErrorCode.OK)
        {

        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// The device being found.
        /// </summary>
        public ArcsDeviceBE DetectedDevice
        {
            get { return m_detectedDevice; }
        }


        /// <summary>
        /// Event an error occurs.
        /// </summary>
        public ArcsErrorCode DetectionError
        {
            // Holds ArcsErrorCode.OK when the one-argument constructor was used.
            get { return m_error; }
        }
        #endregion Properties
    }
}
