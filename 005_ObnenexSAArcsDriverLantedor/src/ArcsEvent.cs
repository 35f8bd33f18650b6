/*
 * Turns HTTP event notifications from devices into ArcsSystemEventBE objects raised through
 * EventReceived. AddReceiver subscribes a producer's event types with the listener manager and
 * records, per producer ID, a producer type and a reference count; RemoveReceiver undoes this.
 * After Initialize hooks the manager's HttpEventReceived, each notification is trimmed to start at
 * the unit-events marker and parsed as XML. Every child of each timestamped unit-events element is
 * then mapped to a contact-close or video-motion event with a boolean payload.
 * GetCurrentEventState uses the same trimming and state mapping but reads a single element and
 * returns its payload.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.HTTP;

namespace Obnenex.SA.ArcsDriver.Lantedor
{
    public class ArcsEvent : IArcsEvent
    {
        /// <summary>
        /// http://en.wikipedia.org/wiki/Iso8601
        /// </summary>
        private const string ISO_8601_FORMATTER = "yyyy-MM-ddTHH:mm:ssZ";

        public event EventHandler<ArcsSystemEventArgs> EventReceived;
        /// <summary>
        /// Maps a producer ID to the producer type recorded on its first AddReceiver. ParseEvent
        /// falls back to the enum's default value for IDs that are not in this map.
        /// </summary>
        private Dictionary<Guid, ArcsEventProducerType> m_producerType;
        /// <summary>
        /// Counts AddReceiver calls per producer ID, so the type entry survives until the same
        /// number of RemoveReceiver calls has been made.
        /// </summary>
        private Dictionary<Guid, int> m_producerTypeRefCounter;
        private IEventListenerManager m_eventListenerManager;
        /// <summary>
        /// Replaces the listener manager built by the constructor. It must be set before
        /// Initialize, because Initialize and Teardown attach and detach the handler on whichever
        /// manager is current at that moment.
        /// </summary>
        public IEventListenerManager EventListenerManagerSeam { set { m_eventListenerManager = value; } }

        private ArcsSettings m_settings;
        private ArcsHTTP m_arcsHttp;

        public ArcsEvent(ArcsSettings settings)
        {
            m_settings = settings;
            m_arcsHttp = new ArcsHTTP(m_settings.Log);
            m_eventListenerManager = new EventListenerManager(m_settings.Log);

            m_producerType = new Dictionary<Guid, ArcsEventProducerType>();
            m_producerTypeRefCounter = new Dictionary<Guid, int>();
        }

        public void Initialize()
        {
            // Until this runs, no HTTP events reach OnHttpEventReceived, although AddReceiver and
            // GetCurrentEventState already use the manager.
            m_eventListenerManager.HttpEventReceived += OnHttpEventReceived;
        }

        public void Teardown()
        {
            m_eventListenerManager.HttpEventReceived -= OnHttpEventReceived;
        }

        public void AddReceiver(IArcsEventProducer eventProducer, List<ArcsEventType> events)
        {
            // Subscriptions are made on every call, including repeat calls for a producer that is
            // already known.
            foreach (ArcsEventType type in events)
            {
                m_eventListenerManager.SubscribeEvent(eventProducer, type);
            }
            // Example: adding the same producer twice leaves its count at 2. One RemoveReceiver
            // drops it to 1 and keeps the type; a second drops it to 0 and removes both entries.
            if (m_producerTypeRefCounter.ContainsKey(eventProducer.ID))
            {
                m_producerTypeRefCounter[eventProducer.ID] = m_producerTypeRefCounter[eventProducer.ID] + 1;
                return;
            }
            if (eventProducer is ArcsEventProducerDevice)
            {
                m_producerType.Add(eventProducer.ID, ArcsEventProducerType.Device);
            }
            else if (eventProducer is ArcsEventProducerVideoInput)
            {
                m_producerType.Add(eventProducer.ID, ArcsEventProducerType.VideoInput);
            }
            else if (eventProducer is ArcsEventProducerDigitalInput)
            {
                m_producerType.Add(eventProducer.ID, ArcsEventProducerType.DigitalInput);
            }
            // A producer of none of the three checked types still gets a count but no type entry.
            m_producerTypeRefCounter.Add(eventProducer.ID, 1);
        }

        public void RemoveReceiver(IArcsEventProducer eventProducer)
        {
            Guid id = eventProducer.ID;
            // All of the producer's subscriptions are dropped on each call, even when its count
            // stays above zero.
            m_eventListenerManager.UnSubscribeAllEvents(id);
            // The indexer throws KeyNotFoundException for an ID that was never added or has
            // already reached zero.
            m_producerTypeRefCounter[id] = m_producerTypeRefCounter[id] - 1;
            if (m_producerTypeRefCounter[id] == 0)
            {
                m_producerType.Remove(id);
                m_producerTypeRefCounter.Remove(id);
            }
        }

        public ArcsISystemEventPayload GetCurrentEventState(IArcsEventProducer eventProducer, ArcsEventType eventType)
        {
            // The raw state text from the manager goes through the same marker trimming as pushed
            // events before it is parsed.
            string eventState = m_eventListenerManager.GetCurrentEventState(eventProducer, eventType);
            return ParseEventState(eventState, eventType);
        }

        private void OnHttpEventReceived(object sender, HTTPEventEventArgs e)
        {
            // Anything before the unit-events marker is dropped. A notification without the marker
            // yields an empty string and is ignored without logging.
            string xmlContent = FilterHTTPUnitEvents(e.HTTPEvent);
            if (string.IsNullOrEmpty(xmlContent))
                return;
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, the parser does not fetch external DTDs or entities that the
                // payload refers to.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(new StringReader(xmlContent));

                XmlNodeList unitEventsNodes = xmlDocument.GetElementsByTagName(ConstValues.HTTP_UNIT_EVENTS);

                // This is only logged; the loop below then simply runs zero times.
                if (unitEventsNodes.Count == 0)
                {
                    m_settings.Log.Warning("Invalid event information received");
                    // No events present
                }

                // Each unit-events element carries its own timestamp, which all of its child
                // events share.
                foreach (XmlNode ueNode in unitEventsNodes)
                {
                    XmlAttribute timestampNode = ueNode.Attributes[ConstValues.HTTP_TIMESTAMP];
                    var timestampIsValid = false;
                    var eventTimeStamp = DateTime.MinValue;
                    // A missing timestamp attribute is logged and the whole unit-events element is
                    // skipped. A present one is first matched exactly against ISO_8601_FORMATTER
                    // in the invariant culture with AdjustToUniversal, which yields a UTC value.
                    if (timestampNode != null)
                    {
                        // Convert to correct format.
                        if (DateTime.TryParseExact(timestampNode.Value, ISO_8601_FORMATTER, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out eventTimeStamp))
                        {
                            // Only the exact-format match keeps the device's own timestamp; the
                            // fallback branch below replaces it with the current UTC time.
                            timestampIsValid = true;
                        }
                        else if (DateTime.TryParse(timestampNode.Value, out eventTimeStamp))
                        {
                            // Conversion failed, use current date/time as timestamp.
                            eventTimeStamp = DateTime.UtcNow;
                            timestampIsValid = true;
                        }
                        else
                        {
                            m_settings.Log.Warning("Invalid event information received (invalid timestamp: {0})", timestampNode.Value);
                        }

                        if (timestampIsValid)
                        {
                            // Every child node is processed, so one notification can raise several
                            // events. Children with unknown names are logged and skipped.
                            foreach (XmlNode eventNode in ueNode.ChildNodes)
                            {
                                ArcsSystemEventBE ase = null;

                                switch (eventNode.Name)
                                {
                                    case ConstValues.HTTP_INPUT_PIN_EVENT:
                                        ase = ParseEvent(eventNode, e.ProducerID, eventTimeStamp, ArcsEventType.ContactClose);
                                        break;
                                    case ConstValues.HTTP_MOTION_EVENT:
                                        ase = ParseEvent(eventNode, e.ProducerID, eventTimeStamp, ArcsEventType.VideoMotion);
                                        break;
                                    default:
                                        m_settings.Log.Warning("Event {0} not supported", eventNode.Name);
                                        break;
                                }

                                // A warning is logged both when parsing produced no event and when
                                // nobody is subscribed to EventReceived.
                                if (ase != null && EventReceived != null)
                                {
                                    ArcsSystemEventArgs aseargs = new ArcsSystemEventArgs(ase);
                                    // Handlers run synchronously inside the try block. An
                                    // XmlException thrown by a handler is caught below; any other
                                    // exception leaves this method.
                                    EventReceived(this, aseargs);
                                }
                                else
                                {
                                    m_settings.Log.Warning("Invalid event information received for event: {0}", eventNode.Name);
                                }
                            }
                        }
                    }
                    else
                    {
                        m_settings.Log.Warning("Invalid event information received (invalid timestamp)");
                    }
                }
            }
            catch (XmlException ex)
            {
                // Only malformed XML lands here, whereas ParseEventState catches every exception.
                m_settings.Log.Warning("Invalid event information received, error: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Returns null, after logging, when the state attribute is missing or empty or when its
        /// value is not recognised for the event type. Otherwise it builds the event with the
        /// producer type recorded by AddReceiver.
        /// </summary>
        private ArcsSystemEventBE ParseEvent(XmlNode eventNode, Guid producerId, DateTime timestamp, ArcsEventType eventType)
        {
            ArcsSystemEventBE ase = null;

            XmlAttribute eventState = eventNode.Attributes[ConstValues.HTTP_STATE];
            if (eventState == null || String.IsNullOrEmpty(eventState.Value))
            {
                m_settings.Log.Warning("No event state found");
            }
            else
            {
                ArcsISystemEventPayload payload = RetrieveEventState(eventState.Value, eventType);
                if (payload == null)
                {
                    m_settings.Log.Warning("No event payload found for event type {0}", eventType.ToString());
                }
                else
                {
                    ArcsEventProducerType producerType = default(ArcsEventProducerType);
                    if (m_producerType.ContainsKey(producerId))
                    {
                        producerType = m_producerType[producerId];
                    }
                    ase = new ArcsSystemEventBE();
                    ase.ProducerID = producerId;
                    ase.ProducerType = producerType;
                    ase.TimeStamp = timestamp;
                    ase.Type = eventType;
                    ase.Value = payload;
                }
            }

            return ase;
        }

        /// <summary>
        /// Looks only at the first child of the first unit-events element, and returns a payload
        /// only when that child's name matches the requested event type. Every other outcome,
        /// including a caught exception, yields null.
        /// </summary>
        private ArcsISystemEventPayload ParseEventState(string eventState, ArcsEventType eventType)
        {
            ArcsISystemEventPayload payload = null;

            string xmlContent = FilterHTTPUnitEvents(eventState);
            if (String.IsNullOrEmpty(xmlContent))
                return payload;

            try
            {
                XmlDocument ueDoc = new XmlDocument();
                ueDoc.XmlResolver = null;
                ueDoc.Load(new StringReader(xmlContent));

                XmlNodeList unitEventsNodes = ueDoc.GetElementsByTagName(ConstValues.HTTP_UNIT_EVENTS);

                if (unitEventsNodes.Count == 0 || unitEventsNodes[0].ChildNodes.Count == 0)
                {
                    m_settings.Log.Warning("Invalid event state information received");
                }
                else
                {
                    XmlNode eventStateNode = unitEventsNodes[0].ChildNodes[0];
                    XmlAttribute eventActionNode = eventStateNode.Attributes[ConstValues.HTTP_STATE];
                    if (eventActionNode == null || String.IsNullOrEmpty(eventActionNode.Value))
                    {
                        m_settings.Log.Warning("Invalid event state information received (no event state)");
                    }
                    else if (ArcsEventType.ContactClose == eventType && ConstValues.HTTP_INPUT_PIN_EVENT == eventStateNode.Name)
                    {
                        payload = RetrieveEventState(eventActionNode.Value, ArcsEventType.ContactClose);
                    }
                    else if (ArcsEventType.VideoMotion == eventType && ConstValues.HTTP_MOTION_EVENT == eventStateNode.Name)
                    {
                        payload = RetrieveEventState(eventActionNode.Value, ArcsEventType.VideoMotion);
                    }
                    else
                    {
                        m_settings.Log.Warning("Got event {0} state, while requesting {1}", eventStateNode.Name, eventType.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                m_settings.Log.Warning("Invalid event state information received, error: {0}", ex.Message);
            }
            
            return payload;
        }

        /// <summary>
        /// Maps the state string to a boolean payload. For contact-close, the open state gives true
        /// and the close state false; for video motion, on gives true and off false. Any other
        /// value or event type gives null.
        /// </summary>
        private ArcsISystemEventPayload RetrieveEventState(string value, ArcsEventType eventType)
        {
            ArcsISystemEventPayload payLoad = null;

            switch(eventType)
            {
                case ArcsEventType.ContactClose:
                    if (ConstValues.HTTP_INPUT_PIN_EVENT_STATE_OPEN == value)
                    {
                        payLoad = new ArcsBooleanSystemEventPayload(true);
                    }
                    else if (ConstValues.HTTP_INPUT_PIN_EVENT_STATE_CLOSE == value)
                    {
                        payLoad = new ArcsBooleanSystemEventPayload(false);
                    }
                    else
                    {
                        m_settings.Log.Warning("Event state {0} not supported", value);
                    }
                    break;
                case ArcsEventType.VideoMotion:
                    if (ConstValues.HTTP_VMD_EVENT_STATE_ON == value)
                    {
                        payLoad = new ArcsBooleanSystemEventPayload(true);
                    }
                    else if (ConstValues.HTTP_VMD_EVENT_STATE_OFF == value)
                    {
                        payLoad = new ArcsBooleanSystemEventPayload(false);
                    }
                    else
                    {
                        m_settings.Log.Warning("Event state {0} not supported", value);
                    }
                    break;
                default:
                    m_settings.Log.Warning("EventType {0} not supported", eventType.ToString());
                    break;
            }
            return payLoad;
        }

        /// <summary>
        /// There is sometimes junk data (BOM) in the http event, causing it not being able to parse it. This function strips the junk.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string FilterHTTPUnitEvents(string input)
        {
            // Because the result starts empty, null, empty or marker-less input all return an
            // empty string.
            string result = string.Empty;
            if (!string.IsNullOrEmpty(input))
            {
                // IndexOf returns -1 when the marker is absent, which fails the first comparison.
                int position = input.IndexOf(ConstValues.HTTP_UNIT_EVENTS_BEGIN);
                if (0 <= position && position < input.Length)
                {
                    // Example: for a 10-character input whose marker starts at index 3, this keeps
                    // the 7 characters from index 3 to the end and drops the leading junk.
                    result = input.Substring(position, input.Length - position);
                }
            }
            return result;
        }
    }
}
