/*
 * Carries one integer as a system event payload. The constructor tags the inherited type as INT,
 * and the value cannot change after that.
 */
namespace Obnenex.SA.ArcsDriver.Common
{
    public class ArcsIntegerSystemEventPayload :ArcsISystemEventPayload
    {
        #region Variables
        int m_value;
        #endregion Variables

        public ArcsIntegerSystemEventPayload(int value)
        {
            m_type = ArcsSystemEventPayloadType.INT;
            m_value= value;
        }

        public int Value { get { return m_value; } }
    }
}
