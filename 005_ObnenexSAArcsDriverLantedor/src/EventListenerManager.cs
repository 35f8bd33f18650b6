#region

using System;
using System.Collections.Generic;
using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.HTTP;

#endregion

namespace Obnenex.SA.ArcsDriver.Lantedor
{
    /// <summary>
    ///		Called manager beacause it keeps a list of currently used listeners. When an event isn't used by anyone anymore
    ///		it is removed and the listener stopped (if available).
    /// </summary>
    public partial class EventListenerManager : IEventListenerManager
    {
        #region Public events

        /// <summary>
        ///		Event fired by one of the HTTP event listeners.
        /// </summary>
		public event EventHandler<HTTPEventEventArgs> HttpEventReceived;

        #endregion

	    #region Public seams

		/// <summary>
		///		Seam to supply different test HTTP event listener factories
		/// </summary>
		public IEventListenerFactory EventListenerFactorySeam { set { m_factory = value; } }

	    #endregion

        #region Private fields

        /// <summary>
        ///		Log.
        /// </summary>
        private IArcsLogging m_logging;

        /// <summary>
        ///		Factory that creates the IArcsHTTPEventListener (this can be TCP or UDP) depending on what is selected in
        ///		the settings.
        /// </summary>
        private IEventListenerFactory m_factory = new EventListenerFactory();

        /// <summary>
        ///		List of all currently used listeners. 
        /// </summary>
        private readonly Dictionary<Guid, Dictionary<ArcsEventType, KeyValuePair<IArcsHTTPEventListener, int>>> m_listeners =
            new Dictionary<Guid, Dictionary<ArcsEventType, KeyValuePair<IArcsHTTPEventListener, int>>>();

        /// <summary>
        ///		Object used for locking.
        /// </summary>
        private readonly object m_lockObject = new object();

        #endregion

        #region Constructor

        public EventListenerManager(IArcsLogging log)
        {
            m_logging = log;
        }

        #endregion
		
		#region Public methods

		/// <summary>
		/// Subscribe to an event.
		/// </summary>
		/// <param name="producer">
		/// Producer that contains the event.
		/// </param>
		/// <param name="eventType">
		/// Type of event.
		/// </param>
		public void SubscribeEvent(IArcsEventProducer producer, ArcsEventType eventType)
		{
			IncreaseRefcount(producer, eventType);
		}

		/// <summary>
		/// Unsubscribe from an event.
		/// </summary>
		/// <param name="producerId">
		/// Id of producer that contains the event.
		/// </param>
		/// <param name="eventType">
		/// Type of event.
		/// </param>
		public void UnSubscribeEvent(Guid producerId, ArcsEventType eventType)
		{
			DecreaseRefcount(producerId, eventType);
		}

		/// <summary>
		/// Unsubscribe from all events of a producer.
		/// </summary>
		/// <param name="producerId">
		/// Id of producer that contains the events.
		/// </param>
		public void UnSubscribeAllEvents(Guid producerId)
		{
			// One lock covers the whole teardown, so no subscribe or unsubscribe can slip in
			// between stopping the listeners and dropping the producer's entry.
			lock (m_lockObject)
			{
				if (m_listeners.ContainsKey(producerId))
				{
					foreach (ArcsEventType eventType in m_listeners[producerId].Keys)
					{
						// TearDownListener only reads the inner dictionary, so enumerating its
						// keys here is allowed; changing that collection inside this loop would
						// make the enumerator throw.
						TearDownListener(producerId, eventType);
					}
					// The producer is removed only after the loop, because removing it first would
					// leave TearDownListener with no entries to look up.
					m_listeners.Remove(producerId);
				}
				else
				{
					// Unsubscribing an unknown producer only logs a warning and never throws, so
					// calling this twice is harmless.
					m_logging.Warning("Producer {0} doesn't exist", producerId);
				}
			}
		}

		/// <summary>
		///		Method to request the current state of a certain event. This will query the unit for the current state.
		/// </summary>
		/// <param name="eventProducer">Event producer we want a current state for.</param>
		/// <param name="eventType">EventType we want a current state for.</param>
		/// <returns>Our request ID.</returns>
		public string GetCurrentEventState(IArcsEventProducer eventProducer, ArcsEventType eventType)
		{
            // This stays empty when the producer is none of the three known kinds, and callers get
            // an empty string back.
            string requestString = string.Empty;

            //The device is what we are interested in
			if (eventProducer is ArcsEventProducerDevice)
			{
                requestString = GetCurrentEventState(eventProducer.Device, eventType);
			}
            //The video input is what we are interested in.
            else if (eventProducer is ArcsEventProducerVideoInput)
			{
                // The producer's Device supplies the address and credentials, while the input only
                // supplies the number used in the query.
                requestString = GetCurrentEventState((eventProducer as ArcsEventProducerVideoInput).VideoInput, eventProducer.Device, eventType);
			}
			else if (eventProducer is ArcsEventProducerDigitalInput)
			{
                requestString = GetCurrentEventState((eventProducer as ArcsEventProducerDigitalInput).DigitalInput, eventProducer.Device, eventType);
			}
			return requestString;
		}
	
		#endregion

        #region Get status request

        /// <summary>
        /// Get the Current Event State for the Video Input Event
        /// </summary>
        /// <param name="videoInput">The video input</param>
        /// <param name="device">The device</param>
        /// <param name="eventType">The eventType</param>
        /// <returns>
        /// On match a string, empty string if no match found
        /// </returns>
	    public string GetCurrentEventState(ArcsVideoInputBE videoInput, ArcsDeviceBE device, ArcsEventType eventType)
	    {
            //Build address
	        string address = string.Format(ConstValues.URI_HTTP, device.IPAddress.ToString());
            //Get the input number
            int inputNumber = videoInput.PhysicalInput;
            //Create a string
	        string getCurrentEventStateRequest = string.Empty;
            // This is returned empty for any event type other than Motion, because no request is
            // built and the unit is never queried.
            string currentState = string.Empty;
            //Check what event type we are interested in
            switch (eventType)
            {
                    //Means we have a motion
                case ArcsEventType.Motion:
                    //api/events.cgi?MotionEvent:X=on.
	                getCurrentEventStateRequest = string.Format(address + ConstValues.LANTEDOR_EVENTS_URI, ConstValues.LANTEDOR_MOTION_EVENT, inputNumber, ConstValues.LANTEDOR_SUBSCRIBE_EVENT_ON);
                    break;
            }
            
            if (!string.IsNullOrEmpty(getCurrentEventStateRequest))
		    {
                // A fresh listener is created for each query. It is not stored in m_listeners and
                // gets no event handler, so it does not touch the reference counts.
                IArcsHTTPEventListener listener = m_factory.CreateListener(m_logging);
                currentState = listener.GetCurrentEventState(getCurrentEventStateRequest, device.UserName, device.Password, ConstValues.HTTP_UNIT_EVENTS);
		    }

            return currentState;
	    }

        /// <summary>
        /// Get the Current Event State for the Digital Input Event
        /// </summary>
        /// <param name="digitalInput">The digital input</param>
        /// <param name="device">The device</param>
        /// <param name="eventType">The eventType</param>
        /// <returns>
        /// On match a string, empty string if no match found
        /// </returns>
        public string GetCurrentEventState(ArcsDigitalInput digitalInput, ArcsDeviceBE device, ArcsEventType eventType)
        {
            //Build address
            string address = string.Format(ConstValues.URI_HTTP, device.IPAddress.ToString());
            //Get the input number
            int inputNumber = digitalInput.InputIndex;
            //Create a string
            string getCurrentEventStateRequest = string.Empty;
            // This is returned empty for any event type other than Alarm, in the same way as the
            // video input overload.
            string currentState = string.Empty;
            //Check what event type we are interested in
            switch (eventType)
            {
                    //Means we have a alarm
                case ArcsEventType.Alarm:
                    //api/events.cgi?InputPin:X=on.
                    getCurrentEventStateRequest = string.Format(address + ConstValues.LANTEDOR_EVENTS_URI, ConstValues.LANTEDOR_INPUT_PIN_EVENT, inputNumber, ConstValues.LANTEDOR_SUBSCRIBE_EVENT_ON);
                    break;
            }

            if (!string.IsNullOrEmpty(getCurrentEventStateRequest))
            {
                IArcsHTTPEventListener listener = m_factory.CreateListener(m_logging);
                currentState = listener.GetCurrentEventState(getCurrentEventStateRequest, device.UserName, device.Password, ConstValues.HTTP_UNIT_EVENTS);
            }

            return currentState;
        }

        #endregion
        
        #region Private methods

        /// <summary>
        ///		Handles the OnHttpEventReceived from the different event producers.
        /// </summary>
        private void OnHttpEventReceived(object sender, HTTPEventEventArgs e)
        {
            //Forward the event.
            if (HttpEventReceived != null) HttpEventReceived(this, e);
        }

        /// <summary>
        ///     Increase the refcount of producer and event if the producerType and eventType allready exists. If it doesn't exists
        ///     the event producer will be registered and refcount set to 1.
        /// </summary>
        private void IncreaseRefcount(IArcsEventProducer eventProducer, ArcsEventType eventType)
        {
            // The check and the create or increment must happen under one lock. Otherwise two
            // subscribers could both find no entry and each create a listener, and the second Add
            // at CreateRefcount would throw on the duplicate key.
            lock (m_lockObject)
            {
                Guid id = eventProducer.ID;
                if (RefcountExists(id, eventType))
                {
                    // KeyValuePair is immutable, so the entry is replaced with the same listener
                    // and a count one higher. For example, a count of 2 becomes 3 and still holds
                    // the same listener.
                    m_listeners[id][eventType] = new KeyValuePair<IArcsHTTPEventListener, int>(m_listeners[id][eventType].Key,
                                                                                              m_listeners[id][eventType].Value + 1);
                }
                else
                {
                    // Only the first subscriber for a producer and event type creates a listener,
                    // so every later subscriber shares it.
                    IArcsHTTPEventListener newListener = CreateListener(eventProducer, eventType);
                    CreateRefcount(id, eventType, newListener);
                }
            }
        }

        /// <summary>
        ///    Decrease the refcount of producer with eventType if the producerType and eventType exists. If the refcount of 
        ///    new producer is 0 the event will be unregistered.
        /// </summary>
        private void DecreaseRefcount(Guid id, ArcsEventType eventType)
        {
            // Decrementing and tearing down share the lock, so a concurrent subscribe cannot
            // increment a listener that is about to be stopped.
            lock (m_lockObject)
            {
                if (RefcountExists(id, eventType))
                {
                    // If the new refcount is zero remove otherwise decrease refcount
                    if (1 == m_listeners[id][eventType].Value)
                    {
                        // The listener must be torn down before its entry is removed, because
                        // TearDownListener looks the listener up by these keys.
                        TearDownListener(id, eventType);
                        // The producer's outer entry stays in place even when it is left empty.
                        // UnSubscribeAllEvents later removes it.
                        m_listeners[id].Remove(eventType);
                    }
                    else
                    {
                        // A count of 3 becomes 2, and the listener keeps running for the remaining
                        // subscribers.
                        m_listeners[id][eventType] = new KeyValuePair<IArcsHTTPEventListener, int>(m_listeners[id][eventType].Key,
                                                                                                  m_listeners[id][eventType].Value - 1);
                    }
                }
                else
                {
                    // Extra unsubscribes only log a warning, so the count never drops below 1
                    // while it is stored.
                    m_logging.Warning("Producer {0} with event type {1} doesn't exist", id, eventType);
                }
            }
        }

        /// <summary>
        ///    Returns true if exists, false otherwise.
        /// </summary>
        private bool RefcountExists(Guid id, ArcsEventType eventType)
        {
            bool retVal = false;
            if (m_listeners.ContainsKey(id))
            {
                if (m_listeners[id].ContainsKey(eventType))
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        ///		This method creates the reference count for the new listener. If the event producer doesn't exist in the list it will be added.
        /// </summary>
        /// <param name="id">Id of producer that created event.</param>
        /// <param name="eventType">Type of event.</param>
        /// <param name="newListener">New reference.</param>
        private void CreateRefcount(Guid id, ArcsEventType eventType, IArcsHTTPEventListener newListener)
        {
            // Already exists?
            if (RefcountExists(id, eventType))
            {
                // An existing entry is left untouched here, so this method can never reset a
                // shared listener's count back to 1.
                return;
            }

            if (!m_listeners.ContainsKey(id))
            {
                // The inner dictionary is created lazily on the first event type subscribed for
                // this producer.
                m_listeners.Add(id, new Dictionary<ArcsEventType, KeyValuePair<IArcsHTTPEventListener, int>>());
            }

            m_listeners[id].Add(eventType, new KeyValuePair<IArcsHTTPEventListener, int>(newListener, 1));
        }

        /// <summary>
        /// Creates an HTTP event listener with UDP or TCP based on arcs settings.
        /// </summary>
        /// <param name="eventProducer">Event producer we want to create listener for.</param>
        /// <param name="eventType">Type of event we want to create listener for.</param>
        /// <returns>IArcsHTTPEventListener object (or null if eventProducer isn't supported).</returns>
        private IArcsHTTPEventListener CreateListener(IArcsEventProducer eventProducer, ArcsEventType eventType)
        {
            // This stays null for a producer type that none of the branches handles.
            IArcsHTTPEventListener listener = null;
            // Device event?
            if (eventProducer is ArcsEventProducerDevice)
            {
                listener = CreateListener(eventProducer.Device, eventType);
            }
            else if (eventProducer is ArcsEventProducerVideoInput)
            {
                listener = CreateListener((eventProducer as ArcsEventProducerVideoInput).VideoInput, eventProducer.Device, eventType);
            }
            else if (eventProducer is ArcsEventProducerDigitalInput)
            {
                listener = CreateListener((eventProducer as ArcsEventProducerDigitalInput).DigitalInput, eventProducer.Device, eventType);
            }

            return listener;
        }

        /// <summary>
        ///     Creates videoinput event listener.
        /// </summary>
        /// <param name="videoInput">Videoinput.</param>
        /// <param name="device">Device that contains videoinput.</param>
        /// <param name="eventType">Type of event to listen for.</param>
        private IArcsHTTPEventListener CreateListener(ArcsVideoInputBE videoInput, ArcsDeviceBE device, ArcsEventType eventType)
        {
            //Get the correct input number
            int inputNumber = videoInput.PhysicalInput;
            //String to be used as a http event request
            string eventRequest = string.Empty;
            //Switch the events
            switch (eventType)
            {
                    //Got an motion event
                case ArcsEventType.Motion:
                    //api/events.cgi?MotionEvent:X=on
                    eventRequest = string.Format(ConstValues.LANTEDOR_EVENTS_URI, ConstValues.LANTEDOR_MOTION_EVENT, inputNumber, ConstValues.LANTEDOR_SUBSCRIBE_EVENT_ON);
                    // For any event type other than Motion, eventRequest stays empty but the
                    // listener is still created and initialized with it.
                    break;
            }
            //Send the request and get the response

            return
                CreateAndInitializeListener(videoInput.ID, device.IPAddress, device.UserName, device.Password, eventRequest,
                                            ConstValues.HTTP_LANTEDOR_EVENT);
        }

        /// <summary>
        ///     Creates digital input event listener.
        /// </summary>
        /// <param name="digitalInput">Digitalinput.</param>
        /// <param name="device">Device that contains digitalinput.</param>
        /// <param name="eventType">Type of event to listen for.</param>
        private IArcsHTTPEventListener CreateListener(ArcsDigitalInput digitalInput, ArcsDeviceBE device, ArcsEventType eventType)
        {
            //Get the correct input number
            int inputNumber = digitalInput.InputIndex;
            //String to be used as a http event request
            string eventRequest = string.Empty;
            //Switch the events
            switch (eventType)
            {
                    //Got an alarm event
                case ArcsEventType.Alarm:
                    //api/events.cgi?InputPin:X=on
                    eventRequest = string.Format(ConstValues.LANTEDOR_EVENTS_URI, ConstValues.LANTEDOR_INPUT_PIN_EVENT, inputNumber, ConstValues.LANTEDOR_SUBSCRIBE_EVENT_ON);
                    // For any event type other than Alarm, eventRequest stays empty but the
                    // listener is still created and initialized with it.
                    break;
            }
            //Send the request and get the response
            return
                CreateAndInitializeListener(digitalInput.ID, device.IPAddress, device.UserName, device.Password, eventRequest,
                                            ConstValues.HTTP_LANTEDOR_EVENT);
        }

        /// <summary>
        ///     Creates event listener based on setting.
        /// </summary>
        private IArcsHTTPEventListener CreateAndInitializeListener(Guid id, System.Net.IPAddress address, string userName, string passWord,
                                                                   string eventRequest, string httpEvent)
        {
            // Whether the listener is TCP or UDP depends on which factory is in use, and
            // EventListenerFactorySeam can replace that factory.
            IArcsHTTPEventListener listener = m_factory.CreateListener(m_logging);
            // In the template, {0} takes the event request path and {1} takes the Basic
            // credentials, as in HTTP Basic authentication.
            listener.Initialize(id, address, userName, passWord, eventRequest, httpEvent);
            // The handler is attached after Initialize, and every listener forwards its events
            // through the manager's single HttpEventReceived event.
            listener.HttpEventReceived += new EventHandler<HTTPEventEventArgs>(OnHttpEventReceived);

            return listener;
        }

        /// <summary>
        ///     Stops listening and removes event listener.
        /// </summary>
        private void TearDownListener(Guid producerId, ArcsEventType eventType)
        {
            IArcsHTTPEventListener listener = m_listeners[producerId][eventType].Key;
            // Removing the handler with a new delegate instance works because delegates compare
            // equal when their target and method match.
            listener.HttpEventReceived -= new EventHandler<HTTPEventEventArgs>(OnHttpEventReceived);
            // After Teardown the listener is no longer used. The caller must drop its dictionary
            // entry afterwards.
            listener.Teardown();
            listener = null;
        }

        #endregion
    }
}
