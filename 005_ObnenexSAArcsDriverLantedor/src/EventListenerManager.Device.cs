#region

using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.HTTP;

#endregion

namespace Obnenex.SA.ArcsDriver.Lantedor
{
    /// <summary>
    ///		The device-level part: the unit has no events of its own (GetEventListByDeviceType is
    ///		empty), so no request is built for any event type.
    /// </summary>
    public partial class EventListenerManager
    {
        /// <summary>
        ///     Creates device event listener.
        /// </summary>
        /// <param name="device">Device.</param>
        /// <param name="eventType">Type of event to listen for.</param>
        private IArcsHTTPEventListener CreateListener(ArcsDeviceBE device, ArcsEventType eventType)
        {
            // As for an input's unknown event type, the listener is created with an empty request,
            // so that TearDownListener finds one.
            return
                CreateAndInitializeListener(device.ID, device.IPAddress, device.UserName, device.Password, string.Empty,
                                            ConstValues.HTTP_LANTEDOR_EVENT);
        }

        /// <summary>
        /// Get the Current Event State for a Device Event
        /// </summary>
        /// <param name="device">The device</param>
        /// <param name="eventType">The eventType</param>
        /// <returns>
        /// Always an empty string: the unit is never queried
        /// </returns>
        public string GetCurrentEventState(ArcsDeviceBE device, ArcsEventType eventType)
        {
            return string.Empty;
        }
    }
}
