/*
 * Adds a video sub type, a decimal frame rate and a resolution string to the generic media stream.
 * Both constructors pass their arguments to the base, then retag the stream as VIDEO with an
 * UNKNOWN sub type.
 */
namespace Obnenex.SA.ArcsDriver.Common
{

    public class ArcsVideoStreamBE : ArcsMediaStreamBE
    {
        #region // Variables //
        ArcsVideoMediaSubType m_mediaSubType;

        decimal m_framerate;
        string m_resolution;

        #endregion // Variables //

        #region // Properties //

        public ArcsVideoMediaSubType MediaSubType
        {
            get { return m_mediaSubType; }
            set { m_mediaSubType = value; }
        }

        public decimal FrameRate
        {
            get { return m_framerate; }
            set { m_framerate = value; }
        }

        public string Resolution
        {
            get { return m_resolution; }
            set { m_resolution = value; }
        }

        #endregion // Properties //


        #region // Constructor // de-constructor //

        public ArcsVideoStreamBE(System.Guid deviceID)
            :base(deviceID)
        {
            // Must run after the base constructor, which has just set MediaType to UNDEFINED. The
            // frame rate stays 0 and the resolution stays null until set.
            MediaType = ArcsMediaType.VIDEO;
            m_mediaSubType = ArcsVideoMediaSubType.UNKNOWN;
        }


        public ArcsVideoStreamBE(System.Guid deviceID, int streamID)
            :base(deviceID,streamID)
        {
            MediaType = ArcsMediaType.VIDEO;
            m_mediaSubType = ArcsVideoMediaSubType.UNKNOWN;
        }
        #endregion // Constructor // de-constructor //
    }
}
