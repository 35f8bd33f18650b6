/*
 * Holds shared constants: model-matching patterns, format strings for HTTP parameter queries, RTSP
 * URIs and display names, parameter key paths, and lookup tables for video URI paths and media
 * subtypes.
 */
using Obnenex.SA.ArcsDriver.Common;

namespace Obnenex.SA.ArcsDriver.CalmeBex
{
    public class ConstValues
    {
        #region Constants

        /// <summary>
        /// Unanchored, so it matches BC64 or FD64 anywhere in a model string, for example "XFD64Y".
        /// </summary>
        public const string SUPPORTED_MODELS_MPEG4_REGEX = "(BC|FD)64";
        /// <summary>
        /// Anchored: BC or FD, a 6, one digit, then only non-digit characters, so "BC65W" matches
        /// but "BC610" does not.
        /// </summary>
        public const string SUPPORTED_MODELS_REGEX = "^(BC|FD)6\\d(\\D*)$";
        public const string PROP_AUDIO_U_LAW = "ulaw";
        public const string PROP_AUDIO_A_LAW = "alaw";
        public const string DEFAULT_USERNAME = "Admin";
        public const string DEFAULT_PASSWORD = "1234";
        public const string DEFAULT_DEVICE_NAME = "Obnenex";
        public const string SUPPORTED_BRAND = "Obnenex";

        /// <summary>
        /// {0} is the host and {1} the parameter group to list.
        /// </summary>
        public const string FORMATTER_URI_HTTP_GET = "http://{0}/obnenex-cgi/admin/param.cgi?action=list&group={1}";

        public const string FORMATTER_DEVICE_NAME = "{0} {1} {2}";
        public const string FORMATTER_CAMERA_NAME = "{0} {1} {2}";
        public const string FORMATTER_AUDIO_INPUT_NAME = "{0} {1} {2}";
        public const string FORMATTER_AUDIO_STREAM_NAME = "{0} ({1})";
        public const string FORMATTER_URI_AUDIO = "rtsp://{0}/audio";
        public const string FORMATTER_URI_VIDEO = "rtsp://{0}/{1}";

        public const int DEFAULT_FRAMERATE = 0;

        /// <summary>
        /// Formatting a key into this gives its full name, for example "root.Network.HostName".
        /// </summary>
        public const string KEY_PREFIX = "root.{0}";
        public const string KEY_AUDIO_BITRATE = "AudioSource.A0.BitRate";
        public const string KEY_BRAND = "Brand.Brand";
        public const string KEY_VIDEO_RESOLUTION = "Image.I0.Appearance.Resolution";
        public const string KEY_VIDEO_FPS = "Image.I0.RateControl.MaxFPS";
        public const string KEY_MAC_ADDRESS = "Network.eth0.MACAddress";
        public const string KEY_DEVICE_NAME = "Network.HostName";
        public const string KEY_AUDIO_MULTICAST_ADDRESS = "Network.RTP.R0.AudioAddress";
        public const string KEY_AUDIO_MULTICAST_PORT = "Network.RTP.R0.AudioPort";
        public const string KEY_VIDEO_MULTICAST_ADDRESS = "Network.RTP.R0.VideoAddress";
        public const string KEY_VIDEO_MULTICAST_MJPEGPORT = "Network.RTP.R0.MjpegVideoPort";
        public const string KEY_VIDEO_MULTICAST_MPEGPORT = "Network.RTP.R0.MpegVideoPort";
        public const string KEY_VIDEO_MULTICAST_H264PORT1 = "Network.RTP.R0.H264VideoPort";
        public const string KEY_VIDEO_MULTICAST_H264PORT2 = "Network.RTP.R0.H264VideoPort2";
        public const string KEY_UPNP_NAME = "Network.UPnP.FriendlyName";

        public const string KEY_HAS_AUDIO = "Properties.Audio.Audio";

        public const string KEY_DISABLE = "disable";
        public const string KEY_YES = "yes";

        /// <summary>
        /// Indices 0 and 1 hold "UNKNOWN", so only indices 2 to 4 give a real path.
        /// </summary>
        public static readonly string[] URI_VIDEO = { "UNKNOWN", "UNKNOWN", "mpeg4", "jpeg", "h264" };

        /// <summary>
        /// This table puts Mpeg4 at index 1, while TYPE2_MEDIATYPES has no Mpeg4 and puts H264
        /// there.
        /// </summary>
        public static readonly ArcsVideoMediaSubType[] TYPE1_MEDIATYPES = new ArcsVideoMediaSubType[]
        {
            ArcsVideoMediaSubType.Mjpeg,
            ArcsVideoMediaSubType.Mpeg4,
            ArcsVideoMediaSubType.H264,
            ArcsVideoMediaSubType.H264
        };

        public static readonly ArcsVideoMediaSubType[] TYPE2_MEDIATYPES = new ArcsVideoMediaSubType[]
       {
            ArcsVideoMediaSubType.Mjpeg,
            ArcsVideoMediaSubType.H264,
            ArcsVideoMediaSubType.H264
       };

        #endregion
    }
}
