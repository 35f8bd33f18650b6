/*
 * Exposes the driver's EventReceived notification. Its constructor ignores the settings and its
 * Initialize and Teardown keep no state, so calling them in any order changes nothing.
 */
using System;
using System.Collections.Generic;

using Obnenex.SA.ArcsDriver.Common;

namespace Obnenex.SA.ArcsDriver.RenvoTec
{
    public class ArcsEvent : IArcsEvent
    {
        #region Events

        public event EventHandler<ArcsSystemEventArgs> EventReceived;

        #endregion Events

        #region Constructors & Destructor

        public ArcsEvent(ArcsSettings settings)
        {
        }

        #endregion Constructors & Destructor

        #region Public Methods

        public void Initialize()
        {
            
        }

        public void Teardown()
        {
        }

        public void AddReceiver(IArcsEventProducer eventProducer, List<ArcsEventType> events)
        {
            throw new NotImplementedException();
        }

        public void RemoveReceiver(IArcsEventProducer eventProducer)
        {
            throw new NotImplementedException();
        }

        public ArcsISystemEventPayload GetCurrentEventState(IArcsEventProducer eventProducer, ArcsEventType eventType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Raises EventReceived with a freshly created default ArcsSystemEventBE wrapped in new
        /// args. Nothing is built or raised while no handler is attached. The method is virtual, so
        /// derived types can change how the event is raised.
        /// </summary>
        protected virtual void RaiseEventReceived()
        {
            if (EventReceived != null)
            {
                ArcsSystemEventBE eventBE = new ArcsSystemEventBE();
                ArcsSystemEventArgs args = new ArcsSystemEventArgs(eventBE);
                EventReceived(this, args);
            }
        }


        #endregion
    }
}
