/*
 * Passes one HTTP event string and the Guid of its producer to event handlers; both are set once
 * in the constructor and are read-only afterwards.
 */
using System;

namespace Obnenex.SA.ArcsDriver.HTTP
{
    public class HTTPEventEventArgs : EventArgs
    {
        private string m_httpEvent;
        private Guid m_producerID;

        public HTTPEventEventArgs(string httpEvent, Guid producerID)
        {
            m_httpEvent = httpEvent;
            m_producerID = producerID;
        }

        public string HTTPEvent
        {
            get { return m_httpEvent; }
        }

        public Guid ProducerID
        {
            get { return m_producerID; }
        }
    }
}
