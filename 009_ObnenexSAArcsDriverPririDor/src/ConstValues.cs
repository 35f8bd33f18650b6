/*
 * Holds the constants that ArcsInformation uses: model-matching patterns, HTTP and RTSP URI
 * templates, the parameter keys it reads from the camera, and the tables that map resolution
 * entries to video subtypes. Parameter values are fetched by group name and then looked up under
 * KEY_PREFIX, and the chosen media-type table decides how many streams are built and of which
 * type.
 */
using Obnenex.SA.ArcsDriver.Common;

namespace Obnenex.SA.ArcsDriver.CalmeBex_Info
{
    public class ConstValues
    {
        /// <summary>
        /// Matched case-insensitively anywhere in the model name; a match selects TYPE1_MEDIATYPES,
        /// and any other model gets TYPE2_MEDIATYPES.
        /// </summary>
        public const string SUPPORTED_MODELS_MPEG4_REGEX = @"(BC|FD)64";
        /// <summary>
        /// Used by IsSupported: "BC62-W" matches, but "BC621" fails because the trailing characters
        /// after the digit must all be non-digits.
        /// </summary>
        public const string SUPPORTED_MODELS_REGEX = @"(BC|FD)6\d(\D*)$";
        /// <summary>
        /// Compared case-sensitively in ConvertAudioSubType; any other bitrate value maps to
        /// Unknown.
        /// </summary>
        public const string PROP_AUDIO_U_LAW = "ulaw";
        public const string PROP_AUDIO_A_LAW = "alaw";

        /// <summary>
        /// Device default access credentials
        /// </summary>
        public const string DEFAULT_USERNAME = "Admin";
        public const string DEFAULT_PASSWORD = "1234";
        public const string DEFAULT_DEVICE_NAME = "Obnenex";
        public const string SUPPORTED_BRAND = "Obnenex";


        /// <summary>
        /// URI
        /// </summary>
        public const string FORMATTER_URI_HTTP_GET = "http://{0}/obnenex-cgi/admin/param.cgi?action=list&group={1}";
        public const string FORMATTER_DEVICE_NAME = "{0} {1} {2}";
        public const string FORMATTER_CAMERA_NAME = "{0} {1} {2}";
        public const string FORMATTER_AUDIO_INPUT_NAME = "{0} {1} {2}";
        public const string FORMATTER_AUDIO_STREAM_NAME = "{0} ({1})";
        public const string FORMATTER_URI_AUDIO = @"rtsp://{0}/audio";
        public const string FORMATTER_URI_VIDEO = @"rtsp://{0}/{1}";
        /// <summary>
        /// A missing MaxFPS keeps this value, and a failed parse also ends as 0 because TryParse
        /// writes zero.
        /// </summary>
        public const int DEFAULT_FRAMERATE = 0;
        /// <summary>
        /// For example, KEY_VIDEO_FPS is looked up as "root.Image.I0.RateControl.MaxFPS"; an absent
        /// key makes RetrieveProperty return null.
        /// </summary>
        public const string KEY_PREFIX = "root.{0}";
        public const string KEY_AUDIO_BITRATE = "AudioSource.A0.BitRate";
        public const string KEY_BRAND = "Brand.Brand";
        /// <summary>
        /// A comma-separated list whose count must equal the chosen media-type table's length,
        /// otherwise no video streams are created.
        /// </summary>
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
        /// <summary>
        /// Misc
        /// </summary>
        public const string KEY_DISABLE = "disable";
        public const string KEY_YES = "yes";
        
        /// <summary>
        /// Indexed by the numeric value of ArcsVideoMediaSubType, so entry order must follow that
        /// enum.
        /// </summary>
        public static readonly string[] URI_VIDEO = {"UNKNOWN", "UNKNOWN", "mpeg4", "jpeg", "h264"}; 

        /// <summary>
        /// Position i pairs with the i-th resolution entry.
        /// </summary>
        public static readonly ArcsVideoMediaSubType[] TYPE1_MEDIATYPES = {ArcsVideoMediaSubType.Jpeg, 
                                                                           ArcsVideoMediaSubType.Mpeg4, 
                                                                           ArcsVideoMediaSubType.H264, 
                                                                           ArcsVideoMediaSubType.H264};
        public static readonly ArcsVideoMediaSubType[] TYPE2_MEDIATYPES = {ArcsVideoMediaSubType.Jpeg, 
                                                                           ArcsVideoMediaSubType.H264, 
                                                                           ArcsVideoMediaSubType.H264};
    }
}
