/*
 * Abstract base for system event payloads. Each subclass writes the protected type tag in its
 * constructor, and Type exposes that tag read-only.
 */
using System;

namespace Obnenex.SA.ArcsDriver.Common
{
    public abstract class ArcsISystemEventPayload
    {
        #region // Variables //

        protected ArcsSystemEventPayloadType m_type;
        #endregion // Variables //

        #region // Properties //

        public ArcsSystemEventPayloadType Type
        {
            get { return m_type; }
        }
        #endregion // Properties //

    }
}
