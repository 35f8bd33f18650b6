namespace Obnenex.SA.ArcsDriver.Common
{
    /// <summary>
    /// Result of a driver call. The drivers were written at different times and spell success
    /// differently; every spelling of success shares one value, so a code set by one part is
    /// recognised by the part that tests it.
    /// </summary>
    public enum ArcsErrorCode
    {
        ARCS_Driver_Success = 0,
        OK = ARCS_Driver_Success,
        Ok = ARCS_Driver_Success,
        None = ARCS_Driver_Success,
        SYS_RESULT_NoError = ARCS_Driver_Success,
        Obnenex_NoError = ARCS_Driver_Success,
        ARCS_IO_Success = 1,
        UNAUTHORIZED = 2,
        SYS_RESULT_InvalidAuthentication = UNAUTHORIZED,
        INCOMPATIBLE_DEVICE = 3,
        SYS_RESULT_UnsupportedBrand = 4,
        NOT_REACHABLE = 5,
    }

    /// <summary>
    /// Events a producer can raise. A subscription names Motion or Alarm and the parsed event
    /// VideoMotion or ContactClose: each pair is one event.
    /// </summary>
    public enum ArcsEventType
    {
        Unknown = 0,
        ContactClose = 1,
        Alarm = ContactClose,
        VideoMotion = 2,
        Motion = VideoMotion,
        CameraTampering = 3,
    }

    /// <summary>
    /// Kind of device. Names that stand for one family of HTTP interface share its value.
    /// </summary>
    public enum ArcsDeviceType
    {
        Unknown = 0,
        /// <summary>Devices with the Obnenex HTTP interface (/api/param.cgi), found over UPnP.</summary>
        DEVICE_TYPE_OBNENEX = 1,
        OBNENEX = DEVICE_TYPE_OBNENEX,
        ArcsCam = DEVICE_TYPE_OBNENEX,
        Camera = DEVICE_TYPE_OBNENEX,
        HX_Series = DEVICE_TYPE_OBNENEX,
        HWaccess = DEVICE_TYPE_OBNENEX,
        SQSM = DEVICE_TYPE_OBNENEX,
        /// <summary>Devices with the OEM HTTP interface (/obnenex-cgi), found over the OEM broadcast.</summary>
        DEVICE_TYPE_OEM = 2,
        OEM = DEVICE_TYPE_OEM,
        ObnenexOEM = DEVICE_TYPE_OEM,
        BC_FD = DEVICE_TYPE_OEM,
        BC6x = DEVICE_TYPE_OEM,
        FD6x = DEVICE_TYPE_OEM,
        /// <summary>Devices with the ISAPI HTTP interface, found over SADP.</summary>
        DEVICE_TYPE_HIKVISION = 3,
        ARCS_Device_Type_Camera = DEVICE_TYPE_HIKVISION,
        SC6x = DEVICE_TYPE_HIKVISION,
        /// <summary>Devices found over MXIP.</summary>
        BasicDevice = 4,
        TransMUX = 5,
        DSCam = 6,
    }

    /// <summary>
    /// State of a device. ArcsStatus reports ONLINE for a device that answers, which is what the
    /// drivers call Connected.
    /// </summary>
    public enum ArcsDeviceStatus
    {
        UNDEFINED = 0,
        OFFLINE = 1,
        ONLINE = 2,
        Connected = ONLINE,
        ARCS_Device_Status_Detected = 3,
    }

    /// <summary>
    /// Video codec. The value indexes the drivers' URI tables
    /// ({"UNKNOWN","mpeg2","mpeg4","mjpeg","h264"}), so the values are fixed.
    /// </summary>
    public enum ArcsVideoMediaSubType
    {
        UNKNOWN = 0,
        Unspecified = UNKNOWN,
        MPEG2 = 1,
        MPEG4 = 2,
        Mpeg4 = MPEG4,
        MJPEG = 3,
        Mjpeg = MJPEG,
        Jpeg = MJPEG,
        H264 = 4,
    }

    /// <summary>
    /// Audio codec.
    /// </summary>
    public enum ArcsAudioMediaSubType
    {
        UNKNOWN = 0,
        Unknown = UNKNOWN,
        Unspecified = UNKNOWN,
        G711A = 1,
        ALAW = G711A,
        G711U = 2,
        ULAW = G711U,
    }

    /// <summary>
    /// Kind of media stream.
    /// </summary>
    public enum ArcsMediaType
    {
        UNDEFINED = 0,
        VIDEO = 1,
        Video = VIDEO,
        AUDIO = 2,
        Audio = AUDIO,
    }

    /// <summary>
    /// Direction of a media stream.
    /// </summary>
    public enum ArcsStreamDirection
    {
        INPUT = 0,
        Input = INPUT,
        Output = 1,
        Out = Output,
    }

    /// <summary>
    /// How a stream is reached; every kind carries an rtsp:// URI.
    /// </summary>
    public enum ArcsConnectionType
    {
        URI = 0,
        Cgi = 1,
        RTSP_Stream = 2,
    }

    /// <summary>
    /// Kind of event producer; Device is the default.
    /// </summary>
    public enum ArcsEventProducerType
    {
        Device = 0,
        VideoInput = 1,
        DigitalInput = 2,
    }

    /// <summary>
    /// Kind of value an event carries.
    /// </summary>
    public enum ArcsSystemEventPayloadType
    {
        BOOL,
        INT,
        STRING,
    }
}
