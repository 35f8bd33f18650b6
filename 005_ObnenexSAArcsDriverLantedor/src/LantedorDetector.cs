#region

using System;
using System.Net;
using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.HTTP;
using Obnenex.SA.ArcsDriver.UPnP;

#endregion

namespace Obnenex.SA.ArcsDriver.Lantedor
{
    /// <summary>
    ///		Detecting class that sits either in search expert or the arcs service and listens for broadcasts.
    /// </summary>
    public class LantedorDetector
    {
		#region Public events
		
		/// <summary>
		///		Event raised upon receiving a response from a device.
		/// </summary>
		public event EventHandler<DeviceDetectedEventArgs> DeviceDetected;

		#endregion

        #region Public seams

		/// <summary>
		///		Sets the upnp detector to this one (Useful for test purposes).
		/// </summary>
		public IArcsUPnP Seam_ArcsUPnP { set { m_upnpDetector = value; } }

		/// <summary>
		///		Sets amount of subscribers (Useful for test purposes).
		/// </summary>
		public int Seam_Subscribers { set { m_subscribers = value; } }

		/// <summary>
		///		Sets the arcs information to this one (Useful for test purposes).
		/// </summary>
		public IArcsInformation Seam_ArcsDeviceInformation { set { m_arcsInformation = value; } }

		/// <summary>
		///		Sets log to this one (Useful for test purposes).
		/// </summary>
		public IArcsLogging Seam_Logging { set { m_log = value; } }

        #endregion

        #region Public methods

		/// <summary>
		///		This method stores the logger, the device information and the settings.
		/// </summary>
		/// <param name="settings">Settings.</param>
		/// <param name="arcsInformation">ArcsDeviceInformation object with supported deviceData.</param>
	    public void Initialize(ArcsSettings settings, IArcsInformation arcsInformation)
	    {
		    //Set logger
		    m_log = settings.Log;
		    //Set deviceinformation
		    m_arcsInformation = arcsInformation;
            //Set settings
            m_settings = settings;
	    }

		/// <summary>
		///		Start detection.
		/// </summary>
		/// <param name="scanInterval">Timeinterval between packages received that sets device state to offline when exceeded.</param>
	    public void StartDetecting(TimeSpan scanInterval)
		{
			// do we need to start detecting?
			m_subscribers++;
			// Only the first subscriber starts UPnP detection, and later callers only raise the
			// count.
			if (1 == m_subscribers)
			{
				// Is this our first run ever?
				if (!m_isInitialized)
				{
					//then initialize	
					InternalInitialize();
				}
				else
				{
					// No, just some part. Then reinitialize
					ReInitialize();
				}
				// The handler is attached only on the 0-to-1 transition and detached only on the
				// 1-to-0 transition, so it is never attached twice.
				m_upnpDetector.DeviceDetected += OnDeviceDetected;
				// The scan interval of the first subscriber applies, and later subscribers'
				// intervals are ignored while detection runs.
				m_upnpDetector.StartDetecting(scanInterval);
			}
		}
		
		/// <summary>
		///		Stop detection.
		/// </summary>
	    public void StopDetecting()
		{
			// Anyone requesting detection?
			m_subscribers--;
            // Detection stops only when the last subscriber leaves.
            if (m_subscribers == 0)
            {
                m_upnpDetector.DeviceDetected -= OnDeviceDetected;
                m_upnpDetector.StopDetecting();
			}

            // When StopDetecting is called with no subscribers, the count drops to -1 and skips
            // the stop. It is then raised back to 0, so the next StartDetecting still sees 1.
            m_subscribers = Math.Max(0, m_subscribers);
		}

		#endregion

        #region Private methods

		/// <summary>
		///		Handling device detected event.
		/// </summary>
		private void OnDeviceDetected(object sender, UpnpDeviceDetectedEventArgs e)
		{
			// Create a device from the upnp data.
			ArcsDeviceBE arcsDevice = new ArcsDeviceBE(Guid.NewGuid())
				{ 
					Model = e.Model.Trim(),
					IPAddress = e.IPAddress,
					DeviceType = e.DeviceType
				};
            // Cameras report their model in ModelDescription, which replaces the Model value set
            // above.
            if(e.DeviceType == ArcsDeviceType.Camera)
            {
                arcsDevice.Model = e.ModelDescription.Trim();
            }

			// Every broadcast response produces a new Guid, so the same unit detected twice
			// arrives with two different IDs.
			arcsDevice.SerialNumber = e.SerialNumber;
				
			// Fire callback.
			if (DeviceDetected != null)
			{
                // This is raised on whatever thread the UPnP detector raises DeviceDetected.
                DeviceDetected(this, new DeviceDetectedEventArgs(arcsDevice, ArcsErrorCode.Ok));
			}
		}

		/// <summary>
		///		Initializes the object when the instance is first created.
		/// </summary>
	    protected virtual void InternalInitialize()
	    {
		    //Create the http part.
		    m_arcsHttp = new ArcsHTTP(m_log);
		    // Create UPnP detector
		    m_upnpDetector = new ArcsUPnP();
		    //and initialize it.
		    m_upnpDetector.Initialize();
		    //we've been initialzied.
		    m_isInitialized = true;
	    }

	    /// <summary>
	    ///		Re-Initializes the object.
	    /// </summary>
	    protected virtual void ReInitialize()
	    {
		    // On a restart only the UPnP detector is initialized again, and the HTTP part created
		    // on the first run is kept.
		    m_upnpDetector.Initialize();
	    }
    
        #endregion

        #region Private fields

        /// <summary>
        ///     Keeps track how many subscribers we have.
        /// </summary>
        private int m_subscribers;

        /// <summary>
        ///     Keeps track wether we're already initialized.
        /// </summary>
        private bool m_isInitialized;

        /// <summary>
        ///     Log.
        /// </summary>
        private IArcsLogging m_log;

        /// <summary>
        ///     UPnP detector.
        /// </summary>
        private IArcsUPnP m_upnpDetector;

        /// <summary>
        ///     HTTP interface.
        /// </summary>
        private IArcsHTTP m_arcsHttp;

        /// <summary>
        ///     ArcsDeviceInformation that maps detected device against supported devices.
        /// </summary>
        private IArcsInformation m_arcsInformation;

        /// <summary>
        /// This holds the settings given to Initialize.
        /// </summary>
        private ArcsSettings m_settings;

        #endregion
    }
}
