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
            // Splits at the last ": ", which no address contains, so an IPv6 address or a name
            // containing ':' stays whole.
            int separator = humanReadableString.LastIndexOf(": ", System.StringComparison.Ordinal);
            if (separator < 0)
            {
                // Any input not of the form "name: address" gets IPAddress.Any and keeps the
                // whole string as Name.
                return new NetworkInterfaceAndIpAddress { Name = humanReadableString, Address = IPAddress.Any };
            }
            return new NetworkInterfaceAndIpAddress {
                Name = humanReadableString.Substring(0, separator),
                Address = IPAddress.Parse(humanReadableString.Substring(separator + 2).Trim())
            };
        }
    }
}
