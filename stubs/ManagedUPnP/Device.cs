// Stand-in for the ManagedUPnP library (not product code): a device read from its UPnP description document.
using System;
using System.Net;
using System.Xml;

namespace ManagedUPnP
{
    /// <summary>
    /// A UPnP root device as its description document describes it.
    /// </summary>
    public class Device
    {
        const string DEVICE_NAMESPACE = "urn:schemas-upnp-org:device-1-0";

        /// <summary>
        /// Reads the description document at documentURL (the LOCATION the device announced).
        /// </summary>
        public Device(string documentURL)
        {
            DocumentURL = documentURL;
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            using (WebClient client = new WebClient())
            {
                document.LoadXml(client.DownloadString(documentURL));
            }
            XmlNamespaceManager names = new XmlNamespaceManager(document.NameTable);
            names.AddNamespace("d", DEVICE_NAMESPACE);
            XmlNode device = document.SelectSingleNode("/d:root/d:device", names);
            if (device == null)
            {
                throw new FormatException("No device in " + documentURL);
            }
            ManufacturerName = Read(device, "manufacturer", names);
            FriendlyName = Read(device, "friendlyName", names);
            ModelName = Read(device, "modelName", names);
            Description = Read(device, "modelDescription", names);
            SerialNumber = Read(device, "serialNumber", names);
            UniqueDeviceName = Read(device, "UDN", names);
            PresentationURL = Read(device, "presentationURL", names);
        }

        static string Read(XmlNode device, string element, XmlNamespaceManager names)
        {
            XmlNode node = device.SelectSingleNode("d:" + element, names);
            return node == null ? null : node.InnerText.Trim();
        }

        public string ManufacturerName { get; private set; }
        public string FriendlyName { get; private set; }
        public string ModelName { get; private set; }
        /// <summary>The URL of the description document.</summary>
        public string DocumentURL { get; private set; }
        /// <summary>The UDN, e.g. uuid:...</summary>
        public string UniqueDeviceName { get; private set; }
        public string PresentationURL { get; private set; }
        /// <summary>The model description.</summary>
        public string Description { get; private set; }
        public string SerialNumber { get; private set; }
    }

    /// <summary>
    /// A device found for the first time.
    /// </summary>
    public class DeviceAddedEventArgs : EventArgs
    {
        public DeviceAddedEventArgs(Device device)
        {
            Device = device;
        }

        public Device Device { get; private set; }
    }

    /// <summary>
    /// A device that said goodbye.
    /// </summary>
    public class DeviceRemovedEventArgs : EventArgs
    {
        public DeviceRemovedEventArgs(string udn)
        {
            UDN = udn;
        }

        public string UDN { get; private set; }
    }
}
