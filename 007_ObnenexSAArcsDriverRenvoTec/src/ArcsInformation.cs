using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.HTTP;
using Obnenex.SA.ArcsDriver.RenvoTec.Properties;

namespace Obnenex.SA.ArcsDriver.RenvoTec
{
    /// <summary>
    /// Reads device details and stream settings over HTTP from the device's parameter CGI, using
    /// the device's login.
    /// </summary>
    public class ArcsInformation : IArcsInformation
    {
        #region Member Variables

        private ArcsSettings m_settings;

        private IArcsHTTP m_arcsHttp;
        private IBC_FD_DeviceInformation m_deviceInfo;

        #endregion Member Variables

        #region Seams

        /// <summary>
        /// Set arcs http interface
        /// </summary>
        public IArcsHTTP ArcsHTTPSeam
        {
            // Replaces the HTTP access used for stream queries; the device-information helper
            // keeps the instance given to it in the constructor.
            set
            {
                m_arcsHttp = value;
            }
        }

        public IBC_FD_DeviceInformation Seam_DeviceInfo
        {
            set
            {
                m_deviceInfo = value;
            }
        }
        #endregion Seams

        #region Constructors and Destructors

        public ArcsInformation(ArcsSettings settings)
        {
            m_settings = settings;

            //Create new instance of ArcsHTTP
            m_arcsHttp = new ArcsHTTP(m_settings.Log);
            m_deviceInfo = new BC_FD_DeviceInformation();
            //Send settings to resolver
            m_deviceInfo.Initialize(m_settings.Log, m_arcsHttp);
        }

        #endregion Constructors and Destructors

        #region Public Methods

        /// <summary>
        /// Fills default credentials for the device.
        /// This method will automatically be called before
        /// FillDeviceInformation() and FillStreams()
        /// </summary>
        /// <param name="device"></param>
        public void FillDefaultCredentials(ref ArcsDeviceBE device)
        {
            // Default login filled in before device information and streams are read; both HTTP
            // calls use these values unless changed.
            device.UserName = ConstValues.DEFAULT_USERNAME;
            device.Password = ConstValues.DEFAULT_PASSWORD;
        }

        /// <summary>
        /// Fills the device information, like name, model etc.
        /// FillStreams() will be called after this.
        /// </summary>
        /// <param name="device">Information about device to fill</param>
        /// <returns>Arcs Error</returns>
        public ArcsErrorCode FillDeviceInformation(ref ArcsDeviceBE device)
        {
            return m_deviceInfo.FillDeviceInformation(ref device);
        }

        /// <summary>
        /// Fills the device information about streams
        /// </summary>
        /// <param name="device">Device to fill information about streams cannot be null</param>
        /// <returns>Arcs Error</returns>
        public ArcsErrorCode FillStreams(ref ArcsDeviceBE device)
        {
            try
            {
                // An empty group suffix lists every parameter, which covers both the video and
                // audio keys needed below.
                var httpVars = m_arcsHttp.GetHTTPVars(string.Empty, ConstValues.URI_FORMATTER_HTTP_GET, device.IPAddress, device.UserName, device.Password);

                // An empty list is taken to mean the login lacks admin rights rather than that the
                // device has no settings.
                if (0 == httpVars.Count)
                {
                    m_settings.Log.Error("Arcs BC_2x_FD_2x driver - FillStreams; got empty response, so this is probably a user account, not an administrator account.");
                    throw new ApplicationException(Resources.M_Need_Admin_User);
                }


                //Using one input which is index 0
                ArcsVideoInputBE input = device.VideoInputs[0];
                // Only the first video and audio inputs are used; the device must already carry at
                // least one of each or this throws and is reported through the error converter.
                ArcsAudioInputBE audioInput = device.AudioInputs[0];

                // Streams are cleared first so repeated calls rebuild the lists instead of
                // appending duplicates.
                input.VideoStreams.Clear();
                audioInput.AudioStreams.Clear();

                device.ProducedStreams.Clear();

                // Index 0 becomes the MPEG4 stream and index 1 the MJPEG stream; the index also
                // picks the entry from the comma separated resolution list.
                AddVideo(device, input, httpVars, 0);
                AddVideo(device, input, httpVars, 1);
                // The audio stream is added only when the device reports audio support.
                AddAudio(device, audioInput, httpVars);

                return ArcsErrorCode.None;
            }
            catch (Exception e)
            {
                return CommonErrorConvert.Convert(e, m_settings.Log, device);
            }
        }

        /// <summary>
        /// Updates information about a stream.
        /// </summary>
        /// <param name="device">Device the stream belongs to cannot be null</param>
        /// <param name="stream">A stream prototype (reference is not changed)</param>
        /// <returns>Arcs Error</returns>
        public ArcsErrorCode UpdateStream(ArcsDeviceBE device, ref ArcsMediaStreamBE stream)
        {
            try
            {
                if (stream is ArcsAudioStreamBE)
                {
                    // Only the audio groups are requested, which hold the keys UpdateAudio reads.
                    var httpVars = m_arcsHttp.GetHTTPVars(ConstValues.KEY_GET_AUDIO, ConstValues.URI_FORMATTER_HTTP_GET, device.IPAddress, device.UserName, device.Password);
                    if (0 == httpVars.Count)
                    {
                        m_settings.Log.Error("BC_2x_FD_2x driver - UpdateStream; got empty response, so this is probably a user account, not an administrator account.");
                        throw new ApplicationException(Resources.M_Need_Admin_User);
                    }

                    ArcsAudioStreamBE strm = stream as ArcsAudioStreamBE;
                    UpdateAudio(device, ref strm, httpVars);
                }
                else if (stream is ArcsVideoStreamBE)
                {
                    // Only the image appearance and rate control groups are requested, holding
                    // resolution and frame rate.
                    var httpVars = m_arcsHttp.GetHTTPVars(ConstValues.KEY_GET_VIDEO, ConstValues.URI_FORMATTER_HTTP_GET, device.IPAddress, device.UserName, device.Password);
                    if (0 == httpVars.Count)
                    {
                        m_settings.Log.Error("BC_2x_FD_2x driver - UpdateStream; got empty response, so this is probably a user account, not an administrator account.");
                        throw new ApplicationException(Resources.M_Need_Admin_User);
                    }

                    ArcsVideoStreamBE strm = stream as ArcsVideoStreamBE;
                    UpdateVideo(device, ref strm, httpVars);
                }
                // A stream that is neither audio nor video is left untouched and still reported as
                // success.
                return ArcsErrorCode.None;
            }
            catch (Exception e)
            {
                m_settings.Log.Error("BC_2x_FD_2x driver - UpdateStream; got exception: {0}.", e.Message);
                return CommonErrorConvert.Convert(e, m_settings.Log, device);
            }
        }

        /// <summary>
        /// Checks whether a device prototype is supported from current driver.
        /// </summary>
        /// <param name="devicePrototype">actual device we ware asking to drive</param>
        /// <returns>bool</returns>
        public bool IsSupported(ArcsDeviceBE devicePrototype)
        {
            // Model must start with BC or FD, an optional dash, a 2 and one digit, then no further
            // digits; e.g. "BC-21", "fd25x" match, "BC-210" does not.
            return Regex.IsMatch(devicePrototype.Model, ConstValues.SUPPORTED_MODELS_REGEX, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Gets the specific event list for the deviceType
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public List<ArcsEventType> GetEventListByDeviceType(ArcsDeviceBE device)
        {
            return new List<ArcsEventType>();
        }

        /// <summary>
        /// Gets a list of events for the videoinput of the supplied device
        /// </summary>
        /// <param name="videoInput"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        public List<ArcsEventType> GetEventListOfVideoInput(ArcsVideoInputBE videoInput, ArcsDeviceBE device)
        {
            return new List<ArcsEventType>();
        }

        /// <summary>
        /// Gets final connection params for this stream
        /// </summary>
        /// <param name="device">device we ware currently filling information about</param>
        /// <param name="stream">stream we ware currently filling information about</param>
        /// <returns></returns>
        public ArcsConnectionParamsBE GetConnectionParams(ArcsDeviceBE device, ArcsMediaStreamBE stream)
        {
            ArcsConnectionParamsBE parameters = new ArcsConnectionParamsBE();

            //video
            if (ArcsMediaType.Video == stream.MediaType)
            {
                ArcsVideoStreamBE video = (ArcsVideoStreamBE)stream;

                if (ArcsVideoMediaSubType.MPEG4 == video.MediaSubType ||
                    ArcsVideoMediaSubType.MJPEG == video.MediaSubType)
                {
                    parameters.ConnectionType = ArcsConnectionType.URI;
                    // The video subtype's numeric value indexes the URI table, so MPEG4 and MJPEG
                    // must map to valid table entries.
                    parameters.ConnectionUri = String.Format(ConstValues.URI_FORMAT, device.IPAddress, ConstValues.URI_VIDEO[(int)video.MediaSubType]);
                }
                else
                {
                    m_settings.Log.Info("Arcs BC_2x_FD_2x driver - GetConnectionParams; stream type not supported.");
                }
            }
            // audio
            else if (ArcsMediaType.Audio == stream.MediaType)
            {
                //Connect
                parameters.ConnectionType = ArcsConnectionType.URI;
                // Audio uses entry 2 of the same URI table.
                parameters.ConnectionUri = String.Format(ConstValues.URI_FORMAT, device.IPAddress, ConstValues.URI_VIDEO[2]);
            }
            else
            {
                // Unsupported types return parameters with nothing set.
                m_settings.Log.Info("Arcs BC_2x_FD_2x driver - GetConnectionParams; stream type not supported. Type: {0}", stream.MediaType);
            }
            return parameters;
        }

        #endregion Public Methods

        #region Utility Methods

        /// <summary>
        /// Gets a value from the dictionary
        /// </summary>
        /// <param name="keyValues"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string GetValue(Dictionary<string, string> keyValues, string key)
        {
            // Device keys carry a "root." prefix, so "Image.I0.RateControl.MaxFPS" is looked up as
            // "root.Image.I0.RateControl.MaxFPS". Missing keys give null.
            string full = string.Format(ConstValues.KEY_PREFIX, key);
            if (keyValues.ContainsKey(full))
            {
                return keyValues[full];
            }
            return null;
        }

        /// <summary>
        /// Adds a new video stream
        /// </summary>
        /// <param name="device"></param>
        /// <param name="input"></param>
        /// <param name="keyValues"></param>
        /// <param name="index"></param>
        private void AddVideo(ArcsDeviceBE device, ArcsVideoInputBE input, Dictionary<string, string> keyValues, int index)
        {
            //Create video stream element
            ArcsVideoStreamBE stream = new ArcsVideoStreamBE(device.ID, index);

            //Update more information
            stream.Direction = ArcsStreamDirection.Out;
            // Both streams come from the single physical input, numbered from 1.
            stream.PhysicalInput = 1; //video input index starts from 1
            stream.InputIndex = index;

            //add stream to input
            device.ProducedStreams.Add(stream);

            //add the stream to the list of video streams
            input.VideoStreams.Add(stream);

            UpdateVideo(device, ref stream, keyValues);
        }

        /// <summary>
        /// Adds a new audio stream
        /// </summary>
        /// <param name="device"></param>
        /// <param name="audioInput"></param>
        /// <param name="keyValues"></param>
        private void AddAudio(ArcsDeviceBE device, ArcsAudioInputBE audioInput, Dictionary<string, string> keyValues)
        {
            string encoder = GetValue(keyValues, ConstValues.KEY_HAS_AUDIO);
            // Audio is added only when the value is exactly "yes", case sensitive.
            if (!string.IsNullOrEmpty(encoder) && encoder.Equals(ConstValues.VALUE_YES))
            {
                //Create audio stream element
                ArcsAudioStreamBE stream = new ArcsAudioStreamBE(device.ID, (int)ArcsAudioMediaSubType.ALAW);

                //Update more information
                stream.Direction = ArcsStreamDirection.Out;
                stream.PhysicalInput = 1; //no audio input, using video input id (starts from 1)
                stream.InputIndex = 0;    //starts from 0

                //add stream to input
                device.ProducedStreams.Add(stream);

                //add the stream to the list of audio streams
                audioInput.AudioStreams.Add(stream);

                UpdateAudio(device, ref stream, keyValues);
            }
        }

        /// <summary>
        /// Converts the string representation of the audio type to
        /// the type the driver uses.
        /// </summary>
        /// <param name="typeAsString"></param>
        /// <returns></returns>
        private ArcsAudioMediaSubType ConvertAudioSubType(string typeAsString)
        {
            switch (typeAsString)
            {
                case ConstValues.PROP_AUDIO_A_LAW:
                    return ArcsAudioMediaSubType.ALAW;
                case ConstValues.PROP_AUDIO_U_LAW:
                    return ArcsAudioMediaSubType.ULAW;

                default:
                    return ArcsAudioMediaSubType.Unspecified;
            }
        }

        /// <summary>
        /// Updates the audio stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="keyValues"></param>
        private void UpdateAudio(ArcsDeviceBE device, ref ArcsAudioStreamBE stream, Dictionary<string, string> keyValues)
        {
            //Fill audio stream information
            stream.MediaSubType = ConvertAudioSubType(GetValue(keyValues, ConstValues.KEY_AUDIO_BITRATE));
            stream.ConnectionParameters = GetConnectionParams(device, stream);

            // Build stream Name
            stream.Name = string.Format(ConstValues.FORMATTER_AUDIO_STREAM_NAME, device.Name, stream.MediaSubType);
            stream.WebPage = device.IPAddress.ToString();
        }

        /// <summary>
        /// Updates the video stream
        /// </summary>
        /// <param name="device"></param>
        /// <param name="stream"></param>
        /// <param name="keyValues"></param>
        private void UpdateVideo(ArcsDeviceBE device, ref ArcsVideoStreamBE stream, Dictionary<string, string> keyValues)
        {
            // Subtype comes from the stream index alone, not from device settings; it must be set
            // before the connection parameters are built.
            stream.MediaSubType = (stream.InputIndex == 0) ? ArcsVideoMediaSubType.MPEG4 : ArcsVideoMediaSubType.MJPEG;
            stream.ConnectionParameters = GetConnectionParams(device, stream);

            decimal frameRate = 0;
            // A missing or non-numeric frame rate rejects the device; both streams share this one
            // value.
            if (!decimal.TryParse(GetValue(keyValues, ConstValues.KEY_VIDEO_FPS), NumberStyles.Number, CultureInfo.InvariantCulture, out frameRate))
            {
                throw new ApplicationException(Resources.M_Device_Invalid);
            }
            stream.FrameRate = frameRate;

            // parse resolution
            string resolution = GetValue(keyValues, ConstValues.KEY_VIDEO_RESOLUTION);
            if (string.IsNullOrEmpty(resolution))
            {
                throw new ApplicationException(Resources.M_Device_Invalid);
            }

            // The resolution setting holds one entry per stream, e.g. "640x480,disable" gives
            // stream 0 "640X480" and stream 1 "DISABLE". Fewer entries than the stream index throw
            // an index error.
            String[] subResolutions = resolution.ToUpper().Split(",".ToCharArray());
            stream.Resolution = subResolutions[stream.InputIndex];

            stream.Enabled = !stream.Resolution.Equals(ConstValues.VALUE_VIDEO_DISABLED, StringComparison.InvariantCultureIgnoreCase);
            // A disabled stream gets no subtype, but its connection parameters were already set
            // from the earlier subtype.
            if (!stream.Enabled)
            {
                stream.MediaSubType = ArcsVideoMediaSubType.Unspecified;
            }

            // Build stream Name
            stream.Name = stream.Enabled ? String.Format((stream.InputIndex == 0) ? Resources.Formatter_VideoStream1Name : Resources.Formatter_VideoStream2Name, stream.Resolution, frameRate) : Resources.Disabled;

            // Assign the webpage
            stream.WebPage = device.IPAddress.ToString();
        }

        #endregion Utility Methods

    }
}
