// Stand-in devices (not product code): the ISAPI requests of family "hik", as
// 002_DordaNex/src/OemHikvisionHttpApiParameter.cs sends them.
using System.Security;
using System.Xml;

namespace DeviceStandIn
{
    /// <summary>
    /// deviceInfo, the network interface list, the address of interface 1 (GET and PUT) and reboot,
    /// as XML in the namespace the client queries. A PUT address is kept, so the next read shows it.
    /// </summary>
    public class HikRoutes : HttpRoutes
    {
        public const string Namespace = "http://www.std-cgi.com/ver20/XMLSchema";

        public override string Family { get { return "hik"; } }

        /// <summary>Parameters by their ISAPI element names (the MAC with colons).</summary>
        public override void Initialize(StandInDevice device)
        {
            if (device.Family != Family) return;
            byte[] address = device.Address.GetAddressBytes();
            device["deviceName"] = "hik-" + address[3];
            device["model"] = "HK-300";
            device["firmwareVersion"] = "V5.5.0";
            device["addressingType"] = "static";
            device["ipAddress"] = device.Address.ToString();
            device["subnetMask"] = "255.255.255.0";
            device["DefaultGateway"] = "127.0.0.1";
            device["MACAddress"] = string.Format("02:00:{0:x2}:{1:x2}:{2:x2}:{3:x2}", address[0], address[1], address[2], address[3]);
        }

        public override bool Serve(StandInDevice device, HttpRequest request, HttpReply reply)
        {
            string text = null;
            switch (request.Method + " " + request.Path)
            {
                case "GET /ISAPI/System/deviceInfo":
                    // Only three elements are returned here, while a real device's deviceInfo also
                    // carries further fields such as the serial number and MAC address.
                    text = Document("DeviceInfo", Element(device, "deviceName") + Element(device, "model") + Element(device, "firmwareVersion"));
                    break;
                case "GET /ISAPI/System/Network/interfaces":
                    text = Document("NetworkInterfaceList", "<NetworkInterface><id>1</id>" + IpAddress(device, "")
                        + "<Link>" + Element(device, "MACAddress") + "</Link></NetworkInterface>");
                    break;
                case "GET /ISAPI/System/Network/interfaces/1/ipAddress":
                    text = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + IpAddress(device, " version=\"2.0\" xmlns=\"" + Namespace + "\"");
                    break;
                case "PUT /ISAPI/System/Network/interfaces/1/ipAddress":
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(request.BodyText);
                    XmlNamespaceManager ns = new XmlNamespaceManager(document.NameTable);
                    ns.AddNamespace("std", Namespace);
                    foreach (string name in new[] { "addressingType", "ipAddress", "subnetMask" })
                    {
                        XmlNode node = document.SelectSingleNode("/std:IPAddress/std:" + name, ns);
                        if (node != null) device[name] = node.InnerText;
                    }
                    XmlNode gateway = document.SelectSingleNode("/std:IPAddress/std:DefaultGateway/std:ipAddress", ns);
                    if (gateway != null) device["DefaultGateway"] = gateway.InnerText;
                    text = ResponseStatus();
                    break;
                // The stub only answers OK and changes nothing, while a real device restarts after
                // this request.
                case "PUT /ISAPI/System/reboot":
                    text = ResponseStatus();
                    break;
            }
            if (text == null) return false;
            reply.ContentType = "application/xml";
            reply.Text = text;
            return true;
        }

        static string Element(StandInDevice device, string name)
        {
            return "<" + name + ">" + SecurityElement.Escape(device[name]) + "</" + name + ">";
        }

        static string Document(string root, string content)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><" + root + " version=\"2.0\" xmlns=\"" + Namespace + "\">" + content + "</" + root + ">";
        }

        static string IpAddress(StandInDevice device, string rootAttributes)
        {
            return "<IPAddress" + rootAttributes + "><ipVersion>v4</ipVersion>" + Element(device, "addressingType")
                + Element(device, "ipAddress") + Element(device, "subnetMask")
                + "<DefaultGateway><ipAddress>" + SecurityElement.Escape(device["DefaultGateway"]) + "</ipAddress></DefaultGateway></IPAddress>";
        }

        static string ResponseStatus()
        {
            return Document("ResponseStatus", "<requestURL></requestURL><statusCode>1</statusCode><statusString>OK</statusString>");
        }
    }
}
