using System;
using System.Collections.Generic;

namespace Obnenex.SA.ArcsDriver.Common
{
    /// <summary>
    /// Events of the devices a driver supports.
    /// </summary>
    public interface IArcsEvent
    {
        event EventHandler<ArcsSystemEventArgs> EventReceived;
        void Initialize();
        void Teardown();
        /// <summary>
        /// Registers a producer for the listed event types. RemoveReceiver drops it by producer
        /// alone.
        /// </summary>
        void AddReceiver(IArcsEventProducer eventProducer, List<ArcsEventType> events);
        void RemoveReceiver(IArcsEventProducer eventProducer);
        ArcsISystemEventPayload GetCurrentEventState(IArcsEventProducer eventProducer, ArcsEventType eventType);
    }
}
