/*
 * Builds the event, information, auto-detect and status components from one settings object and
 * tracks whether the driver is started. Initialize must run before AutoDetect, Event or Teardown
 * are used. Auto-detect is initialized with the information component before events start.
 */
using System;
using System.Reflection;
using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.RenvoTec;
using ArcsInformation = Obnenex.SA.ArcsDriver.CalmeBex_Info.ArcsInformation;

namespace Obnenex.SA.ArcsDriver.CalmeBex
{
	[Obfuscation(Exclude = true)]
	public class ArcsDriver : IArcsDriver
	{
		private ArcsAutoDetect m_autoDetect;
		private ArcsEvent m_event;
		private IArcsInformation m_information;
		private ArcsStatus m_status;
		private bool m_isInitialized;

		public bool IsInitialised
		{
			get { return m_isInitialized; }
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

		public IArcsInformation Information
		{
			// Information and Status skip the initialization check, so they can be read straight
			// after construction.
			get { return m_information; }
		}

		public IArcsStatus Status
		{
			get { return m_status; }
		}

		public ArcsDriver(ArcsSettings settings)
		{
			m_event = new ArcsEvent(settings);
			m_information = new ArcsInformation(settings);
			m_autoDetect = new ArcsAutoDetect(settings);

			m_status = new ArcsStatus();
		}

		public void Initialize()
		{
            m_autoDetect.Initialize(m_information);
			m_event.Initialize();
			m_isInitialized = true;
		}

		public void Teardown()
		{
			ThrowIfNotInitialized();
			// The flag is cleared before the components are torn down, so if one teardown throws,
			// a second Teardown call throws instead of retrying.
			m_isInitialized = false;
			m_autoDetect.Teardown();
            m_event.Teardown();
		}

		private void ThrowIfNotInitialized()
		{
			if (!m_isInitialized)
			{
				throw new InvalidOperationException("Driver is not initialized");
			}
		}
	}
}
