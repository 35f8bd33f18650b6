// Stand-in device (not product code): one device played by the DeviceStandIn program.
using System.Collections.Concurrent;
using System.Net;

namespace DeviceStandIn
{
    /// <summary>
    /// One device: its family (which protocols it answers), its address, credentials, and the
    /// parameters it keeps, so that a later read shows what it was told.
    /// </summary>
    public class StandInDevice
    {
        public StandInDevice(string family, IPAddress address)
        {
            Family = family;
            Address = address;
        }

        /// <summary>lantedor, oem, hik or mxip.</summary>
        public string Family { get; private set; }
        public IPAddress Address { get; set; }
        /// <summary>The model given in the spec (family@address@model), or null.</summary>
        public string Model;
        public string UserName = "Admin";
        public string Password = "1234";

        /// <summary>Parameters by the names the family's protocol uses.</summary>
        public readonly ConcurrentDictionary<string, string> Params = new ConcurrentDictionary<string, string>();

        public string this[string name]
        {
            get { string value; return Params.TryGetValue(name, out value) ? value : null; }
            set { Params[name] = value; }
        }

        public override string ToString()
        {
            return Family + "@" + Address;
        }
    }
}
