using System;
using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.HTTP;

namespace Obnenex.SA.ArcsDriver.Lantedor
{
    /// <summary>
    ///		Keeps one HTTP event listener per producer and event type, counted per subscription, and
    ///		forwards their events.
    /// </summary>
    public interface IEventListenerManager
    {
        /// <summary>
        ///		Event fired by one of the HTTP event listeners.
        /// </summary>
        event EventHandler<HTTPEventEventArgs> HttpEventReceived;

        void SubscribeEvent(IArcsEventProducer producer, ArcsEventType eventType);

        void UnSubscribeEvent(Guid producerId, ArcsEventType eventType);

        void UnSubscribeAllEvents(Guid producerId);

        /// <summary>
        ///		Queries the unit for the current state of an event; returns the unit's event text.
        /// </summary>
        string GetCurrentEventState(IArcsEventProducer eventProducer, ArcsEventType eventType);
    }
}
