/*
 * Carries one boolean as a system event payload. The constructor sets the inherited type tag to
 * BOOL, and the value is read-only after that.
 */
namespace Obnenex.SA.ArcsDriver.Common
{
    public class ArcsBooleanSystemEventPayload : ArcsISystemEventPayload
    {
        #region Variables
        bool m_value;
        #endregion Variables

        public ArcsBooleanSystemEventPayload(bool value)
        {
            m_type = ArcsSystemEventPayloadType.BOOL;
            m_value = value;
        }

        public bool Value { get { return m_value; } }

    }
}
