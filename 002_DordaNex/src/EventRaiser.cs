/*
 * Invokes event handlers with a fixed sender. When a synchronization context was captured at
 * construction, the call is posted to it; otherwise the handler is called directly.
 */
using System;
using System.Threading;

namespace DordaNex
{
    public class EventRaiser
    {
        private readonly object m_sender;
        private readonly SynchronizationContext m_context;

        public EventRaiser(object  sender)
        {
            m_sender = sender;
            // Captured once, so the raiser should be built on the GUI thread; elsewhere this may
            // be null, and events then run on the raising thread.
            m_context = SynchronizationContext.Current;
        }

        public void RaiseEventOnGuiThread<T>(EventHandler<T> handler, T args)
            where T: EventArgs
        {
            if (m_context != null)
            {
                m_context.Post(state =>
                {
                    RaiseEvent(handler, args);
                }, null);
            }
            else
            {
                RaiseEvent(handler, args);
            }
        }

        public void RaiseEvent<T>(EventHandler<T> handler, T args)
            where T : EventArgs
        {
            if (handler != null)
            {
                handler(m_sender, args);
            }
        }
    }
}
