/*
 * Wraps a digital input together with its device as an event producer. The producer ID is the
 * digital input's ID, not the device's.
 */
using System;

namespace Obnenex.SA.ArcsDriver.Common
{
    public class ArcsEventProducerDigitalInput : IArcsEventProducer
    {
        #region // Variables //

        ArcsDigitalInput m_digitalInput;
        ArcsDeviceBE m_device;
        #endregion // Variables //

        #region // Properties //

        public ArcsDigitalInput DigitalInput
        {
            get { return m_digitalInput; }
        }

        public Guid ID
        {
            // Read through the wrapped input on each access, so a null digital input makes this
            // getter throw. A null device shows up only through Device.
            get { return m_digitalInput.ID; }
        }

        public ArcsDeviceBE Device
        {
            get { return m_device; }
        }
        #endregion // Properties //

        #region // Constructor // de-constructor //

        public ArcsEventProducerDigitalInput(ArcsDigitalInput digitalInput, ArcsDeviceBE device)
        {
            m_digitalInput = digitalInput;
            m_device = device;
        }
        #endregion // Constructor // de-constructor //

    }
}
