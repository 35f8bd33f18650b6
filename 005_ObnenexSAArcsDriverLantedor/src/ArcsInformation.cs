/*
 * Discovers a device's audio and video streams, builds their RTSP connection URIs, checks whether
 * a manually added device answers, and reads motion-region and PTZ capabilities, all through named
 * parameters fetched from the device's param.cgi HTTP API. FillStreams drives ParseAudio and
 * ParseVideo, which read one-based entity counts, create stream entries, attach them to matching
 * inputs and to device.ProducedStreams, then call UpdateAudio or UpdateVideo to fill codec, name
 * and connection data. Those methods end in GetConnectionParams, which asks for per-stream Rtsp
 * override values only while m_status reports the device as Connected. Every request goes through
 * the single m_arcsHttp instance, which is also handed to the device-information helper in the
 * constructor. ConstValues supplies the URI templates and the composite-format property names
 * these methods fill in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Net;
using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.HTTP;
using Obnenex.SA.ArcsDriver.Lantedor.Properties;

namespace Obnenex.SA.ArcsDriver.Lantedor
{
    /// <summary>
    /// Holds no per-device state: every method takes the device object and queries it afresh, so
    /// the same instance can serve several devices as long as the shared HTTP object allows it.
    /// </summary>
    public class ArcsInformation : IArcsInformation
    {
        /// <summary>
        /// The only channel for device queries in this class; the constructor also passes this same
        /// object to m_deviceInfo.Initialize.
        /// </summary>
        private IArcsHTTP m_arcsHttp;
        /// <summary>
        /// Supplies the Log used for warnings and errors; it is read in the constructor, so it must
        /// not be null.
        /// </summary>
        private ArcsSettings m_settings;
        /// <summary>
        /// Consulted by IsSupported and GetOverwriteProperties; only the Connected status lets
        /// those methods contact the device.
        /// </summary>
        private IArcsStatus m_status;
        /// <summary>
        /// Receives FillDeviceInformation calls unchanged, so device identity data comes entirely
        /// from this object.
        /// </summary>
        private ILantedorDeviceInformation m_deviceInfo;
        
        /// <summary>
        /// Test seam setter, replaces the http dependancy.
        /// </summary>
        public IArcsHTTP Seam_ArcsHTTP
        {
            set
            {
                // Changes only this field; m_deviceInfo was initialized with the earlier HTTP
                // object and is not re-initialized here.
                this.m_arcsHttp = value;
            }
        }

        /// <summary>
        /// Test seam setter, replaces the underlining device device information.
        /// </summary>
        public ILantedorDeviceInformation Seam_DeviceInfo
        {
            set
            {
                // The replacement is used as given; it is not initialized here, so it must already
                // be ready for FillDeviceInformation.
                this.m_deviceInfo = value;
            }
        }

        /// <summary>
        /// The order matters: the HTTP object must exist before the device-information helper is
        /// initialized with it.
        /// </summary>
        public ArcsInformation(ArcsSettings settings, IArcsStatus status)
        {
            this.m_settings = settings;
            this.m_arcsHttp = new ArcsHTTP(m_settings.Log);
            this.m_status = status;
            this.m_deviceInfo = new LantedorDeviceInformation();
            // Initialize receives the settings and the HTTP object, so device-information requests
            // and stream requests share one connection object.
            this.m_deviceInfo.Initialize(this.m_settings, this.m_arcsHttp);
        }

        /// <summary>
        /// Fills the device with the suitable default settings
        /// </summary>
        /// <param name="device">The device to set</param>
        public void FillDefaultCredentials(ref ArcsDeviceBE device)
        {
            // Overwrites any credentials already on the device with the ConstValues defaults,
            // whether or not the device had some set.
            device.UserName = ConstValues.DEFAULT_USERNAME;
            device.Password = ConstValues.DEFAULT_PASSWORD;
        }

        /// <summary>
        /// Provides a list of operational events based on the usage capability of the device.
        /// </summary>
        /// <param name="device">The device to define the list of vendor.</param>
        /// <returns>The vendor's event list of types.</returns>
        public List<ArcsEventType> GetEventListByDeviceType(ArcsDeviceBE device)
        {
            // A new list each call, so callers may modify it freely.
            List<ArcsEventType> retVal = new List<ArcsEventType>(); // Default is Empty list

            //We do not have any specialised functionality.
            return retVal;
        }

        /// <summary>
        /// Asks the camera's physical input whether motion is supported and how many regions of
        /// interest it has, then checks each region's Enabled flag. The first enabled region adds
        /// CameraTampering. Any exception, whether an HTTP failure or an unparsable value, is
        /// swallowed and yields an empty list.
        /// </summary>
        public List<ArcsEventType> GetEventListOfVideoInput(ArcsVideoInputBE camera, ArcsDeviceBE device)
        {
            List<ArcsEventType> retVal = new List<ArcsEventType>(); // Default is Empty list

            try
            {
                // Check video motion detector
                string motionSupported = m_arcsHttp.GetHTTPVar(String.Format(ConstValues.PROPERTY_VIDEO_MOTION_SUPPORTED, camera.PhysicalInput),
                                                               ConstValues.URI_HTTP_GET, device.IPAddress, device.UserName, device.Password);
                // Both values are requested before either is checked, so an unsupported camera
                // still costs two requests.
                string regionCount = m_arcsHttp.GetHTTPVar(String.Format(ConstValues.PROPERTY_VIDEO_MOTION_ROI_COUNT, camera.PhysicalInput),
                                                           ConstValues.URI_HTTP_GET, device.IPAddress, device.UserName, device.Password);

                // Boolean.Parse accepts "true" or "false" in any letter case; any other text
                // throws, and the catch below turns that into an empty result.
                if (!string.IsNullOrEmpty(motionSupported) && Boolean.Parse(motionSupported) && !string.IsNullOrEmpty(regionCount))
                {
                    bool isVMDEnabled = false;
                    // The count is made one higher so the loop from 1 covers every region:
                    // RoiCount "3" gives 4 and checks regions 1, 2 and 3, while "0" checks none.
                    int maxROIRegion = int.Parse(regionCount) + 1;
                    for (int roiRegion = 1; roiRegion < maxROIRegion; roiRegion++)
                    {
                        string vmdEnabled = m_arcsHttp.GetHTTPVar(String.Format(ConstValues.PROPERTY_VIDEO_VMD_ENABLE, camera.PhysicalInput, roiRegion),
                                                                  ConstValues.URI_HTTP_GET, device.IPAddress, device.UserName, device.Password);
                        if (!string.IsNullOrEmpty(vmdEnabled) && Boolean.Parse(vmdEnabled))
                        {
                            isVMDEnabled = true;
                            // Stops at the first enabled region, which avoids further requests;
                            // one enabled region is enough.
                            break;
                        }
                    }

                    if (isVMDEnabled)
                    {
                        // CameraTampering is the only event this method can return.
                        retVal.Add(ArcsEventType.CameraTampering);
                    }
                }
            }
            catch
            {}

            // Add is the last step that can run in the try, so after an exception the list is
            // always empty.
            return retVal;
        }

        /// <summary>
        /// Get the Device information. This function is used during the device
        /// connection mechanism.
        /// </summary>
        /// <param name="device">The device contain device information.</param>
        /// <returns>The error code the according to the connect's result</returns>
        public virtual ArcsErrorCode FillDeviceInformation(ref ArcsDeviceBE device)
        {
            // Delegates entirely to the helper set in the constructor or through Seam_DeviceInfo.
            return m_deviceInfo.FillDeviceInformation(ref device);
        }

        /// <summary>
        /// Fills information about a device's streams into the BE.
        /// </summary>
        /// <param name="device">IN an existing device, OUT also contains the device information.</param>
        /// <returns>ArcsErrorCode</returns>
        public virtual ArcsErrorCode FillStreams(ref ArcsDeviceBE device)
        {
            try
            {
                // The order sets stream numbering: each stream's second constructor argument is
                // ProducedStreams.Count at creation, so audio outputs come first, then audio
                // inputs, video outputs and video inputs.
                ParseAudio(ref device, ArcsStreamDirection.Output);
                ParseAudio(ref device, ArcsStreamDirection.Input);

                ParseVideo(ref device, ArcsStreamDirection.Output);
                ParseVideo(ref device, ArcsStreamDirection.Input);

                return ArcsErrorCode.OK;
            }
            catch (Exception e)
            {
                // The first exception stops the remaining parses, but streams already added to
                // device.ProducedStreams stay there.
                return CommonErrorConvert.Convert(e, m_settings.Log, device);
            }
        }

        /// <summary>
        /// Update stream attributes in existing device, update streams related to all Resolution and Framerate. 
        /// </summary>
        /// <param name="device">IN an existing device, OUT Updated with the new stream information.</param>
        /// <param name="stream">IN/OUT the media stream, 
        /// Resolution and FrameRate only if ConnectionState == connected, otherwise N/A. Seam ArcsInformation</param>
        /// <returns>The error code.</returns>
        public virtual ArcsErrorCode UpdateStream(ArcsDeviceBE device, 
            ref ArcsMediaStreamBE stream)
        {
            try
            {
                // A stream that is neither audio nor video is left untouched and still reports OK.
                if (stream is ArcsAudioStreamBE)
                {
                    ArcsAudioStreamBE audioStream = stream as ArcsAudioStreamBE;
                    // UpdateAudio changes the stream object's properties rather than replacing it,
                    // so the caller's stream sees the update even though the ref points at a local
                    // variable.
                    UpdateAudio(device, ref audioStream);
                }
                else if (stream is ArcsVideoStreamBE)
                {
                    ArcsVideoStreamBE videoStream = stream as ArcsVideoStreamBE;
                    UpdateVideo(device, ref videoStream);
                }

                return ArcsErrorCode.OK;
            }
            catch (Exception e)
            {
                m_settings.Log.Error("Lantedor driver - UpdateStream; got exception: {0}.", e.Message);
                // The error is logged here before conversion, which may log it again through the
                // same Log.
                return CommonErrorConvert.Convert(e, m_settings.Log, device);
            }
        }

        /// <summary>
        /// Returns true only when the status object reports Connected and a request for
        /// General.ProtocolVersion either succeeds or is refused with 401 Unauthorized. Any other
        /// WebException gives false; exceptions of other types are not caught here and reach the
        /// caller.
        /// </summary>
        public virtual bool IsSupported(ArcsDeviceBE devicePrototype)
        {
            //This function is only used if the device is manual discovered.
            //Normally all incoming announcements are for us, but in this case
            //we have no info about the device. To fullfill ONVIF we have no option here
            //than to perform a device information request.
            bool retVal = false;
                    
            if (ArcsDeviceStatus.Connected == this.m_status.RequestStatus(devicePrototype))
            {
                try
                {
                    m_arcsHttp.ExecuteHTTPRequest(new Uri(string.Format(ConstValues.URI_HTTP_GET, devicePrototype.IPAddress, ConstValues.PROPERTY_PROTOCOL_VERSION)),
                                                          devicePrototype.UserName, devicePrototype.Password);
                    retVal = true;
                }
                catch (WebException e)
                {
                    // This code only works when matching the response to the request url. 
                    // The request goes to the gateway, that performs a redirection. The renders
                    // the check impossible.
                    if (e.Response is HttpWebResponse &&
                            HttpStatusCode.Unauthorized ==
                                (e.Response as HttpWebResponse).StatusCode)
                    {
                        // A 401 shows the device served the API path and only rejected the
                        // credentials, so it still counts as supported.
                        retVal = true;
                    }
                } // The lantedor devices respond fairly static at this point. No other measure required.
            }

            return retVal;
        }

        /// <summary>
        /// Gets the connection parameters to an media stream. The connection params which is returned 
        /// should include URI, credential and connection type.
        /// <param name="device"> The produce device. </param>
        /// <param name="stream"> The media stream. </param>
        /// <returns>The filled connection parameter</returns>
        /// </summary>
        public virtual ArcsConnectionParamsBE GetConnectionParams(ArcsDeviceBE device, ArcsMediaStreamBE stream)
        {
            // Builds an RTSP URI for a video or audio stream, using per-stream Rtsp override
            // values where the device reports them. For any other media type it logs an error and
            // returns the params object unchanged from construction.
            ArcsConnectionParamsBE connectionParams = new ArcsConnectionParamsBE();

            if (ArcsMediaType.Video == stream.MediaType)
            {
                // A direct cast, so a Video-typed stream that is not an ArcsVideoStreamBE throws
                // InvalidCastException.
                ArcsVideoStreamBE vidStream = (ArcsVideoStreamBE)stream;
                connectionParams.ConnectionType = ArcsConnectionType.Cgi;
                string overwritePort = string.Empty;
                string overwriteIPAddress = string.Empty;
                string overwritePath = string.Empty;
                // Cameras, encoders and decoders have input connectors.
                string direction = ((ArcsStreamDirection.Output == stream.Direction) ? 
                        ConstValues.PROPERTY_VIDEO_OUTPUT : ConstValues.PROPERTY_VIDEO_INPUT);

                // For direction Input, PhysicalInput 1, an H264 subtype and InputIndex 2 this
                // gives "VideoInput.1.h264.2". URI_VIDEO is indexed by the enum's numeric value,
                // so a value outside 0 to 4 throws.
                string streamPrefix = string.Format("{0}.{1}.{2}.{3}",
                    direction,
                    stream.PhysicalInput,
                    ConstValues.URI_VIDEO[(int)vidStream.MediaSubType],
                    stream.InputIndex);

                // The out values may come back null when the device omits a key, which is why
                // every check below uses IsNullOrEmpty.
                GetOverwriteProperties(device,
                                       streamPrefix,
                                       out overwritePort,
                                       out overwriteIPAddress,
                                       out overwritePath);

                if (!String.IsNullOrEmpty(overwritePath))
                {
                    connectionParams.ConnectionUri = string.Format(String.IsNullOrEmpty(overwritePort) ? "rtsp://{0}/{2}" : "rtsp://{0}:{1}/{2}",
                                                                   String.IsNullOrEmpty(overwriteIPAddress) ? device.IPAddress.ToString() : overwriteIPAddress,
                                                                   overwritePort,
                                                                   overwritePath);
                }
                else
                {
                    // The port is argument {5}, so it can be appended to the host without
                    // reordering the other arguments; the format without it simply never refers to
                    // {5}.
                    string portbindingformat = String.IsNullOrEmpty(overwritePort) ? 
                        "rtsp://{0}/{1}/{2}/{3}/{4}" : "rtsp://{0}:{5}/{1}/{2}/{3}/{4}";
                    string overwriteIp = string.IsNullOrEmpty(overwriteIPAddress) ? 
                        device.IPAddress.ToString() : overwriteIPAddress;

                    connectionParams.ConnectionUri = string.Format(portbindingformat,
                                                                  overwriteIp,
                                                                  direction,
                                                                  stream.PhysicalInput,
                                                                  ConstValues.URI_VIDEO[(int)vidStream.MediaSubType],
                                                                  stream.InputIndex,
                                                                  overwritePort);
                }
            }
            else if (ArcsMediaType.Audio == stream.MediaType)
            {
                // Throws InvalidCastException if an Audio-typed stream is not an
                // ArcsAudioStreamBE.
                ArcsAudioStreamBE audStream = (ArcsAudioStreamBE)stream;
                connectionParams.ConnectionType = ArcsConnectionType.Cgi;
                string direction = ((ArcsStreamDirection.Output == stream.Direction) ? ConstValues.PROPERTY_AUDIO_OUTPUT : ConstValues.PROPERTY_AUDIO_INPUT);

                string overwritePort = string.Empty;
                string overwriteIPAddress = string.Empty;
                string overwritePath = string.Empty;

                // Audio streams are identified only by direction and physical input, for example
                // "AudioInput.2", so override keys look like "AudioInput.2.Rtsp.Port".
                string streamPrefix = string.Format("{0}.{1}", 
                    direction,                    
                    stream.PhysicalInput);

                GetOverwriteProperties(device,
                                       streamPrefix,
                                       out overwritePort,
                                       out overwriteIPAddress,
                                       out overwritePath);

                if (!String.IsNullOrEmpty(overwritePath))
                {
                    connectionParams.ConnectionUri = string.Format(String.IsNullOrEmpty(overwritePort) ? "rtsp://{0}/{2}" : "rtsp://{0}:{1}/{2}",
                                                                   String.IsNullOrEmpty(overwriteIPAddress) ? device.IPAddress.ToString() : overwriteIPAddress,
                                                                   overwritePort,
                                                                   overwritePath);
                }
                else
                {
                    string portbindingformat = String.IsNullOrEmpty(overwritePort) ? 
                        "rtsp://{0}/{1}/{2}" : "rtsp://{0}:{3}/{1}/{2}";
                    string overwriteIp = string.IsNullOrEmpty(overwriteIPAddress) ? 
                        device.IPAddress.ToString() : overwriteIPAddress;
                    
                    connectionParams.ConnectionUri = string.Format(portbindingformat,
                                                                   overwriteIp,
                                                                   direction,
                                                                   stream.PhysicalInput,
                                                                   overwritePort);
                }
            }
            else
            {
                // No exception is raised; the caller receives connection params without a URI.
                m_settings.Log.Error("Arcs Lantedor driver - GetConnectionParams; stream type ({0}) not supported.", stream.MediaType);
            }

            return connectionParams;
        }

        /// <summary>
        /// Gets e-PTZ properties
        /// </summary>
        /// <param name="arcsHTTP">ArcsHTTP</param>
        /// <param name="settings">The current driver setting.</param>
        /// <param name="device">The current device</param>
        public static void FillPTZCapabilities(IArcsHTTP arcsHTTP, ArcsSettings settings, ref ArcsDeviceBE device)
        {
            // Reads "PTZ.Capabilities.EntityCount". A failed request is logged as a warning and
            // rethrown as an ApplicationException with the connect-failed resource text. Otherwise
            // IsPTZSupported follows the count, and IsDome is always set to false.
            string ptzEntities = null;
                
            try
            {
                ptzEntities = arcsHTTP.GetHTTPVar(
                    String.Format(ConstValues.PROPERTY_NUMBER_OF, ConstValues.PROPERTY_PTZ),
                    ConstValues.URI_HTTP_GET, device.IPAddress, device.UserName, device.Password);
            }
            catch (Exception ex)
            {
                settings.Log.Warning("Arcs Lantedor driver - FillPTZCapabilities; ({0}) exception on query API: {1}", device.IPAddress, ex.Message);
                throw new ApplicationException(Resources.M_Connect_Device_Failed);
            }

            // Default assumption.
            device.IsDome = false;
            // These defaults are set only after the request succeeded, so an invalid or missing
            // count leaves both flags false.
            device.IsPTZSupported = false;

            int ptzEntitiesAmount = 0;

            if (!String.IsNullOrEmpty(ptzEntities) && int.TryParse(ptzEntities, out ptzEntitiesAmount))
            {
                // A count of "2" enables PTZ; "0" or any negative number leaves it disabled.
                device.IsPTZSupported = (ptzEntitiesAmount > 0);

                return;
            }
            
            // This is reached only for an empty, missing or non-integer value, and is logged as
            // information rather than as an error.
            settings.Log.Info("Arcs Lantedor driver - FillPTZCapabilities; ({0}) missing or invalid parameter 'PTZ.Capabilities.EntityCount', PTZ support is disabled by default.",
                device.IPAddress);
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Both "g711" and "g711u" map to G711U, and any
        /// other value, including null, maps to UNKNOWN.
        /// </summary>
        private ArcsAudioMediaSubType ConvertAudioSubType(string type)
        {
            switch (type)
            {
                case (ConstValues.MEDIA_SUBTYPE_A_LAW):
                    return (ArcsAudioMediaSubType.G711A);
                case (ConstValues.MEDIA_SUBTYPE_U_LAW_DEFAULT):
                    return (ArcsAudioMediaSubType.G711U);
                case (ConstValues.MEDIA_SUBTYPE_U_LAW):
                    return (ArcsAudioMediaSubType.G711U);
                default:
                    return (ArcsAudioMediaSubType.UNKNOWN);
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive; an unrecognized codec maps to UNKNOWN, which is
        /// index 0 in URI_VIDEO and so appears as "UNKNOWN" in URIs and property keys.
        /// </summary>
        private ArcsVideoMediaSubType ConvertVideoSubType(string type)
        {
            switch (type)
            {
                case (ConstValues.MEDIA_SUBTYPE_MPEG2):
                    return (ArcsVideoMediaSubType.MPEG2);
                case (ConstValues.MEDIA_SUBTYPE_MPEG4):
                    return (ArcsVideoMediaSubType.MPEG4);
                case (ConstValues.MEDIA_SUBTYPE_MJPEG):
                    return (ArcsVideoMediaSubType.MJPEG);
                case (ConstValues.MEDIA_SUBTYPE_H264):
                    return (ArcsVideoMediaSubType.H264);
                default:
                    return (ArcsVideoMediaSubType.UNKNOWN);
            }
        }

        /// <summary>
        /// Creates one audio stream per reported entity in the chosen direction, always with
        /// InputIndex 1. Input streams are also attached to the AudioInputs entry with the same
        /// physical input, and each stream is added to ProducedStreams before UpdateAudio completes
        /// it.
        /// </summary>
        private void ParseAudio(ref ArcsDeviceBE device, ArcsStreamDirection direction)
        {
            string category = (direction == ArcsStreamDirection.Output) ?
                ConstValues.PROPERTY_AUDIO_OUTPUT : ConstValues.PROPERTY_AUDIO_INPUT;

            // Get the number of outputs from properties.
            // We count from zero, but have a one based value from properties so increase the value.
            int mediaStreamCount = RetrieveOneBasedCount(String.Format(ConstValues.PROPERTY_NUMBER_OF, category), 
                device);

            // EntityCount "2" makes mediaStreamCount 3, so indices 1 and 2 are created; a missing
            // or invalid count makes it 1 and creates nothing.
            for (int mediaStreamIndex = 1; mediaStreamIndex < mediaStreamCount; mediaStreamIndex++)
            {
                // A stream entry
                ArcsAudioStreamBE stream = new ArcsAudioStreamBE(device.ID, device.ProducedStreams.Count);
                // InputIndex is fixed at 1 because audio entries have no per-codec streams; the
                // audio connection URI does not use it.
                stream.Direction = direction;
                stream.InputIndex = 1;
                stream.PhysicalInput = mediaStreamIndex;

                if (ArcsStreamDirection.Input == stream.Direction)
                {
                    // Find runs the delegate immediately, so capturing this copy gives the current
                    // index.
                    int physicalInput = mediaStreamIndex;
                    ArcsAudioInputBE input = device.AudioInputs.Find(delegate(ArcsAudioInputBE inputInList)
                    {
                        return (inputInList.PhysicalInput == physicalInput);
                    });

                    // If no input matches, the stream is still added to ProducedStreams; output
                    // streams are never attached to an input.
                    if (null != input)
                    {
                        input.AudioStreams.Add(stream);
                    }
                }

                device.ProducedStreams.Add(stream);

                // Any HTTP exception from the codec query propagates to FillStreams, after this
                // stream has already been added to the device.
                UpdateAudio(device, ref stream);
            }
        }

        /// <summary>
        /// Reads the codec from a key such as "AudioInput.1.Codec", derives the subtype and a
        /// display name, and rebuilds the connection params. It is virtual, so subclasses can
        /// change how audio streams are completed.
        /// </summary>
        protected virtual void UpdateAudio(ArcsDeviceBE device, ref ArcsAudioStreamBE stream)
        {
            string category = (stream.Direction == ArcsStreamDirection.Output) ?
                ConstValues.PROPERTY_AUDIO_OUTPUT : ConstValues.PROPERTY_AUDIO_INPUT;

            // Retrieve media stream information.
            string codecValue = RetrieveProperty(
                String.Format(ConstValues.PROPERTY_CODEC, category, stream.PhysicalInput),
                device);

            // Convert values to processable values.
            stream.MediaSubType = this.ConvertAudioSubType(codecValue);

            // Create stream names.
            string retFormatter = (stream.Direction == ArcsStreamDirection.Output) ?
                Resources.Formatter_Speaker : Resources.Formatter_Microphone;
            // The speaker or microphone resource formatter receives the device name and the
            // readable codec name.
            stream.Name = string.Format(retFormatter, device.Name, EnumConvert.ToHumanReadable(stream.MediaSubType));
            stream.WebPage = device.IPAddress.ToString();
            // Get the connection parameters
            stream.ConnectionParameters = this.GetConnectionParams(device, stream);
        }

        /// <summary>
        /// Each physical entry in the category reports a comma-separated codec list, and each codec
        /// has its own one-based stream count. One stream is created for every combination of
        /// entry, codec and stream number, so two codecs with two streams each give four streams
        /// for that entry.
        /// </summary>
        private void ParseVideo(ref ArcsDeviceBE device, ArcsStreamDirection direction)
        {
            // The category is chosen the opposite way from ParseAudio: Output reads VideoInput and
            // Input reads VideoOutput. The loop below flips the direction back, so streams found under
            // VideoInput end up with Direction Input, which UpdateVideo and GetConnectionParams
            // map back to VideoInput.
            string category = (direction == ArcsStreamDirection.Output) ?
                ConstValues.PROPERTY_VIDEO_INPUT : ConstValues.PROPERTY_VIDEO_OUTPUT;

            // Get the number of outputs from properties.
            // We count from zero, but have a one based value from properties so increase the value.
            int mediaStreamCount = RetrieveOneBasedCount(String.Format(ConstValues.PROPERTY_NUMBER_OF, category),
                device);

            // Each iteration makes its own codec-list request, for example
            // "VideoInput.1.Capabilities.CodecList".
            for (int mediaStreamIndex = 1; mediaStreamIndex < mediaStreamCount; mediaStreamIndex++)
            {
                string codecs = RetrieveProperty(
                    String.Format(ConstValues.PROPERTY_CODEC_LIST, category, mediaStreamIndex),
                    device);

                // An empty or missing list skips only this entry; the loop continues with the next
                // physical index.
                if (!String.IsNullOrEmpty(codecs))
                {
                    // Parts are not trimmed, so each one must match a subtype constant exactly to
                    // be recognized.
                    string[] mediaSubtypes = codecs.Split(new char[] { ',' });

                    // The stream-count key uses the raw codec text, for example
                    // "VideoInput.1.h264.Capabilities.StreamCount", while later keys and URIs use
                    // URI_VIDEO for the converted subtype; the two agree only for recognized
                    // codecs.
                    foreach (string mediaSubtype in mediaSubtypes)
                    {
                        // Get the amount of video entries from properties.
                        // We count from zero, but have a one based value from properties so increase the value.
                        int streamCount = RetrieveOneBasedCount(String.Format(ConstValues.PROPERTY_STREAM_COUNT, category, mediaStreamIndex, mediaSubtype),
                            device);

                        // Note that we again have a one based value of the properties, 
                        // but start counting from one instead of zero.

                        for (int videoStreamIndex = 1; videoStreamIndex < streamCount; videoStreamIndex++)
                        {
                            // A stream entry
                            ArcsVideoStreamBE stream = new ArcsVideoStreamBE(device.ID, device.ProducedStreams.Count);
                            // This must be set before UpdateVideo, because UpdateVideo indexes
                            // URI_VIDEO with it.
                            stream.MediaSubType = this.ConvertVideoSubType(mediaSubtype);
                            // This reverses the swap at the top of ParseVideo, so stream.Direction matches the
                            // category the data was read from. Both places must change together,
                            // or UpdateVideo and GetConnectionParams will query the wrong
                            // category.
                            stream.Direction = (direction == ArcsStreamDirection.Output) ? ArcsStreamDirection.Input : ArcsStreamDirection.Output;
                            // The stream number within the codec: a StreamCount of 2 gives
                            // InputIndex 1 and 2 for that codec.
                            stream.InputIndex = videoStreamIndex;
                            stream.PhysicalInput = mediaStreamIndex;
                            stream.WebPage = device.IPAddress.ToString();

                            // Unlike ParseAudio, this lookup does not check direction, so streams
                            // of either category attach to a VideoInputs entry with the same
                            // physical input.
                            int physicalInput = mediaStreamIndex;
                            ArcsVideoInputBE cam = device.VideoInputs.Find(
                                delegate(ArcsVideoInputBE camInList)
                                {
                                    return (camInList.PhysicalInput == physicalInput);
                                });

                            if (null != cam)
                            {
                                cam.VideoStreams.Add(stream);
                            }

                            // The ID passed to the constructor above was the count before this
                            // Add, so IDs run in creation order.
                            device.ProducedStreams.Add(stream);

                            // Fills frame rate, resolution, name and URI; its HTTP exceptions stop
                            // FillStreams.
                            UpdateVideo(device, ref stream);
                        }
                    }
                }
                else
                {
                    // Drop video, because we have not enough information.
                    m_settings.Log.Info("Arcs Lantedor driver - ParseVideo; ({0}) Dropping video, it has no codec value: {1}. Discard.", device.IPAddress, device.Model);
                }
            }
        }

        /// <summary>
        /// Fetches frame rate and resolution together in one batched request. An empty frame rate
        /// disables the stream and names it with the Disabled resource. A missing resolution
        /// becomes the NotAvailable resource, and the connection params are rebuilt at the end. It
        /// is virtual, so subclasses can change this behavior.
        /// </summary>
        protected virtual void UpdateVideo(ArcsDeviceBE device, ref ArcsVideoStreamBE stream)
        {
            // The stream is reset to enabled each time, so a later update with a frame rate
            // re-enables a stream disabled earlier.
            stream.Enabled = true;

            string category = ((stream.Direction == ArcsStreamDirection.Output) ? 
                    ConstValues.PROPERTY_VIDEO_OUTPUT : 
                    ConstValues.PROPERTY_VIDEO_INPUT);
            
            // For example "VideoInput.1.h264.2.FrameRate"; the resolution key differs only in its
            // last segment.
            string frameRateQuestion = string.Format(ConstValues.PROPERTY_FRAMERATE,
                category,
                stream.PhysicalInput,
                ConstValues.URI_VIDEO[(int)stream.MediaSubType],
                stream.InputIndex);

            string resolutionQuestion = string.Format(ConstValues.PROPERTY_RESOLUTION,
                category,
                stream.PhysicalInput,
                ConstValues.URI_VIDEO[(int)stream.MediaSubType],
                stream.InputIndex);

            // Both names are joined into one request; keys that are not in the result simply come
            // back as null below.
            Dictionary<string, string> collectedData = RetrieveProperties(device,                                                                          
                                                                          frameRateQuestion,
                                                                          resolutionQuestion);
            decimal framerate;
            string valueFramerate;
            collectedData.TryGetValue(frameRateQuestion, out valueFramerate);
            if(String.IsNullOrEmpty(valueFramerate))
            {
                stream.Enabled = false;
            }

            // The return value is ignored: an unparsable or missing value leaves framerate at 0.
            // Invariant culture makes "12.5" parse the same way on every machine locale.
            decimal.TryParse(valueFramerate, NumberStyles.Number, CultureInfo.InvariantCulture, out framerate);

            string resolution;
            collectedData.TryGetValue(resolutionQuestion, out resolution);

            if (String.IsNullOrEmpty(resolution))
            {
                resolution = Resources.NotAvailable;
            }

            stream.FrameRate = framerate;
            stream.Resolution = resolution;
            // The resolution is upper-cased only in the name, so "1920x1080" appears there as
            // "1920X1080" while stream.Resolution keeps the device's text.
            stream.Name = stream.Enabled ? string.Format(Resources.Formatter_VideoStreamName,
                                           EnumConvert.ToHumanReadable(stream.MediaSubType), 
                                           resolution.ToUpper(), 
                                           framerate) : Resources.Disabled;
            stream.WebPage = device.IPAddress.ToString();
            // Get the connection parameters
            stream.ConnectionParameters = GetConnectionParams(device, stream);
        }

        /// <summary>
        /// Returns the reported count plus one, so loops written as "for i = 1; i &lt; count" run
        /// exactly the reported number of times. For example "3" gives 4. A missing or non-numeric
        /// value logs a warning and gives 1, because TryParse leaves 0 on failure, and so no
        /// iterations run.
        /// </summary>
        private int RetrieveOneBasedCount(string propertyName, ArcsDeviceBE device)
        {
            int retVal = 0;
            string entityCount = RetrieveProperty(propertyName,                                                  
                                                  device);
            if (String.IsNullOrEmpty(entityCount) || !int.TryParse(entityCount, out retVal))
            {
                m_settings.Log.Warning("Arcs Lantedor driver - Property {0} on device {1} is not a valid number. Value: {2}.", propertyName, device.IPAddress, entityCount);
            }

            return ++retVal;
        }

        /// <summary>
        /// One GET per property; exceptions from the HTTP object propagate, and an empty or null
        /// result is left for the caller to check.
        /// </summary>
        private string RetrieveProperty(string propertyName, ArcsDeviceBE device)
        {
            return m_arcsHttp.GetHTTPVar(propertyName,                                                  
                                                  ConstValues.URI_HTTP_GET, 
                                                  device.IPAddress, 
                                                  device.UserName, 
                                                  device.Password);
        }

        /// <summary>
        /// A null result is replaced by an empty dictionary, so callers can use TryGetValue without
        /// a null check.
        /// </summary>
        private Dictionary<string, string> RetrieveProperties(ArcsDeviceBE device, params string[] propertyNames)
        {
            Dictionary<string, string> results = m_arcsHttp.GetHTTPVars(GetHttpVarsRequest(propertyNames),
                                                  ConstValues.URI_HTTP_GET,
                                                  device.IPAddress,
                                                  device.UserName,
                                                  device.Password);

            return (null != results) ? results : new Dictionary<string, string>();
        }

        private static string GetHttpVarsRequest(params string[] vars)
        {
            // ["A", "B"] becomes "A&req=B", which fills the req={1} slot of URI_HTTP_GET to give
            // "...param.cgi?req=A&req=B".
            return String.Join(ConstValues.URI_HTTP_GET_MULTIPLE, vars);
        }

        /// <summary>
        /// Fetches the Rtsp port, address and path override values for a stream prefix in one
        /// request. When the device is not Connected, no request is made and all three values are
        /// empty strings.
        /// </summary>
        private void GetOverwriteProperties(ArcsDeviceBE device, string streamPrefix,
            out string overwritePort,
            out string overwriteIPAddress,
            out string overwritePath)
        {
            // The status is requested again on every call, so each GetConnectionParams call costs
            // a status query plus, when connected, one HTTP request.
            if (ArcsDeviceStatus.Connected == m_status.RequestStatus(device))
            {
                string portquestion = String.Format(ConstValues.PROPERTY_RTSP_PORT, streamPrefix);
                string overwriteIpQuestion = String.Format(ConstValues.PROPERTY_RTSP_IPADDRESS, streamPrefix);
                string overwritePathQuestion = String.Format(ConstValues.PROPERTY_RTSP_PATH, streamPrefix);

                Dictionary<string, string> collectedData = RetrieveProperties(device,                                                                         
                                                                               portquestion,
                                                                               overwriteIpQuestion,
                                                                               overwritePathQuestion);

                // TryGetValue sets the out value to null when the key is absent, so callers can
                // receive either null or an empty string for a missing override.
                collectedData.TryGetValue(portquestion, out overwritePort);
                collectedData.TryGetValue(overwriteIpQuestion, out overwriteIPAddress);
                collectedData.TryGetValue(overwritePathQuestion, out overwritePath);
            }
            else
            {
                overwritePort = String.Empty;
                overwriteIPAddress =  String.Empty;
                overwritePath = String.Empty;
            }
        }
        
    }


    /// <summary>
    /// Composite-format templates whose numbered placeholders are filled by string.Format in the
    /// methods above, together with fixed tokens compared against device replies.
    /// </summary>
    public class ConstValues
    {
        /// <summary>
        /// URI format to ask for a http variable from the unit.
        /// </summary>
        public const string URI_HTTP_GET = "http://{0}/api/param.cgi?req={1}";

        /// <summary>
        /// The symbol to divide http variable in the http "get" request.
        /// </summary>
        public const string URI_HTTP_GET_MULTIPLE = "&req=";
        public const string URI_BASE = "http://{0}/api/param.cgi";
        public const string URI_FORMAT_RTSP_AUDIO = "rtsp://{0}/{1}/{2}";
        public const string URI_FORMAT_AUDIO = "{0}/audio.html";
        /// <summary>
        /// Indexed by the numeric value of ArcsVideoMediaSubType; the entries after UNKNOWN equal
        /// the MEDIA_SUBTYPE video constants, so converted subtypes map back to the same text in
        /// keys and URIs.
        /// </summary>
        public static readonly string[] URI_VIDEO = new string[]{"UNKNOWN", "mpeg2", "mpeg4", "mjpeg", "h264"};

        public const string URI_HTTP_GET_OTHER = "http://{0}/params/get.cgi?{1}";

        /// <summary>
        /// The symbol to divide http variable in the http "get" request.
        /// </summary>
        public const string URI_HTTP_GET_MULTIPLE_OTHER = "&";

        /// <summary>
        /// The default user name to use when none is supplied.
        /// </summary>
        public const string DEFAULT_USERNAME = "Admin";
        
        /// <summary>
        /// The default password to use when none is supplied.
        /// </summary>
        public const string DEFAULT_PASSWORD = "1234";
        public const string URI_HTTP = "http://{0}";
        /// <summary>
        /// {0}, {1} and {2} are filled in that order to build an event query path with a name, a
        /// key and a value.
        /// </summary>
        public const string LANTEDOR_EVENTS_URI = "/api/events.cgi?{0}:{1}={2}";

        public const string LANTEDOR_MOTION_EVENT = "MotionEvent";
        public const string LANTEDOR_INPUT_PIN_EVENT = "InputPin";

        public const string LANTEDOR_SUBSCRIBE_EVENT_ON = "on";
        public const string LANTEDOR_UNSUBSCRIBE_EVENT_OFF = "off";

        /// <summary>
        /// A raw HTTP request: {0} takes the request path and {1} the Basic authorization value,
        /// and the empty CRLF line ends the headers.
        /// </summary>
        public const string HTTP_LANTEDOR_EVENT =
            ("GET " + "{0}" + " HTTP/1.1\r\n" +
             "Authorization: Basic " + "{1}\r\n" +
             "\r\n");

        public const string HTTP_UNIT_EVENTS = "UnitEvents";
        public const string HTTP_UNIT_EVENTS_BEGIN = "<UnitEvents";

        public const string HTTP_TIMESTAMP = "Timestamp";
        public const string HTTP_STATE = "State";

        public const string HTTP_INPUT_PIN_EVENT_STATE_OPEN = "open";
        public const string HTTP_INPUT_PIN_EVENT_STATE_CLOSE = "close";
        public const string HTTP_INPUT_PIN_EVENT = "InputPin";

        public const string HTTP_MOTION_EVENT = "MotionEvent";

        public const string HTTP_VMD_EVENT_STATE_ON = "on";
        public const string HTTP_VMD_EVENT_STATE_OFF = "off";

        // Properties to retrieve/and subscribe to.
        public const string PROPERTY_VIDEO_MOTION_SUPPORTED = "VideoInput.{0}.Motion.Capabilities.MotionSupported";
        /// <summary>
        /// {0} is the camera's physical input; GetEventListOfVideoInput reads this key before
        /// scanning regions.
        /// </summary>
        public const string PROPERTY_VIDEO_MOTION_ROI_COUNT = "VideoInput.{0}.Motion.Capabilities.RoiCount";
        /// <summary>
        /// {0} is the physical input and {1} the one-based region index from the RoiCount loop.
        /// </summary>
        public const string PROPERTY_VIDEO_VMD_ENABLE = "VideoInput.{0}.Motion.ROI.{1}.Enabled";

        /// <summary>
        /// The unique mac address of the device.
        /// </summary>
        public const string PROPERTY_MAC_ADDRESS = "Network.1.MacAddress";

        /// <summary>
        /// The unit type description
        /// </summary>
        public const string PROPERTY_PRODUCT_NAME = "General.Brand.ModelName";

        /// <summary>
        /// The unit userlabel 1
        /// </summary>
        public const string PROPERTY_USER_LABEL1 = "General.UnitName";

        /// <summary>
        /// The unit brand name
        /// </summary>
        public const string PROPERTY_PRODUCT_BRAND = "General.Brand.CompanyName";

        /// <summary>
        /// The manufactures protocol, tested as an marker to see the it is an lantedor device.
        /// </summary>
        public const string PROPERTY_PROTOCOL_VERSION = "General.ProtocolVersion";
        
        public const string PROPERTY_STATIC_SUBNET_MASK = "Network.1.StaticSubnetMask";
        public const string PROPERTY_STATIC_DEFAULT_GATEWAY = "Network.1.StaticDefaultGateway";
        public const string PROPERTY_FIRMWARE = "General.FirmwareVersion";
        public const string PROPERTY_SERIALNUMBER = "General.SerialNumber";
        public const string PROPERTY_SLOTNUMBER = "General.SlotNumber";

        public const string PROPERTY_AUDIO_INPUT = "AudioInput";
        public const string PROPERTY_AUDIO_OUTPUT = "AudioOutput";
        public const string PROPERTY_VIDEO_INPUT = "VideoInput";
        public const string PROPERTY_VIDEO_OUTPUT = "VideoOutput";
        public const string PROPERTY_INPUT_PIN = "InputPin";
        public const string PROPERTY_OUTPUT_PIN = "OutputPin";
        public const string PROPERTY_PTZ = "PTZ";

        /// <summary>
        /// {0} is a category such as "AudioInput" or "PTZ", giving keys like
        /// "PTZ.Capabilities.EntityCount".
        /// </summary>
        public const string PROPERTY_NUMBER_OF = "{0}.Capabilities.EntityCount";
        public const string PROPERTY_CODEC = "{0}.{1}.Codec";
        public const string PROPERTY_CODEC_LIST = "{0}.{1}.Capabilities.CodecList";
        /// <summary>
        /// {0} category, {1} physical index, {2} the raw codec text from the codec list.
        /// </summary>
        public const string PROPERTY_STREAM_COUNT = "{0}.{1}.{2}.Capabilities.StreamCount";
        /// <summary>
        /// {0} category, {1} physical index, {2} URI_VIDEO text, {3} stream number;
        /// PROPERTY_RESOLUTION uses the same order.
        /// </summary>
        public const string PROPERTY_FRAMERATE = "{0}.{1}.{2}.{3}.FrameRate";
        public const string PROPERTY_RESOLUTION = "{0}.{1}.{2}.{3}.Resolution";
    
        /// <summary>
        /// {0} is the stream prefix built in GetConnectionParams, such as "VideoInput.1.h264.2" or
        /// "AudioInput.2".
        /// </summary>
        public const string PROPERTY_RTSP_PORT = "{0}.Rtsp.Port";
        public const string PROPERTY_RTSP_IPADDRESS = "{0}.Rtsp.IpAddress"; 
        public const string PROPERTY_RTSP_PATH = "{0}.Rtsp.AbsolutePath"; 
        
        public const string MEDIA_SUBTYPE_MPEG2 = "mpeg2";
        public const string MEDIA_SUBTYPE_MPEG4 = "mpeg4";
        public const string MEDIA_SUBTYPE_MJPEG = "mjpeg";
        public const string MEDIA_SUBTYPE_H264 = "h264";

        public const string MEDIA_SUBTYPE_A_LAW = "g711a";
        /// <summary>
        /// The plain "g711" value is treated as u-law by ConvertAudioSubType, just like "g711u".
        /// </summary>
        public const string MEDIA_SUBTYPE_U_LAW_DEFAULT = "g711";
        public const string MEDIA_SUBTYPE_U_LAW = "g711u";

        // Formatting strings.
        public const string CAMERA_NAME_FORMAT_MULTI = "{0} {1} {2} {3}";
        public const string CAMERA_NAME_FORMAT_SINGLE = "{0} {1} {2}";
        public const string DIGITAL_INPUT_FORMAT_MULTI = "{0} {1} {2} {3}";
        public const string DEVICE_NAME_FORMAT = "{0} {1} {2}";
    }
}
