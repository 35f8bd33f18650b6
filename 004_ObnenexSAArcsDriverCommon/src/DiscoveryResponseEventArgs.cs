using System;
using System.Net;

namespace Obnenex.SA.ArcsDriver.Common
{
    /// <summary>
    /// A raw discovery reply together with the endpoint it came from.
    /// </summary>
    public class DiscoveryResponseEventArgs:EventArgs
    {
        #region Variables
        byte[] m_message;
        IPEndPoint m_source;
        #endregion Variables

        #region Constructor
        /// <summary>
        /// Dedicated constructor or <see cref="DiscoveryResponseEventArgs"/>
        /// </summary>
        /// <param name="source">The source of the response.</param>
        /// <param name="message">The response message.</param>
        public DiscoveryResponseEventArgs(IPEndPoint source, byte[] message)
        {
            m_source = source;
            // The array is kept by reference, not copied. Changes made by the sender or by one
            // handler are seen by every reader of Message.
            m_message = message;
        }
        #endregion Constructor

        #region Properties
        /// <summary>
        /// The response message
        /// </summary>
        public byte[] Message
        {
            get { return m_message; }
        }

        /// <summary>
        /// The source of the response.
        /// </summary>
        public IPEndPoint Source
        {
            get { return m_source; }
        }
        #endregion Properties
    }
}
