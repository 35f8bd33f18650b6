using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.HTTP;
using Obnenex.SA.ArcsDriver.RenvoTec;

namespace Obnenex.SA.ArcsDriver.CalmeBex_Info
{
    /// <summary>
    /// ARCS implementation of Obnenex BC_6x_FD_6x camera driver.
    /// </summary>
    public class ArcsInformation : IArcsInformation
    {
        private ArcsSettings                m_settings;

        private IArcsHTTP                   m_arcsHttp;
        private IBC_FD_DeviceInformation    m_deviceInfo;

        /// <summary>
        /// Set the underlying ArcsHTTP object.
        /// </summary>
        public IArcsHTTP ArcsHTTPSeam
        {
            set { m_arcsHttp = value; }
        }

        /// <summary>
        /// Set the underlying Device Info object. This is for unit testing purpose only.
        /// </summary>
        public IBC_FD_DeviceInformation Seam_DeviceInfo
        {
            set { m_deviceInfo = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings"></param>
        public ArcsInformation(ArcsSettings settings)
        {
            // The HTTP client is built before the device-info object so that Initialize receives
            // the same instance; replacing ArcsHTTPSeam later does not reach m_deviceInfo.
            m_settings = settings;
            m_arcsHttp = new ArcsHTTP( m_settings.Log );
            m_deviceInfo = new BC_FD_DeviceInformation();
            m_deviceInfo.Initialize(m_settings.Log, m_arcsHttp);
        }


        /// <summary>
        /// Fill the default credentials for connection. 
        /// </summary>
        /// <param name="device"></param>
        public void FillDefaultCredentials(ref ArcsDeviceBE device)
        {
            device.UserName = ConstValues.DEFAULT_USERNAME;
            device.Password = ConstValues.DEFAULT_PASSWORD;
        }

        /// <summary>
        /// Fill the device information. If a camera is not found or 
        /// username/password is not correct, an error code is returned.
        /// </summary>
        /// <param name="device">IN/OUT:</param>
        /// <returns>the error code of the operation.</returns>
        public ArcsErrorCode FillDeviceInformation(ref ArcsDeviceBE device)
        {
            return m_deviceInfo.FillDeviceInformation( ref device );
        }

        /// <summary>
        /// Retrieve the available streams to the ARCS boject.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public ArcsErrorCode FillStreams( ref ArcsDeviceBE device )
        {            
            try
            {
                // Video is parsed before audio, so video streams take the lower ProducedStreams
                // positions; each new stream's index is the list count at the time it is created.
                ParseVideo( ref device );
                ParseAudio( ref device );
            }
            catch (Exception ex)
            {
                // Any failure in either step is turned into an error code, but streams already
                // added before the failure stay on the device.
                return CommonErrorConvert.Convert(ex, m_settings.Log, device);
            }
            return ArcsErrorCode.Obnenex_NoError;
        }

        /// <summary>
        /// Update the video or the audio stream according to the specified stream object.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        public ArcsErrorCode UpdateStream( ArcsDeviceBE device, ref ArcsMediaStreamBE stream )
        {
            try
            {
                // A stream that is neither audio nor video is left unchanged and still reports no
                // error.
                if ( stream is ArcsAudioStreamBE )
                {
                    ArcsAudioStreamBE curStream = stream as ArcsAudioStreamBE;
                    UpdateAudio( device, ref curStream );
                }
                else if ( stream is ArcsVideoStreamBE )
                {
                    ArcsVideoStreamBE curStream = stream as ArcsVideoStreamBE;
                    UpdateVideo( device, ref curStream );
                }
            }
            catch (Exception ex)
            {
                m_settings.Log.Error("BC_6x_FD_6x driver - UpdateStream; got exception: {0}.", ex.Message);
                return CommonErrorConvert.Convert(ex, m_settings.Log, device);
            }
            return ArcsErrorCode.Obnenex_NoError;
        }

        /// <summary>
        /// Check whether the specified device is supported by this driver.
        /// </summary>
        /// <param name="devicePrototype">IN - the devicePrototype for validation</param>
        /// <returns>bool - supported device or not</returns>
        public bool IsSupported( ArcsDeviceBE devicePrototype)
        {
            // The pattern is anchored at the end only, so any prefix before BC or FD is accepted;
            // a null Model would throw here.
            return Regex.IsMatch( devicePrototype.Model, ConstValues.SUPPORTED_MODELS_REGEX, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Get the desired connection URI string for re-playing the specified stream.
        /// </summary>
        /// <param name="device">IN: The device PN to which the specified stream is bounded.</param>
        /// <param name="stream">IN: The stream object currently being played.</param>
        public ArcsConnectionParamsBE GetConnectionParams( ArcsDeviceBE device, ArcsMediaStreamBE stream)
        {
            ArcsConnectionParamsBE result = new ArcsConnectionParamsBE();

            if( ArcsMediaType.Video == stream.MediaType )
            {
                ArcsVideoStreamBE videoStream = stream as ArcsVideoStreamBE;

                if (ArcsVideoMediaSubType.Mpeg4 == videoStream.MediaSubType ||
                    ArcsVideoMediaSubType.Jpeg == videoStream.MediaSubType ||
                    ArcsVideoMediaSubType.H264 == videoStream.MediaSubType )
                {
                  
                    result.ConnectionType = ArcsConnectionType.RTSP_Stream;
                    // URI_VIDEO is indexed by the numeric value of the subtype, so the order of
                    // that array must follow the enum; for example, H264 maps to "h264" at index
                    // 4.
                    result.ConnectionUri = string.Format(ConstValues.FORMATTER_URI_VIDEO, device.IPAddress, ConstValues.URI_VIDEO[(int)videoStream.MediaSubType]);

                    // The second H264 stream gets "_2" appended, but only when a first H264 stream
                    // with input index 1 is already listed on input 0.
                    if( ArcsVideoMediaSubType.H264 == videoStream.MediaSubType && 2 == stream.InputIndex)
                    {
                        // Because the stream being resolved may not be added yet, this search
                        // depends on the order in which ParseVideo adds streams.
                        foreach (ArcsVideoStreamBE singleStream in device.VideoInputs[0].VideoStreams)
                        {
                            if (ArcsVideoMediaSubType.H264 == singleStream.MediaSubType  && 1 == singleStream.InputIndex)
                            {
                                result.ConnectionUri += "_2";
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // For unsupported subtypes the result keeps its default connection type and
                    // URI.
                    m_settings.Log.Info( "Arcs BC_6x_FD_6x driver - GetConnectionParams; media type not supported. Type: {0}", videoStream.MediaSubType);
                }
            }
            else if( ArcsMediaType.Audio == stream.MediaType )
            {
                result.ConnectionType = ArcsConnectionType.RTSP_Stream;
                result.ConnectionUri = string.Format(ConstValues.FORMATTER_URI_AUDIO, device.IPAddress);
            }
            else
            {
                m_settings.Log.Info( "Arcs BC_6x_FD_6x driver - GetConnectionParams; stream type not supported. Type: {0}", stream.MediaType);
            }
            
            return result;
        }

        /// <summary>
        /// Gets a list of supported input events for the specified device. Events are generated 
        /// by the device itself and carry specific information about its input source.
        /// For example, Motion Detection event on a certain camera etc.
        /// </summary>
        /// <param name="input">IN: The device input to which the event belongs.</param>
        /// <param name="device">IN: The driver device object. PN/ProducerString must be filled (!) </param>
        /// <remarks>
        /// List of all supported input events. E.g.:
        /// { ArcsEventType.TamperingDetecting, ArcsEventType.MotionDetecting, ArcsEventType.Custom}
        /// </remarks>
        public List<ArcsEventType> GetEventListOfVideoInput(ArcsVideoInputBE input, ArcsDeviceBE device)
        {
            return new List<ArcsEventType>();
        }

        /// <summary>
        /// Get the event list supported by all inputs on a device.
        /// </summary>
        /// <param name="device">IN: The device from which to retrieve the event list</param>
        /// <returns>The event list of all inputs</returns>
        /// <remarks>
        /// List of all supported input events. E.g.:
        /// { ArcsEventType.TamperingDetecting, ArcsEventType.MotionDetecting, ArcsEventType.Custom}
        /// </remarks>
        public List<ArcsEventType> GetEventListByDeviceType(ArcsDeviceBE device)
        {
            return new List<ArcsEventType>();
        }

        /// <summary>
        /// Every call makes a separate HTTP request for a single parameter group and returns null
        /// when the root-prefixed key is absent from the reply.
        /// </summary>
        private string RetrieveProperty(string propertyName, ArcsDeviceBE device)
        {
            Dictionary<string, string> keyValues = m_arcsHttp.GetHTTPVars(propertyName,
                                                    ConstValues.FORMATTER_URI_HTTP_GET, 
                                                    device.IPAddress, device.UserName, device.Password);

            // A name such as "Image.I0.RateControl.MaxFPS" is looked up as
            // "root.Image.I0.RateControl.MaxFPS".
            string key = string.Format(ConstValues.KEY_PREFIX, propertyName);
            if (keyValues.ContainsKey(key))
            {
                return keyValues[key];
            }
            return null;
        }

        private ArcsAudioMediaSubType ConvertAudioSubType(string typeAsString)
        {
            // Matching is case-sensitive, so values such as "ULAW", null or any other string map
            // to Unknown.
            switch (typeAsString)
            {
                case ConstValues.PROP_AUDIO_A_LAW:
                    return ArcsAudioMediaSubType.G711A;
                case ConstValues.PROP_AUDIO_U_LAW:
                    return ArcsAudioMediaSubType.G711U;
                default:
                    return ArcsAudioMediaSubType.Unknown;
            }
        }

        /// <summary>
        /// Retrieve supported video stream information
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private List<ArcsVideoStreamInformationBE> GetVideoStreamInfoList(ArcsDeviceBE device)
        {
            List<ArcsVideoStreamInformationBE> streamInfoList = new List<ArcsVideoStreamInformationBE>();

            string ResolutionList = this.RetrieveProperty(ConstValues.KEY_VIDEO_RESOLUTION, device);

            if (!String.IsNullOrEmpty(ResolutionList))
            {
                // The camera returns one comma-separated resolution per stream slot, and position
                // i in this list lines up with position i of the model's subtype table.
                string[] ResolutionSubStr = ResolutionList.Split(',');
                ArcsVideoMediaSubType[] videoList = this.GetVideoMediaTypeList(device.Model);
                // GetVideoMediaTypeList never returns null, so this branch is not reached with the
                // tables as they stand.
                if (videoList == null)
                {
                    m_settings.Log.Error("Arcs BC_6x_FD_6x driver - GetVideoStreamList; Camera model {0} is not supported.", device.Model);
                    return streamInfoList;
                }

                // A count mismatch yields no streams at all, rather than a partial list.
                if (videoList.Length != ResolutionSubStr.Length)
                {
                    m_settings.Log.Error("Arcs BC_6x_FD_6x driver - GetVideoStreamList; The length of Resolution parameter array must be {0}.", videoList.Length);
                    return streamInfoList;
                }
                
                for (int i = 0; i < videoList.Length; i++)
                {
                    // Slots marked "disable" are dropped, so later entries move down and input
                    // indexes count enabled streams only, not camera slots.
                    if (!ConstValues.KEY_DISABLE.Equals(ResolutionSubStr[i], StringComparison.OrdinalIgnoreCase))
                    {
                        ArcsVideoStreamInformationBE subInfo = new ArcsVideoStreamInformationBE();
                        subInfo.SubType = videoList[i];
                        subInfo.Resolution = ResolutionSubStr[i];
                        streamInfoList.Add(subInfo);
                    }
                }
            }

            return streamInfoList;
        }
        
        /// <summary>
        /// Retrieve video streams.
        /// </summary>
        /// <param name="device"></param>
        private void ParseVideo( ref ArcsDeviceBE device )
        {
            // This requires the device to already have at least one video input; it throws
            // otherwise.
            ArcsVideoInputBE videoInput = device.VideoInputs[0];

            int inpIndex = 1;

            /// get video stream information List
            List<ArcsVideoStreamInformationBE> streamInfoList = this.GetVideoStreamInfoList(device);

            foreach (ArcsVideoStreamInformationBE video in streamInfoList)
            {
                ArcsVideoStreamBE videoStream = new ArcsVideoStreamBE( device.ID, device.ProducedStreams.Count );
                videoStream.Direction = ArcsStreamDirection.Out;
                videoStream.PhysicalInput = 1;
                // Input indexes start at 1 and are later used as one-based positions in the stream
                // info list.
                videoStream.InputIndex = inpIndex++;
                device.ProducedStreams.Add( videoStream );

                videoInput.VideoStreams.Add( videoStream );
                
                // The stream is added to both lists before UpdateVideo runs, so
                // GetConnectionParams can see the streams that are already registered.
                this.UpdateVideo(device, ref videoStream);
            }
        }

        private void ParseAudio(ref ArcsDeviceBE device)
        {
            // Like ParseVideo, this requires an existing audio input at position 0.
            ArcsAudioInputBE audioInput = device.AudioInputs[0];

            string audioExist = RetrieveProperty(ConstValues.KEY_HAS_AUDIO, device);
            // Audio is added only when the camera reports "yes", ignoring case; a missing property
            // means no audio stream.
            if (!String.IsNullOrEmpty(audioExist) && ConstValues.KEY_YES.Equals(audioExist, StringComparison.OrdinalIgnoreCase))
            {
                ArcsAudioStreamBE audioStream = new ArcsAudioStreamBE(device.ID, device.ProducedStreams.Count);
                audioStream.Direction = ArcsStreamDirection.Out;
                audioStream.PhysicalInput = 1;
                audioStream.InputIndex = 1;
                device.ProducedStreams.Add(audioStream);

                audioInput.AudioStreams.Add(audioStream);

                UpdateAudio(device, ref audioStream);
            }
        }

        /// <summary>
        /// retrieve video media subtypes by the camera model name.
        /// </summary>
        /// <param name="modelName"></param>
        private ArcsVideoMediaSubType[] GetVideoMediaTypeList(string modelName)
        {
            // Models matching BC64 or FD64 use the four-slot table, while all other models use the
            // three-slot table.
            if (Regex.IsMatch(modelName, ConstValues.SUPPORTED_MODELS_MPEG4_REGEX, RegexOptions.IgnoreCase))
            {
                return ConstValues.TYPE1_MEDIATYPES;
            }
            else
            {
                return ConstValues.TYPE2_MEDIATYPES;
            }
        }

        /// <summary>
        /// Update audio browse stream
        /// </summary>
        /// <param name="device"></param>
        /// <param name="stream"></param>
        private void UpdateAudio(ArcsDeviceBE device, ref ArcsAudioStreamBE stream)
        {
            string type = RetrieveProperty(ConstValues.KEY_AUDIO_BITRATE, device);

            stream.MediaSubType = ConvertAudioSubType(type);
            stream.Name = string.Format(ConstValues.FORMATTER_AUDIO_STREAM_NAME, device.Name, stream.MediaSubType);
            stream.WebPage = device.IPAddress.ToString();
            stream.ConnectionParameters = this.GetConnectionParams(device, stream);
        }

        private void UpdateVideo(ArcsDeviceBE device, ref ArcsVideoStreamBE stream)
        {
            // The resolution list is fetched again on every call, so each stream update costs
            // another HTTP request.
            List<ArcsVideoStreamInformationBE> streamInfoList = GetVideoStreamInfoList(device);

            /// disabled
            if (2 == stream.InputIndex && 1 == streamInfoList.Count)
            {
                stream.Enabled = false;
                return;
            }

            // The index is one-based; any InputIndex greater than the list count will throw.
            stream.MediaSubType = streamInfoList[stream.InputIndex - 1].SubType;
            stream.Resolution = streamInfoList[stream.InputIndex - 1].Resolution.ToUpper();
            
            stream.WebPage = device.IPAddress.ToString();
            stream.ConnectionParameters = this.GetConnectionParams(device, stream);
            
            // If parsing fails, TryParse sets the output to 0, which is the same as the default
            // value here.
            decimal frameRateValue = ConstValues.DEFAULT_FRAMERATE;
            string frameRate = RetrieveProperty(ConstValues.KEY_VIDEO_FPS, device);
            if (!String.IsNullOrEmpty(frameRate))
            {
                // Parsed with the invariant culture, so a point-separated value reads the same
                // whatever the host's locale.
                decimal.TryParse(frameRate, NumberStyles.Number, CultureInfo.InvariantCulture, out frameRateValue);
            }
            stream.FrameRate = frameRateValue;

            stream.Name = string.Format(Properties.Resources.Formatter_VideoStreamName, EnumConvert.ToHumanReadable(stream.MediaSubType), stream.Resolution, frameRateValue);
        }

    }
}
