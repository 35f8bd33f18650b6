/*
 * Carries one string as a system event payload, tagging the inherited type as STRING. The string
 * is stored as given, null included.
 */
using System;

namespace Obnenex.SA.ArcsDriver.Common
{
    public class ArcsStringSystemEventPayload : ArcsISystemEventPayload
    {
        #region Variables
        String m_value;
        #endregion Variables

        public ArcsStringSystemEventPayload(String value)
        {
            m_type = ArcsSystemEventPayloadType.STRING;
            m_value = value;
        }

        public String Value { get { return m_value; } }
    }
}
