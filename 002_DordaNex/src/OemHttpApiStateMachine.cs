/*
 * Tracks which of two OEM HTTP protocol variants an OEM device speaks. The state starts on
 * protocol one and is not yet determined. Each failed attempt reported to OEMProtocolStateMachine
 * switches to the other variant. A success marks the current variant as determined, after which
 * the state machine leaves it unchanged. SetOEMHttpApiState can fix the variant directly.
 */
using Obnenex.SA.ArcsDriver.Common;
using System;

namespace DordaNex
{
    public class OemHttpApiStateMachine
    {
        private ArcsDeviceType m_deviceType;
        private string m_OEMHttpApi = OemHttpApiParameter.OEMPROTOCOLONE;
        private bool m_OEMHttpApiDetermined = false;

        public OemHttpApiStateMachine(ArcsDeviceType deviceType)
        {
            m_deviceType = deviceType;
        }
        public string OemHttpApiInterface
        {
            get
            {
                // Only OEM device types have a protocol variant, so reading it for any other type
                // throws instead of returning the default.
                if (ArcsDeviceType.ObnenexOEM != m_deviceType)
                {
                    throw new InvalidOperationException("Property is not valid for non-OEM devices");
                }
                return m_OEMHttpApi;
            }
        }

        public bool OEMHttpApiDetermined
        {
            get { return m_OEMHttpApiDetermined; }
        }

        public void SetOEMHttpApiState(string protocolType)
        {
            // Any other value is ignored, leaving both the variant and the determined flag as they
            // were.
            if(protocolType == OemHttpApiParameter.OEMPROTOCOLTWO || protocolType == OemHttpApiParameter.OEMPROTOCOLONE)
            {
                m_OEMHttpApi = protocolType;
                m_OEMHttpApiDetermined = true;
            }
        }

        public void OEMProtocolStateMachine(bool succeeded)
        {
            // Results for non-OEM devices, or after the variant is settled, are ignored.
            if (ArcsDeviceType.ObnenexOEM == m_deviceType && false == m_OEMHttpApiDetermined)
            {
                // Example: a failure on protocol one moves to two, another failure moves back to
                // one, and a success then keeps one and marks it determined.
                if (false == succeeded)
                {
                    if (OemHttpApiParameter.OEMPROTOCOLONE == m_OEMHttpApi)
                    {
                        m_OEMHttpApi = OemHttpApiParameter.OEMPROTOCOLTWO;
                    }
                    else
                    {
                        m_OEMHttpApi = OemHttpApiParameter.OEMPROTOCOLONE;
                    }
                }
                else
                {
                    m_OEMHttpApiDetermined = true;
                }
            }
        }
    }
}
