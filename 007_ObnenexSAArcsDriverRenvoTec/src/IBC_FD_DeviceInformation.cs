using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.HTTP;

namespace Obnenex.SA.ArcsDriver.RenvoTec
{
    /// <summary>
    /// Reads the details of a BC/FD device (name, brand, model, firmware, MAC, network) from its
    /// parameter list.
    /// </summary>
    public interface IBC_FD_DeviceInformation
    {
        /// <summary>
        /// Sets the log and the HTTP access used for the device queries.
        /// </summary>
        void Initialize(IArcsLogging logging, IArcsHTTP arcsHTTP);

        /// <summary>
        /// Fills the device information; errors are returned, not thrown.
        /// </summary>
        ArcsErrorCode FillDeviceInformation(ref ArcsDeviceBE device);
    }
}
