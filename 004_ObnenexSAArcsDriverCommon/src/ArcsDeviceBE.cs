/*
 * Describes one networked device: its identity, network settings, credentials and descriptive
 * data, plus lists of produced streams, video inputs and outputs, audio inputs and digital inputs.
 * Each member is a plain get/set property over a private field, with no validation or change
 * notification. The constructor fixes the ID and gives the status, most strings and all lists
 * usable defaults. Fields the constructor does not touch keep their type defaults.
 */
using System;
using System.Net;
using System.Collections.Generic;

namespace Obnenex.SA.ArcsDriver.Common
{

    public class ArcsDeviceBE
    {

        #region // Variables //

        string m_brand;

        ArcsDeviceStatus m_status;

        bool m_isPTZSupported;
        string m_model;

        IPAddress m_ipAddress;

        Guid m_id;
        string m_name;
        /// <summary>
        /// The constructor sets neither subnet nor gateway, so both stay null until assigned.
        /// </summary>
        IPAddress m_subnet;
        IPAddress m_gateway;
        string m_firmware;
        string m_serialnumber;
        string m_slot;
        /// <summary>
        /// Streams the device itself produces, held apart from the per-input stream lists kept by
        /// the video and audio input objects.
        /// </summary>
        List<ArcsMediaStreamBE> m_producedStreams;
        List<ArcsVideoInputBE> m_videoInputs;
        List<ArcsVideoOutputBE> m_videoOutputs;
        List<ArcsAudioInputBE> m_audioInputs;
        List<ArcsDigitalInput> m_digitalInputs;

        String m_userName;
        String m_password;

        String m_webPage;
        String m_MACAddress;

        /// <summary>
        /// The constructor sets neither this nor m_isPTZSupported, so IsDome and IsPTZSupported
        /// both start false.
        /// </summary>
        bool m_isDome;
        ArcsDeviceType m_deviceType;

        bool m_deviceIsInNetwork;

        String m_OEMproject;

        /// <summary>
        /// The constructor sets neither port, so both start at 0.
        /// </summary>
        ushort m_httpPort;
        ushort m_port;

        #endregion Variables

        #region // Properties //

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public IPAddress Subnet
        {
            get { return m_subnet; }
            set { m_subnet = value; }
        }


        public IPAddress Gateway
        {
            get { return m_gateway; }
            set { m_gateway = value; }
        }

        public string Firmware
        {
            get { return m_firmware; }
            set { m_firmware = value; }
        }

        public string SerialNumber
        {
            get { return m_serialnumber; }
            set { m_serialnumber = value; }
        }

        public string Slot
        {
            get { return m_slot; }
            set { m_slot = value; }
        }

        public string Brand
        {
            get { return m_brand; }
            set { m_brand = value; }
        }

        public ArcsDeviceStatus Status
        {
            get { return m_status; }
            set { m_status = value; }
        }


        public string Model
        {
            get { return m_model; }
            set { m_model = value; }
        }

        public IPAddress IPAddress
        {
            get { return m_ipAddress; }
            set { m_ipAddress = value; }
        }

        public String UserName
        {
            get { return m_userName; }
            set { m_userName = value; }
        }

        public String Password
        {
            get { return m_password; }
            set { m_password = value; }
        }

        /// <summary>
        /// ID has a setter, so it can be replaced later. Guids are values, so an ID already handed
        /// to objects such as ArcsAudioInputBE does not follow the change.
        /// </summary>
        public Guid ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        /// <summary>
        /// The list setters accept any list, null included. Only the constructor makes all five
        /// lists start non-null and empty.
        /// </summary>
        public List<ArcsMediaStreamBE> ProducedStreams
        {
            get { return m_producedStreams; }
            set { m_producedStreams = value; }
        }

        public List<ArcsVideoInputBE> VideoInputs
        {
            get { return m_videoInputs; }
            set { m_videoInputs = value; }
        }

        public List<ArcsVideoOutputBE> VideoOutputs
        {
            get { return m_videoOutputs; }
            set { m_videoOutputs = value; }
        }

        public List<ArcsAudioInputBE> AudioInputs
        {
            get { return m_audioInputs; }
            set { m_audioInputs = value; }
        }

        public List<ArcsDigitalInput> DigitalInputs
        {
            get { return m_digitalInputs; }
            set { m_digitalInputs = value; }
        }

        public String WebPage
        {
            get { return m_webPage; }
            set { m_webPage = value; }
        }

        public String MACAddress
        {
            get { return m_MACAddress; }
            set { m_MACAddress = value; }
        }


        /// <summary>
        /// Gets or sets the True if device supports PTZ, else False.
        /// </summary>
        /// <value>
        /// True if PTZ is supported by the device, otherwise False.
        /// </value>
        public Boolean IsPTZSupported
        {
            get { return m_isPTZSupported; }
            set { m_isPTZSupported = value; }
        }

        public Boolean IsDome
        {
            get { return m_isDome; }
            set { m_isDome = value; }
        }

        public ArcsDeviceType DeviceType
        {
            get { return m_deviceType; }
            set { m_deviceType = value; }
        }


        public bool deviceIsInNetwork
        {
            get { return m_deviceIsInNetwork; }
            set { m_deviceIsInNetwork = value; }
        }

        /// <summary>
        /// Exposes the m_OEMproject field under the name Project.
        /// </summary>
        public String Project
        {
            get { return m_OEMproject; }
            set { m_OEMproject = value; }
        }

        public ushort HttpPort
        {
            get { return m_httpPort; }
            set { m_httpPort = value; }
        }

        public ushort Port
        {
            get { return m_port; }
            set { m_port = value; }
        }

        #endregion // Properties //


        #region Constructor / De-Constructor

        /// <summary>
        /// Name defaults to the literal "New Device" and status to UNDEFINED. Every string the
        /// constructor touches gets an empty string or a literal, while Firmware, SerialNumber and
        /// Slot stay null.
        /// </summary>
        public ArcsDeviceBE(Guid id)
        {
            m_brand = string.Empty;
            m_status = ArcsDeviceStatus.UNDEFINED;
            m_model = string.Empty;
            m_name = "New Device";
            m_ipAddress = IPAddress.None;
            m_id = id;
            m_producedStreams = new List<ArcsMediaStreamBE>();
            m_videoOutputs = new List<ArcsVideoOutputBE>();
            m_videoInputs = new List<ArcsVideoInputBE>();
            m_videoOutputs = new List<ArcsVideoOutputBE>();
            m_audioInputs = new List<ArcsAudioInputBE>();
            m_digitalInputs = new List<ArcsDigitalInput>();
            m_userName = string.Empty;
            m_password = string.Empty;
            m_webPage = string.Empty;
            m_MACAddress = string.Empty;
            m_deviceType = ArcsDeviceType.Unknown;
            m_deviceIsInNetwork = false;
            m_OEMproject = string.Empty;
        }
        #endregion Constructor / De-Constructor

    }
}
