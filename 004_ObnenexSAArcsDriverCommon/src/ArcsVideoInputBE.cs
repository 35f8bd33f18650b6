/*
 * Describes one video input. Only its own ID is fixed at construction; the owning device ID, name,
 * physical input number and video stream list stay writable.
 */
using System;
using System.Collections.Generic;

namespace Obnenex.SA.ArcsDriver.Common
{
    public class ArcsVideoInputBE
    {
        #region Variables
        Guid m_id;
        Guid m_deviceID;
        String m_name;
        int m_physicalInput;
        List<ArcsVideoStreamBE> m_videoStreams;
        #endregion Variables

        #region Properties
        public Guid ID
        {
            get { return m_id; }
        }

        public Guid DeviceID
        {
            get { return m_deviceID; }
            set { m_deviceID = value; }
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

        public List<ArcsVideoStreamBE> VideoStreams
        {
            get { return m_videoStreams; }
            set { m_videoStreams = value; }
        }

        #endregion Properties

        #region Constructor

        public ArcsVideoInputBE(Guid videoInputID)
        {
            m_id = videoInputID;
            // Unlike ArcsAudioInputBE, this class does not take the device ID in its constructor.
            // It starts as Guid.Empty until set through DeviceID, and PhysicalInput starts at 0.
            m_deviceID = Guid.Empty;
            m_name = string.Empty;
            m_videoStreams = new List<ArcsVideoStreamBE>();
        }
        #endregion Constructor
    }
}
