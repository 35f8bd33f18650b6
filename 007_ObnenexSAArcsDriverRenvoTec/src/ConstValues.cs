/*
 * Holds the string constants the driver uses for model matching, device naming, HTTP and RTSP URL
 * templates, and the parameter keys and values read from the device's list.
 */
namespace Obnenex.SA.ArcsDriver.RenvoTec
{
    public class ConstValues
    {
        /// <summary>
        /// These are lookup tables read by position. URI_AUDIO can use the constants declared below
        /// it because const values are resolved at compile time.
        /// </summary>
        public static readonly string[] URI_VIDEO = new string[] { "UNKNOWN", "UNKNOWN", "mpeg4", "jpeg", "UNKNOWN" };
        public static readonly string[] URI_AUDIO = new string[] { "UNKNOWN", "UNKNOWN", PROP_AUDIO_U_LAW, PROP_AUDIO_A_LAW };

        public const string PROP_AUDIO_U_LAW = "ulaw";
        public const string PROP_AUDIO_A_LAW = "alaw";
        /// <summary>
        /// Matches BC or FD, an optional hyphen, a 2 and one more digit, then only non-digits.
        /// BC-21 and FD25X match and BC-213 does not; the trailing group captures the suffix.
        /// </summary>
        public const string SUPPORTED_MODELS_REGEX = @"^(BC|FD)-?2\d(\D*)$";
        public const string MODEL_NAME_UNKNOWN = "BC-xx / FD-xx";

        public const string URI_FORMAT = "rtsp://{0}/{1}";
        /// <summary>
        /// {0} takes the host, and {1} is appended after action=list, where the KEY_GET_ group
        /// strings fit.
        /// </summary>
        public const string URI_FORMATTER_HTTP_GET = "http://{0}/obnenex-cgi/admin/param.cgi?action=list{1}";

        public const string DEFAULT_USERNAME = "Admin";
        public const string DEFAULT_PASSWORD = "1234";
        /// <summary>
        /// A host name equal to this value is treated as unset, and FillDeviceInformation replaces
        /// it with a generated name.
        /// </summary>
        public const string DEFAULT_DEVICE_NAME = "Obnenex";
        public const string SUPPORTED_BRAND = "Obnenex";

        public const string FORMATTER_DEVICE_NAME = "{0} {1} {2}";
        public const string FORMATTER_AUDIO_STREAM_NAME = "{0} {1}";
        public const string FORMATTER_DATA_OUT_STREAM_NAME = "{0} Data {1}";
        public const string FORMATTER_DATA_IN_STREAM_NAME = "{0} Data {1}";
        public const string FORMATTER_KEY_DATA_OUT_NAME = "Output.O{0}.Name";
        public const string FORMATTER_KEY_DATA_IN_NAME = "Input.I{0}.Name";

        #region [Keys & Values]
        // Keys
        public const string KEY_PREFIX = "root.{0}";
        /// <summary>
        /// Keys are written without the root prefix; GetValue adds it through KEY_PREFIX.
        /// </summary>
        public const string KEY_BRAND = "Brand.Brand";
        public const string KEY_PROD_SHORTNAME = "Brand.ProdShortName";
        public const string KEY_MAC_ADDRESS = "Network.eth0.MACAddress";
        public const string KEY_HAS_AUDIO = "Properties.Audio.Audio";
        public const string KEY_VIDEO_RESOLUTION = "Image.I0.Appearance.Resolution";
        public const string KEY_VIDEO_FPS = "Image.I0.RateControl.MaxFPS";
        public const string KEY_AUDIO_BITRATE = "AudioSource.A0.BitRate";
        public const string KEY_DATA_NUMBER_OF_OUTPUTS = "Output.NbrOfOutputs";
        public const string KEY_DATA_NUMBER_OF_INPUTS = "Input.NbrOfInputs";
        public const string KEY_DEVICE_NAME = "Network.HostName";
        public const string KEY_GET_AUDIO = "&group=Properties.Audio&group=AudioSource";
        public const string KEY_GET_VIDEO = "&group=Image.I0.Appearance&group=Image.I0.RateControl";
        public const string KEY_SUBNET = "Network.SubnetMask";
        public const string KEY_GATEWAY = "Network.DefaultRouter";
        public const string KEY_FIRMWARE = "Properties.Firmware.Version";

        // Value
        public const string VALUE_VIDEO_DISABLED = "disable";
        public const string VALUE_YES = "yes";
        #endregion
    }
}
