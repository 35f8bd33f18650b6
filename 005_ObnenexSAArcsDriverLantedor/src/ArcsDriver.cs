/*
 * Builds the Lantedor driver from its event, status, information and auto-detect parts, and puts
 * access to the event and auto-detect parts behind an initialised flag. The constructor wires the
 * parts in dependency order, Initialize starts event handling, and Teardown reverses it.
 */
using System;
using Obnenex.SA.ArcsDriver.Common;

using System.Reflection;

namespace Obnenex.SA.ArcsDriver.Lantedor
{
    [Obfuscation(Exclude = true)]
    public class ArcsDriver : IArcsDriver
    {
        private ArcsAutoDetect m_autoDetect;
        private ArcsEvent m_event;
        private ArcsInformation m_information;
        private ArcsStatus m_status;
        private bool m_isInitialised;

        public bool IsInitialised
        {
            get { return m_isInitialised; }
        }

        public IArcsAutoDetect AutoDetect
        {
            get
            {
                ThrowIfNotInitialized();
                return m_autoDetect; 
            }
        }

        public IArcsEvent Event
        {
            get 
            {
                ThrowIfNotInitialized();
                return m_event;
            }
        }

        /// <summary>
        /// Unlike AutoDetect and Event, Information and Status can be read before Initialize.
        /// </summary>
        public IArcsInformation Information
        {
            get { return m_information; }
        }

        public IArcsStatus Status
        {
            get { return m_status; }
        }

        public ArcsDriver(ArcsSettings settings)
        {
            m_event = new ArcsEvent(settings);
            m_status = new ArcsStatus();
            // Order matters here: information needs the status object, and auto-detect needs the
            // information object.
            m_information = new ArcsInformation(settings, m_status);
            m_autoDetect = new ArcsAutoDetect(settings, m_information);
        }

        public void Initialize()
        {
            m_event.Initialize();
            m_isInitialised = true;
        }

        public void Teardown()
        {
            ThrowIfNotInitialized();
            // The flag is cleared first, so Event and AutoDetect throw from this point on.
            // StopDetecting then raises DetectingFinished even if no scan was running.
            m_isInitialised = false;
            m_autoDetect.StopDetecting();
            m_event.Teardown();
        }

        private void ThrowIfNotInitialized()
        {
            if(!m_isInitialised)
                throw new InvalidOperationException("Driver is not initialized");
        }

    }
}
