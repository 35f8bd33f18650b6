/*
 * Shared data for a device's media stream. The device and stream IDs are fixed at construction;
 * type, direction, name, input numbers, web page, connection parameters and enabled flag stay
 * settable. The audio and video stream classes derive from it and overwrite MediaType after this
 * constructor sets it to UNDEFINED.
 */
using System;

namespace Obnenex.SA.ArcsDriver.Common
{
    /// <summary>
    /// Abstraction class for audio/video stream data
    /// </summary>
    public class ArcsMediaStreamBE
    {
        #region Variables
        Guid m_deviceId;
        int m_streamId;
        ArcsMediaType m_mediaType;
        ArcsStreamDirection m_direction;
        String m_name;
        int m_physicalInput;
        int m_inputIndex;
        String m_webPage;
        ArcsConnectionParamsBE m_connectionParameters;
        bool m_enabled;
        #endregion Variables

        #region Properties

        public Guid DeviceId
        {
            get { return m_deviceId; }
        }

        public int StreamId
        {
            get { return m_streamId; }
        }

        public ArcsMediaType MediaType
        {
            get { return m_mediaType; }
            set { m_mediaType = value; }
        }

        public ArcsStreamDirection Direction
        {
            get { return m_direction; }
            set { m_direction = value; }
        }

        public String Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int PhysicalInput
        {
            get { return m_physicalInput; }
            set { m_physicalInput = value; }
        }

        public int InputIndex
        {
            get { return m_inputIndex; }
            set { m_inputIndex = value; }
        }

        public String WebPage
        {
            get { return m_webPage; }
            set { m_webPage = value; }
        }

        public ArcsConnectionParamsBE ConnectionParameters
        {
            get { return m_connectionParameters; }
            set { m_connectionParameters = value; }
        }

        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }
        #endregion properties

        #region Constructor

        /// <summary>
        /// Chains to the two-argument constructor with stream ID -1, so both paths share the same
        /// defaults.
        /// </summary>
        public ArcsMediaStreamBE(Guid deviceID) : this(deviceID,-1)
        {
        }

        public ArcsMediaStreamBE(Guid deviceId, int streamId)
        {
            m_streamId = streamId;
            m_deviceId = deviceId;
            m_mediaType = ArcsMediaType.UNDEFINED;
            // Direction defaults to INPUT, and the name to the literal "No Name" rather than an
            // empty string.
            m_direction = ArcsStreamDirection.INPUT;
            m_name = "No Name";
            m_webPage = String.Empty;
            // Connection parameters stay null until set, so readers of ConnectionParameters must
            // handle null. Enabled, PhysicalInput and InputIndex are not set here, so they start
            // at false, 0 and 0.
            m_connectionParameters = null;
        }
        #endregion Constructor
    }

}
