/*
 * Event arguments carrying one system event object. It is set at construction and read back
 * through the get-only SystemEvent property, with no null check.
 */
using System;

namespace Obnenex.SA.ArcsDriver.Common
{
    public class ArcsSystemEventArgs : EventArgs
    {
        #region // Variables //

        ArcsSystemEventBE m_systemEvent;
        #endregion // Variables //

        #region // Properties //

        public ArcsSystemEventBE SystemEvent 
        {
            get { return m_systemEvent; }
        }
        #endregion // Properties //

        #region // Constructor // de-constructor //

        public ArcsSystemEventArgs(ArcsSystemEventBE systemEvent)
        {
            m_systemEvent = systemEvent;
        }
        #endregion // Constructor // de-constructor //
    }
}
