/*
 * Wraps a device as an event producer, taking the producer ID from the device's own ID.
 */
using System;

namespace Obnenex.SA.ArcsDriver.Common
{
    public class ArcsEventProducerDevice : IArcsEventProducer
    {
        #region // Variables //

        ArcsDeviceBE m_device;
        #endregion // Variables //

        #region // Properties //
        public ArcsDeviceBE Device
        {
            get { return m_device; }
        }

        public Guid ID
        {
            // Read on each access rather than cached, so it follows changes to Device.ID and
            // throws NullReferenceException if the device is null.
            get { return m_device.ID; }
        }
        #endregion // Properties //

        #region // Constructor // de-constructor //

        public ArcsEventProducerDevice(ArcsDeviceBE device)
        {
            m_device = device;
        }
        #endregion // Constructor // de-constructor //

    }
}
