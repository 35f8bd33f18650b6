using System;

namespace Obnenex.SA.ArcsDriver.Common
{

    /// <summary>
    /// One event: its type, time, typed value and the producer that raised it. Every field is
    /// settable and unchecked.
    /// </summary>
    public class ArcsSystemEventBE
    {

        #region // Variables //

        ArcsEventType m_type;

        DateTime m_timeStamp;
 
        /// <summary>
        /// Null until set. Read Value.Type before casting to a concrete payload class.
        /// </summary>
        ArcsISystemEventPayload m_value;

        Guid m_producerID;

        ArcsEventProducerType m_producerType;

        #endregion // Variables //


        #region // Properties //

        public ArcsEventType Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// Gets or sets the event time stamp.
        /// </summary>
        /// <value>
        /// The event time stamp.
        /// </value>
        public DateTime TimeStamp
        {
            get { return m_timeStamp; }
            set { m_timeStamp = value; }
        }

        public ArcsISystemEventPayload Value
        {
            get { return m_value; }
            set { m_value = value; }
        }


        public Guid ProducerID
        {
            get { return m_producerID; }
            set { m_producerID = value; }
        }


        /// <summary>
        /// Gets or sets the event pProvider.
        /// </summary>
        /// <value>
        /// The event pProvider.
        /// </value>
        public ArcsEventProducerType ProducerType
        {
            get { return m_producerType; }
            set { m_producerType = value; }
        }
        #endregion // Properties //

    }
}
