/*
 * Builds one driver from event, information, auto-detect and status parts, all created from the
 * same settings. Initialize links auto-detect to the information part, starts the event part and
 * then marks the driver ready. Teardown undoes these steps. AutoDetect and Event throw until
 * Initialize has run, while Information and Status can be used right after construction.
 */
using System;

using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.HTTP;

namespace Obnenex.SA.ArcsDriver.RenvoTec
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class ArcsDriver : IArcsDriver
    {
        #region Member Variables

        private bool m_isInitialised;
        private ArcsAutoDetect m_autoDetect;
        private ArcsEvent m_event;
        private ArcsInformation m_information;
        private ArcsStatus m_status;

        #endregion Member Variables

        #region Properties

        public bool IsInitialised => m_isInitialised;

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

        public IArcsInformation Information => m_information;
        public IArcsStatus Status => m_status;

        #endregion Properties

        #region Constructors

        public ArcsDriver(ArcsSettings settings)
        {
            m_event = new ArcsEvent(settings);
            m_information = new ArcsInformation(settings);
            m_autoDetect = new ArcsAutoDetect(settings);
            m_status = new ArcsStatus();
        }

        #endregion Constructors

        #region Public Methods

        public void Initialize()
        {
            m_autoDetect.Initialize(m_information);
            m_event.Initialize();
            // Set last, so the flag stays false if either Initialize call above throws.
            m_isInitialised = true;
        }

        public void Teardown()
        {
            ThrowIfNotInitialized();
            // Cleared before the parts are torn down, so AutoDetect and Event throw from this
            // point on. A second Teardown throws InvalidOperationException.
            m_isInitialised = false;
            m_autoDetect.Teardown();
            m_event.Teardown();
        }

        #endregion Public Methods

        #region Utility Methods

        private void ThrowIfNotInitialized()
        {
            if (!m_isInitialised)
            {
                throw new InvalidOperationException("Driver is not initialized");
            }
        }

        #endregion Utility Methods
    }
}
