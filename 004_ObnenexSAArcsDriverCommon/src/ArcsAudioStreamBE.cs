/*
 * Adds an audio sub type to the generic media stream. Both constructors pass the device ID, and
 * the optional stream ID, to the base, then mark the stream as audio with an UNKNOWN sub type.
 */
namespace Obnenex.SA.ArcsDriver.Common
{

    public class ArcsAudioStreamBE : ArcsMediaStreamBE
    {
        #region Variables
        ArcsAudioMediaSubType m_mediaSubType;
        #endregion Variables

        #region Properties
        public ArcsAudioMediaSubType MediaSubType
        {
            get { return m_mediaSubType; }
            set { m_mediaSubType = value; }
        }


        #endregion Properties

        #region Constructor

        public ArcsAudioStreamBE(System.Guid deviceID)
            :base(deviceID)
        {
            m_mediaSubType = ArcsAudioMediaSubType.UNKNOWN;
            // This overwrite is what tags the stream AUDIO, because the base constructor has just
            // set MediaType to UNDEFINED.
            MediaType = ArcsMediaType.AUDIO;
        }


        public ArcsAudioStreamBE(System.Guid deviceID, int streamID)
            :base(deviceID,streamID)
        {
            m_mediaSubType = ArcsAudioMediaSubType.UNKNOWN;
            MediaType = ArcsMediaType.AUDIO;
        }

        #endregion constructor

    }
}
