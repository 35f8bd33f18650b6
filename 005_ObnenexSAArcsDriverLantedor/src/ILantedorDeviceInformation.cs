using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.HTTP;

namespace Obnenex.SA.ArcsDriver.Lantedor
{
    /// <summary>
    /// Reads a unit's identity, network settings and inputs into the device.
    /// </summary>
    public interface ILantedorDeviceInformation
    {
        void Initialize(ArcsSettings settings, IArcsHTTP arcsHttp);

        ArcsErrorCode FillDeviceInformation(ref ArcsDeviceBE device);
    }
}
