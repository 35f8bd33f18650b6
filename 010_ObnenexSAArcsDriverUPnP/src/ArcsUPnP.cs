/*
 * Tracks devices announced over UPnP, keeps those whose manufacturer matches an allow list, and
 * reports them to subscribers through events. Initialize creates and activates one discovery
 * object whose add and remove callbacks update a dictionary keyed by unique device name. Teardown
 * deactivates that object and clears the dictionary. StartDetecting restarts this cycle, and
 * StopDetecting raises DetectingFinished before tearing down. Each reported device is turned into
 * event arguments that carry its address, type and serial number.
 */
using ManagedUPnP;
using ManagedUPnP.Components;
using Obnenex.SA.ArcsDriver.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obnenex.SA.ArcsDriver.UPnP
{
    public class ArcsUPnP : IArcsUPnP
    {
        #region Constructor

        public ArcsUPnP() { }

        // clean up after object is no longer needed
        ~ArcsUPnP()
        {
            Teardown();
        }

        #endregion

        #region Functions


        /// <summary>
        /// Creates discovery only when none exists, so repeated calls do not attach the handlers
        /// twice.
        /// </summary>
        public void Initialize()
        {
            
            lock (m_discoveryLck)
            {
                if (null == m_discovery)
                {
                    m_discovery = new UPnPDiscovery();                    
                    m_discovery.DeviceAdded += OnUpnpAddedDevice;
                    m_discovery.DeviceRemoved += OnUpnpRemovedDevice;
                    m_discovery.Active = true;
                }
            }
        }

        /// <summary>
        /// Stops discovery, detaches the handlers and empties the store. Calling it again with
        /// nothing set up does nothing, so the finalizer can call it safely.
        /// </summary>
        public void Teardown()
        {
            lock (m_discoveryLck)
            {
                if (null != m_discovery)
                {
                    m_discovery.Active = false;
                    m_discovery.DeviceAdded -= OnUpnpAddedDevice;
                    m_discovery.DeviceRemoved -= OnUpnpRemovedDevice;
                    m_discovery = null;
                }
            }

            // The dictionary is cleared under its own lock, the same one the add and remove
            // callbacks take.
            lock (m_detected)
            {
                m_detected.Clear();
            }
        }

        public void StartDetecting(TimeSpan scanInterval)
        {
            // Monitor locks are reentrant, so Teardown and Initialize can take this lock again
            // inside; holding it keeps the restart from interleaving with other Initialize or
            // Teardown calls.
            lock (m_discoveryLck)
            {
                Teardown();
                Initialize();
            }
        }

        public void StopDetecting()
        {
            // Subscribers are told before teardown clears the device store.
            if (DetectingFinished != null)
                DetectingFinished(this, System.EventArgs.Empty);

            Teardown();
        }

        #endregion


        #region Private methods

        private void OnUpnpAddedDevice(object sender, DeviceAddedEventArgs e)
        {
            string[] _allowedCams = new[] { "optelecom-nkf", "obnenex", "tkh-security", "grundig", "upnp" };
            lock (m_detected)
            {
                // Stays Unknown when an accepted device's document URL matches none of the three
                // names; the checks run in order and the first match wins.
                ArcsDeviceType _type = ArcsDeviceType.Unknown;
                // A device is accepted when the lowercased manufacturer name contains one of the
                // allowed names.
                if (_allowedCams.Any(s => e.Device.ManufacturerName.ToLower().Contains(s)))
                {
                    if (e.Device.DocumentURL.Contains("upnpdevicedesc.xml"))
                        _type = ArcsDeviceType.ArcsCam;
                    else if (e.Device.DocumentURL.Contains("rootDesc.xml"))
                        _type = ArcsDeviceType.TransMUX;
                    else if (e.Device.DocumentURL.Contains("deviceDescription.xml"))
                        _type = ArcsDeviceType.DSCam;
                    // A known unique name means a re-announcement: the entry is replaced and
                    // DeviceChanged is raised instead of DeviceDetected. All events here are
                    // raised while the dictionary lock is held.
                    if (m_detected.ContainsKey(e.Device.UniqueDeviceName))
                    {
                        m_detected[e.Device.UniqueDeviceName] = e.Device; //updating device data

                        if (DeviceChanged != null)
                            DeviceChanged(this, CreateEventArgs(e.Device, _type));
                    }
                    else
                    {
                        try {
                            m_detected.Add(e.Device.UniqueDeviceName, e.Device);
                        }
                        catch (Exception) {
                            
                        }

                        try
                        {
                            if (DeviceDetected != null)
                                DeviceDetected(this, CreateEventArgs(e.Device, _type));
                        }
                        catch (Exception)
                        {

                        }

                    }
                }
                else
                {
                    // Rejected devices are not stored, so their later removal raises nothing.
                    Console.WriteLine("device rejected: {0}",e.Device.ManufacturerName);
                }
            }
        }

        private void OnUpnpRemovedDevice(object sender, DeviceRemovedEventArgs e)
        {
            lock (m_detected)
            {
                // Only stored devices produce DeviceRemoved; the type is not kept with the device,
                // so this event always reports Unknown.
                if (m_detected.ContainsKey(e.UDN))
                {
                    var _device = m_detected[e.UDN];
                    m_detected.Remove(e.UDN);

                    if (DeviceRemoved != null)
                        DeviceRemoved(this, CreateEventArgs(_device, ArcsDeviceType.Unknown));
                }
            }
        }

        UpnpDeviceDetectedEventArgs CreateEventArgs(Device device, ArcsDeviceType deviceType)
        {
            return new UpnpDeviceDetectedEventArgs(device.ManufacturerName,
                                                  device.FriendlyName,
                                                  device.ModelName,
                                                  System.Net.IPAddress.Parse(new Uri(device.DocumentURL).Host),
                                                  device.UniqueDeviceName,
                                                  device.PresentationURL,
                                                  deviceType,
                                                  device.Description,
                                                  deviceType == ArcsDeviceType.TransMUX ? device.UniqueDeviceName : device.SerialNumber); //unique name for transmux
        }

        #endregion

        #region Fields

        /// <summary>
        /// Null whenever detection is not running; read and written only under m_discoveryLck.
        /// </summary>
        UPnPDiscovery m_discovery;

        readonly object m_discoveryLck = new object();

        /// <summary>
        /// Also used as its own lock by the callbacks and by Teardown.
        /// </summary>
        readonly Dictionary<string, Device> m_detected = new Dictionary<string, Device>();  // <UniqueDeviceName, Device>

        #endregion

        #region Events

        public event EventHandler<UpnpDeviceDetectedEventArgs> DeviceDetected;

        public event EventHandler<UpnpDeviceDetectedEventArgs> DeviceRemoved;

        public event EventHandler<UpnpDeviceDetectedEventArgs> DeviceChanged;

        public event EventHandler DetectingFinished;

        #endregion
    }
}
