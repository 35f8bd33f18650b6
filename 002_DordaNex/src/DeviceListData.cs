using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Obnenex.SA.ArcsDriver.Common;

namespace DordaNex
{
    /// <summary>
    /// The devices of the device list. Each detected device becomes one Device, however many
    /// discovery sources report it. The list is changed only on the thread that created it (the
    /// window's thread): reports from the drivers' threads are posted there.
    /// </summary>
    public class DeviceListData
    {
        public delegate void DeviceAddedHandler(Device device);

        /// <summary>
        /// Raised on the window's thread after a device has been added.
        /// </summary>
        public event DeviceAddedHandler DeviceAdded;

        /// <summary>
        /// Raised on the window's thread after ClearList.
        /// </summary>
        public event EventHandler ListCleared;

        private readonly List<Device> m_devices = new List<Device>();
        private readonly SynchronizationContext m_context;
        private readonly TaskScheduler m_guiTaskScheduler;

        /// <summary>
        /// Create it on the window's thread: that thread's context receives the changes.
        /// </summary>
        public DeviceListData()
        {
            m_context = SynchronizationContext.Current;
            m_guiTaskScheduler = m_context != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
        }

        public int Count
        {
            get { return m_devices.Count; }
        }

        /// <summary>
        /// A copy of the listed devices.
        /// </summary>
        public List<Device> Devices
        {
            get { return new List<Device>(m_devices); }
        }

        public bool Exists(IPAddress address)
        {
            return m_devices.Exists(device => device.IPAddress.Equals(address));
        }

        /// <summary>
        /// Adds a device reported by a discovery source, or updates the listed device it is: the
        /// one with its serial number or MAC address, else the one with its IP address that has no
        /// other serial number.
        /// </summary>
        public void AddDeviceFromAutoDetect(ArcsDeviceBE info, AutoDetect.DetectionMethod method, ArcsSettings settings)
        {
            RunOnGuiThread(() =>
            {
                Device device = Find(info);
                if (device == null)
                {
                    device = new Device(info.IPAddress, info.Name, info.Subnet, info.Gateway, info.Brand, info.Model, info.Firmware, info.SerialNumber, info.Slot, info.MACAddress, info.Project, info.DeviceType, Credential(info.UserName), Credential(info.Password), method, settings.LocalInterface, settings.LocalMask);
                    device.HttpPort = info.HttpPort;
                    device.Port = info.Port;
                    Add(device);
                }
                else
                {
                    if (info.IPAddress != null && !info.IPAddress.Equals(device.IPAddress))
                    {
                        device.IPAddress = info.IPAddress;
                    }
                    device.SetDetectionProtocol(method);
                    device.Status_detectedSinceRefresh = true;
                }
            });
        }

        /// <summary>
        /// Adds a device known from elsewhere than detection (an import of addresses that did not
        /// answer). isNew is the device's "new" mark, detected whether it counts as seen since the
        /// last refresh, oemHttpApiProtocol a protocol to lock an OEM device to ("" for none).
        /// </summary>
        public void AddDeviceFromDatabase(ArcsDeviceBE info, bool isNew, bool detected, string oemHttpApiProtocol)
        {
            RunOnGuiThread(() =>
            {
                var device = new Device(info.IPAddress, info.Name, info.Subnet, info.Gateway, info.Brand, info.Model, info.Firmware, info.SerialNumber, info.Slot, info.MACAddress, info.Project, info.DeviceType, Credential(info.UserName), Credential(info.Password), AutoDetect.DetectionMethod.UNKNOWN, null, null);
                device.Status_new = isNew;
                device.Status_detectedSinceRefresh = detected;
                if (!string.IsNullOrEmpty(oemHttpApiProtocol))
                {
                    device.LockToOEMProtocol(oemHttpApiProtocol);
                }
                Add(device);
            });
        }

        /// <summary>
        /// Removes and disposes every device.
        /// </summary>
        public void ClearList()
        {
            foreach (Device device in m_devices)
            {
                device.Dispose();
            }
            m_devices.Clear();
            if (ListCleared != null)
            {
                ListCleared(this, EventArgs.Empty);
            }
        }

        private void Add(Device device)
        {
            device.GuiTaskScheduler = m_guiTaskScheduler;
            m_devices.Add(device);
            if (DeviceAdded != null)
            {
                DeviceAdded(device);
            }
        }

        private Device Find(ArcsDeviceBE info)
        {
            string serialNumber = info.SerialNumber ?? string.Empty;
            string macAddress = NormalizeMac(info.MACAddress);
            Device found = m_devices.Find(device =>
                (serialNumber.Length > 0 && serialNumber == device.SerialNumber) ||
                (macAddress.Length > 0 && macAddress == NormalizeMac(device.MACAddress)));
            if (found == null && info.IPAddress != null)
            {
                found = m_devices.Find(device => info.IPAddress.Equals(device.IPAddress) &&
                    (serialNumber.Length == 0 || device.SerialNumber.Length == 0));
            }
            return found;
        }

        /// <summary>
        /// The sources report no credentials as "": null lets Device use its default credentials.
        /// </summary>
        private static string Credential(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>
        /// The sources write a MAC address with ':' or '-' or nothing between the bytes.
        /// </summary>
        private static string NormalizeMac(string macAddress)
        {
            return (macAddress ?? string.Empty).Replace(":", string.Empty).Replace("-", string.Empty).ToUpperInvariant();
        }

        /// <summary>
        /// Runs the action on the list's window thread: at once when called there (or when the list
        /// has none), else posted behind the work already posted, such as an add.
        /// </summary>
        internal void RunOnGuiThread(Action action)
        {
            if (m_context != null && SynchronizationContext.Current != m_context)
            {
                m_context.Post(state => action(), null);
            }
            else
            {
                action();
            }
        }
    }
}
