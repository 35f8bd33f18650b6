using System.Collections.Generic;

namespace Obnenex.SA.ArcsDriver.Common
{
    /// <summary>
    /// Information on the devices a driver supports.
    /// </summary>
    public interface IArcsInformation
    {
        /// <summary>
        /// The ref parameters let an implementation fill or replace the caller's device. Most fills
        /// return an ArcsErrorCode.
        /// </summary>
        void FillDefaultCredentials(ref ArcsDeviceBE device);
        ArcsErrorCode FillDeviceInformation(ref ArcsDeviceBE device);
        ArcsErrorCode FillStreams(ref ArcsDeviceBE device);
        ArcsErrorCode UpdateStream(ArcsDeviceBE device, ref ArcsMediaStreamBE stream);
        bool IsSupported(ArcsDeviceBE device);
        List<ArcsEventType> GetEventListByDeviceType(ArcsDeviceBE device);
        List<ArcsEventType> GetEventListOfVideoInput(ArcsVideoInputBE videoInput, ArcsDeviceBE device);
        ArcsConnectionParamsBE GetConnectionParams(ArcsDeviceBE device, ArcsMediaStreamBE stream);
    }
}
