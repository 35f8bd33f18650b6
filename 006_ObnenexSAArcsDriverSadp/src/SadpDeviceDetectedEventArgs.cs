/*
 * Carries a copy of the DeviceInfo from one discovery callback to the DeviceDetected handlers.
 */
using System;

namespace Obnenex.SA.ArcsDriver.Sadp
{
    public class SadpDeviceDetectedEventArgs : EventArgs
    {
        private DeviceInfo m_device;

        public SadpDeviceDetectedEventArgs(DeviceInfo device)
        {
            m_device = device;
        }

        public DeviceInfo Device
        {
            get { return m_device; }
            set { m_device = value; }
        }
    }
}
