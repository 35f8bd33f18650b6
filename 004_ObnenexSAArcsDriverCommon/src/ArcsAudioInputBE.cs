/*
 * Describes one audio input of a device. The owning device ID and the physical input number are
 * fixed at construction. The display name and the list of audio streams fed by the input stay
 * writable.
 */
using System;
using System.Collections.Generic;

namespace Obnenex.SA.ArcsDriver.Common
{
    public class ArcsAudioInputBE
    {
        #region Variables
        Guid m_deviceID;
        String m_name;
        int m_physicalInput;
        List<ArcsAudioStreamBE> m_audioStreams;
        #endregion Variables

        #region properties
        public Guid DeviceID
        {
            get { return m_deviceID; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int PhysicalInput
        {
            get { return m_physicalInput; }
        }

        public List<ArcsAudioStreamBE> AudioStreams
        {
            get { return m_audioStreams; }
            set { m_audioStreams = value; }
        }
        #endregion properties

        #region constructor

        /// <summary>
        /// Name starts as an empty string rather than null, and the stream list starts as an empty
        /// list.
        /// </summary>
        public ArcsAudioInputBE(Guid deviceID, int physicalInput)
        {
            m_deviceID = deviceID;
            m_physicalInput = physicalInput;
            m_name = string.Empty;
            m_audioStreams = new List<ArcsAudioStreamBE>();
        }
        #endregion constructor
    }
}
