/*
 * Carries an asynchronous HTTP result to handlers: the name-value variables, the caller's state,
 * any exception and the status code.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace DordaNex
{
    public class HTTPVarsEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private Dictionary<string, string> m_httpVars;
        public Exception exception;
        public HttpStatusCode StatusCode;

        public Dictionary<string, string> HTTPVars
        {
            get { return m_httpVars; }
        }

        /// <summary>
        /// The base receives a null error and no cancellation, so its Error stays null and a
        /// failure is reported only through the exception field.
        /// </summary>
        public HTTPVarsEventArgs(Dictionary<string, string> httpVars, 
            object state, Exception exception, HttpStatusCode statusCode)
            : base(null, false, state)
        {
            m_httpVars = httpVars;
            this.exception = exception;
            StatusCode = statusCode;
        }
    }
}
