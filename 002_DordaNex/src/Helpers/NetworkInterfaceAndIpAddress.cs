using System.Net;

namespace DordaNex.Helpers
{
    internal class NetworkInterfaceAndIpAddress
    {
        public string Name { get; private set; }
        public IPAddress Address { get; private set; }

        public static string ToHumanReadableString(string name, IPAddress address)
        {
            return name + ": " + address;
        }

        public static NetworkInterfaceAndIpAddress FromHumanReadableString(string humanReadableString)
        {
            // Splits on every colon, so an IPv6 address or a name containing ':' gives more than
            // two parts and takes the fallback.
            string[] split = humanReadableString.Split(':');
            if (split.Length != 2)
            {
                // Any input not of the form "name: address" gets IPAddress.Any; a string with no
                // colon keeps the whole string as Name.
                return new NetworkInterfaceAndIpAddress { Name = split[0], Address = IPAddress.Any };
            }
            return new NetworkInterfaceAndIpAddress {
                Name = split[0],
                Address = IPAddress.Parse(split[1].Trim())
            };
        }
    }
}
