using System.Net;

namespace Obnenex.SA.ArcsDriver.Common
{
    /// <summary>
    /// Settings the host hands to a driver. A struct: each driver keeps its own copy.
    /// </summary>
    public struct ArcsSettings
    {
        /// <summary>Where the driver logs.</summary>
        public IArcsLogging Log;
        /// <summary>Address of the network interface the driver detects on.</summary>
        public IPAddress LocalInterface;
        /// <summary>Subnet mask of that interface.</summary>
        public IPAddress LocalMask;
    }
}
