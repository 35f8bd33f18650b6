using Obnenex.SA.ArcsDriver.Common;
using System;
using System.Net;

namespace Obnenex.SA.ArcsDriver.UPnP
{
    /// <summary>
    /// Describes one discovered device. Every field except the TransMUX serial is taken as passed
    /// in.
    /// </summary>
    public class UpnpDeviceDetectedEventArgs : EventArgs
    {
        #region Constructor

        public UpnpDeviceDetectedEventArgs(string manufacturer, string name, string model, IPAddress ipAddress, string uniqueID, string webPage, ArcsDeviceType deviceType, string modelDescription, string serialNumber)
        {
            m_manufacturer = manufacturer;
            m_name = name;
            m_model = model;
            m_ipAddress = ipAddress;
            m_uniqueID = uniqueID;
            m_webPage = webPage;
            m_deviceType = deviceType;
            m_modelDescription = modelDescription;
            // For TransMUX the serial is the last 12 characters of the value passed in. For
            // example, "uuid:abcd-001122334455" gives "001122334455". A value shorter than 12
            // characters makes Substring throw ArgumentOutOfRangeException.
            if (deviceType == ArcsDeviceType.TransMUX)
            {
                m_serialNumber = serialNumber.Substring(serialNumber.Length - 12, 12); //last part is serial nr

            }
            else
            {
                // For every other kind the serial number is kept as given, even when it is null.
                m_serialNumber = serialNumber;
            }
        }

        #endregion

        #region Properties

        string m_manufacturer;

        /// <summary>
        /// Gets or sets the device manufacturer.
        /// </summary>
        /// <value>The manufacturer.</value>
        public string Manufacturer
        {
            get { return m_manufacturer; }
            set { m_manufacturer = value; }
        }

        string m_name;

        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        string m_model;

        /// <summary>
        /// Gets or sets the device model number.
        /// </summary>
        /// <value>The model.</value>
        public string Model
        {
            get { return m_model; }
            set { m_model = value; }
        }

        IPAddress m_ipAddress;

        /// <summary>
        /// Gets or sets the ip address of the device
        /// </summary>
        /// <value>The ip address.</value>
        public IPAddress IPAddress
        {
            get { return m_ipAddress; }
            set { m_ipAddress = value; }
        }

        string m_uniqueID;

        /// <summary>
        /// Gets or sets the device unique identifier.
        /// </summary>
        /// <value>The unique ID.</value>
        public string UniqueID
        {
            get { return m_uniqueID; }
            set { m_uniqueID = value; }
        }

        string m_webPage;

        /// <summary>
        /// Gets or sets the device related web page.
        /// </summary>
        /// <value>The web page.</value>
        public string WebPage
        {
            get { return m_webPage; }
            set { m_webPage = value; }
        }

        ArcsDeviceType m_deviceType;
        /// <summary>
        /// Gets or sets the device type.
        /// </summary>
        /// <value>The device type.</value>

        public ArcsDeviceType DeviceType
        {
            get { return m_deviceType; }
            // The setter is private and discards its value, so the type is fixed at construction.
            private set {}
        }

        string m_modelDescription;

        public string ModelDescription
        {
            get { return m_modelDescription; }
            set { m_modelDescription = value; }
        }

        string m_serialNumber;

        public string SerialNumber
        {
            get { return m_serialNumber; }
            set { m_serialNumber = value; }
        }
        #endregion
    }
}
