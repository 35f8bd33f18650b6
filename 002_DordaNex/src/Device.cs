/*
 * Models one networked device: its identity, network and time settings, status flags, user list
 * and a settings tree, kept current by HTTP requests sent through request objects whose completion
 * callbacks write the results back. Setters take one shared lock, change a field only when the
 * value differs, and call RaiseDeviceChanged, which sends DeviceChanged through an EventRaiser
 * unless beginUpdate has held it back. The constructor sends a basic-settings request at once.
 * After that, CheckKeepAliveAndRefreshTimerDevice must be called repeatedly: it resends that
 * request once the refresh interval has passed and counts polls toward the missing status.
 * BasicSettingsReceived fills the fields and, for DEVICE_TYPE_OBNENEX, chains an extended-settings
 * request, while FillTree chains a capabilities request and an all-settings request into the tree
 * and ends with FillTreeCompleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using Obnenex.SA.ArcsDriver.Common;
using Obnenex.SA.ArcsDriver.CalmeBex;

namespace DordaNex
{
    /// <summary>
    /// Every callback handler takes m_lockObj and then calls public setters that take it again; a
    /// C# lock is reentrant on the same thread, so this nesting does not deadlock.
    /// </summary>
    public class Device : IHttpRequestParameters, IDisposable
    {        
        #region Private constants

        /// <summary>
        /// Number of keep-alive polls without a clearing reply before Status_missing is set. With
        /// 2, the first poll raises the count to 1 and sends a request; if no reply clears it, the
        /// second poll raises it to 2 and marks the device missing.
        /// </summary>
        private const int MAX_MISSING = 2;

        #endregion

        #region Private Static Variables

        /// <summary>
        /// Prefix that marks the AllUsers string as a user array;
        /// HasSupportForChangingCredentialsUsingObnenexMAPI tests for it and the parser skips its
        /// three characters before splitting.
        /// </summary>
        private static string s_mapiArrayIdentifier = "[],";

        /// <summary>
        /// Bounds for the random first refresh interval drawn in the constructor; Random.Next
        /// excludes its upper bound, so the draw lies between 5000 and 14999 milliseconds.
        /// </summary>
        private static readonly TimeSpan DeviceRefreshIntervalMin = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan DeviceRefreshIntervalMax = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Used after a poll when the device is neither DEVICE_TYPE_OBNENEX nor has a determined
        /// OEM HTTP API.
        /// </summary>
        private static readonly TimeSpan DefaultDeviceRefreshInterval = TimeSpan.FromSeconds(10);

        private static readonly TimeSpan RunningDeviceRefreshInterval = TimeSpan.FromSeconds(170); // Slightly longer than the default polling interval of 2.5 minutes for the PVI2000
        
        /// <summary>
        /// One generator shared by every instance, used only in the constructor to give each device
        /// its own first refresh delay.
        /// </summary>
        private static readonly Random s_randomGenerator = new Random();

        #endregion

        #region Internal Static Variables

        public const string BRAND_OBNENEX = "obnenex";
        public const string BRAND_BRATETRA = "bratetra";
        public const string BRAND_MIRAVIO_SECURITY = "miravio security";

        #endregion

        #region Static methods

        /// <summary>
        /// Created first in the constructor, before any status setter runs, because every setter
        /// goes through RaiseDeviceChanged, which uses it.
        /// </summary>
        private readonly EventRaiser m_eventRaiser;

        #endregion

        #region Variables

        private IPAddress m_ipAddress;
        private string m_deviceName;
        private bool m_subnetMaskValid;
        private bool m_gatewayValid;
        private IPAddress m_localInterfaceAddress;
        private IPAddress m_localInterfaceMask;

        // Basic device information
        private string m_brand;
        private string m_deviceModel;
        private string m_firmwareVersion;
        private string m_serialNumber;
        private string m_slotPosition;
        private string m_MACAddress;
        private bool m_dhcpOn;
        private ushort m_httpPort;
        private ushort m_port;
        /// <summary>
        /// The random 5 to 15 second delay; the running interval adds it to 170 seconds, and
        /// m_deviceRefreshInterval holds whichever of the two, or the default,
        /// ShouldUpdateDeviceInfo currently compares against.
        /// </summary>
        private readonly TimeSpan m_firstDeviceRefreshInterval;
        private readonly TimeSpan m_runningDeviceRefreshInterval;
        private TimeSpan m_deviceRefreshInterval;
        private string m_userName = "";
        private string m_password = "";
        private bool m_ntpOn;
        private IPAddress m_subnetMask = IPAddress.Any;
        private TimeSpan m_timeZoneGmtOffset;
        private IPAddress m_gateway = IPAddress.Any;
        private string m_subnetAddress = "";
        /// <summary>
        /// One bit per statusBits value, indexed by casting the enum to int; DEVICE_STATUS_COUNT is
        /// the last member, so it equals the number of flags before it.
        /// </summary>
        private readonly BitArray m_deviceStatus = new BitArray((int)statusBits.DEVICE_STATUS_COUNT);

        private ArcsDeviceType m_deviceType;

        /// <summary>
        /// Fed true or false by BasicSettingsReceived; its OEMHttpApiDetermined result selects the
        /// longer refresh interval in CheckKeepAliveAndRefreshTimerDevice.
        /// </summary>
        private OemHttpApiStateMachine m_stateMachine;

        private string m_OEMProject;

        //Device users
        private string m_allUsers = "";
        /// <summary>
        /// Pairs of user name and role parsed from m_allUsers; rebuilt only by the AllUsers setter
        /// and read under the lock by UserExistsOnThisDevice.
        /// </summary>
        private List<KeyValuePair<string, string>> m_allUsersAsList = new List<KeyValuePair<string, string>>();

        // Management variables
        private volatile int m_modificationCount;
        /// <summary>
        /// Capped at MAX_MISSING by CheckKeepAliveAndRefreshTimerDevice and reset to zero by
        /// ClearMissingTrigger.
        /// </summary>
        private volatile int m_missingCount;
        /// <summary>
        /// Starts at construction time, so the first poll happens once m_firstDeviceRefreshInterval
        /// has elapsed after the object was created.
        /// </summary>
        private DateTime m_lastDeviceRefreshTime = DateTime.UtcNow;
        private bool m_deviceRefreshEnabled = true;
        private DeviceSettingsTreeNode m_settings;

        //Time settings
        private string m_ntpServer = "0.0.0.0";
        private DaylightSavingsTimeInfo m_dstInfo = new DaylightSavingsTimeInfo();

        /// <summary>
        /// One bit per AutoDetect.DetectionMethod value, indexed by its integer value; any method
        /// that SetDetectionProtocol or GetDetectionProtocol does not reject must therefore have a
        /// value from 0 to 2, or BitArray throws ArgumentOutOfRangeException.
        /// </summary>
        private readonly BitArray m_detectionMethod = new BitArray(3);

        private bool m_isDisposed;
        /// <summary>
        /// When false, RaiseDeviceChanged only counts changes; it is volatile and is also written
        /// under the lock.
        /// </summary>
        private volatile bool m_enableDeviceChanged = true;
        private readonly object m_lockObj = new object();
        

        #endregion

        #region Events

        public event EventHandler<EventArgs> DeviceChanged;
        public event EventHandler<BasicSettingsEventArgs> BasicSettingsUpdated;
        public event EventHandler<BasicSettingsEventArgs> SettingsUpdated;
        public event EventHandler<ErrorEventArgs> FillTreeCompleted;

        #endregion

        #region Properties
        /// <summary>
        /// Should not be set from the back end 
        /// </summary>
        public TaskScheduler GuiTaskScheduler { private get; set; }

        public IPAddress IPAddress 
        { 
            get { lock (m_lockObj) { return m_ipAddress; } }

            set
            {
                lock (m_lockObj)
                {
                    // Compared with Equals, so a new instance holding the same address is ignored.
                    // On a real change the IP error check runs and the subnet address is
                    // recomputed from the new address and the current mask, with the helper's
                    // "Invalid subnet" result replaced by the localized text.
                    if (value != null && !m_ipAddress.Equals(value))
                    {
                        m_ipAddress = value;
                        UpdateIPError();
                        if (m_subnetMask != null)
                        {
                            m_subnetAddress = SubnetLogic.GetSubnetAddress(m_ipAddress, m_subnetMask);
                            if (m_subnetAddress == "Invalid subnet")
                            {
                                ResourceManager rm = new ResourceManager("DordaNex.LocalizationStrings", Assembly.GetExecutingAssembly());
                                m_subnetAddress = rm.GetString("Invalid Subnet");
                            }
                        }
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        public string OemHttpApiInterface
        {
            get { return m_stateMachine.OemHttpApiInterface; }
        }

        public bool HasSupportedObnenexFirmware
        {
            get
            {
                var hasValidFirmware = false;

                try
                {
                    var majorVersion = 0;

                    // Only the part before the first dot counts: "4.12.1" gives 4, which passes
                    // when the device type is DEVICE_TYPE_OBNENEX, and "3.9" gives 3 and fails. An
                    // empty version splits into one empty string, Convert.ToInt32 throws
                    // FormatException, and the catch leaves the result false.
                    var versionStrings = m_firmwareVersion.Split('.');
                    if (versionStrings.Length > 0)
                    {
                        majorVersion = Convert.ToInt32(versionStrings[0]);

                        hasValidFirmware = (majorVersion >= 4) && (m_deviceType == ArcsDeviceType.DEVICE_TYPE_OBNENEX);
                    }
                }
                catch (FormatException)
                {
                }

                return hasValidFirmware;
            }
        }

        public string UserName
        {
            get { lock (m_lockObj) { return m_userName; } }
            set { lock (m_lockObj) { m_userName = value; } }
        }

        public string Password
        {
            get { lock (m_lockObj) { return m_password; } }
            set { lock (m_lockObj) { m_password = value; } }
        }

        public string DeviceName
        {
            get { lock (m_lockObj) { return m_deviceName; } }

            set
            {
                lock (m_lockObj)
                {
                    // Null never replaces a value, so a reply that leaves a field out keeps the
                    // last known one; only a real change raises DeviceChanged.
                    if (value != null && m_deviceName != value)
                    {
                        m_deviceName = value;
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        public IPAddress LocalInterfaceAddress
        {
            set
            {
                lock (m_lockObj)
                {
                    // Compared by reference, so assigning an equal address in a new IPAddress
                    // instance still counts as a change, reruns UpdateIPError and raises
                    // DeviceChanged; the mask, SubnetMask and Gateway setters follow the same
                    // rule.
                    if (value != null && !ReferenceEquals(m_localInterfaceAddress, value))
                    {
                        m_localInterfaceAddress = value;
                        UpdateIPError();
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Becomes true once a mask comes from the constructor or the SubnetMask setter; it stays
        /// false while the mask is the IPAddress.Any default.
        /// </summary>
        public bool SubnetMaskValid
        {
            get { return m_subnetMaskValid; }
        }

        public bool GatewayValid
        {
            get { return m_gatewayValid; }
        }

        public IPAddress LocalInterfaceMask
        {
            set
            {
                lock (m_lockObj)
                {
                    if (value != null && !ReferenceEquals(m_localInterfaceMask, value))
                    {
                        m_localInterfaceMask = value;
                        UpdateIPError();
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        public IPAddress SubnetMask
        {
            get { lock (m_lockObj) { return m_subnetMask; } }

            set
            {
                lock (m_lockObj)
                {
                    if (value != null && !ReferenceEquals(m_subnetMask, value))
                    {
                        m_subnetMask = value;
                        UpdateIPError();
                        // m_ipAddress is never null after construction, because the constructor
                        // replaces null with IPAddress.Any and the setter rejects null, so this
                        // branch always runs and the mask is marked valid.
                        if (m_ipAddress != null)
                        {
                            m_subnetAddress = SubnetLogic.GetSubnetAddress(m_ipAddress, m_subnetMask);
                            if (m_subnetAddress == "Invalid subnet")
                            {
                                ResourceManager rm = new ResourceManager("DordaNex.LocalizationStrings", Assembly.GetExecutingAssembly());
                                m_subnetAddress = rm.GetString("Invalid Subnet");
                            }
                            m_subnetMaskValid = true;
                        }
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        public IPAddress Gateway
        {
            get { lock (m_lockObj) { return m_gateway; } }

            set
            {
                lock (m_lockObj)
                {
                    if (value != null && !ReferenceEquals(m_gateway, value))
                    {
                        m_gateway = value;
                        // Any non-null assignment marks the gateway valid, including
                        // IPAddress.Any.
                        m_gatewayValid = true;
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        public string Brand
        {
            get { lock (m_lockObj) { return m_brand; } }

            set
            {
                lock (m_lockObj)
                {
                    if (value != null && m_brand != value)
                    {
                        m_brand = value;
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        /// <summary>
        /// The order of the members fixes each flag's bit index in m_deviceStatus.
        /// </summary>
        public enum statusBits
        {
            OK = 0, INVALID_CREDENTIALS, ALARM, NEW, MISSING, IPERROR, NEVER_HAD_COMMS, DETECTED_SINCE_REFRESH, DEVICE_STATUS_COUNT
        }

        /// <summary>
        /// Set true in the constructor; nothing else in this class assigns it.
        /// </summary>
        public bool Status_OK
        {
            get { lock (m_lockObj) { return m_deviceStatus.Get((int)statusBits.OK); } }

            set
            {
                if (m_deviceStatus.Get((int)statusBits.OK) != value)
                {
                    m_deviceStatus.Set((int)statusBits.OK, value);
                    RaiseDeviceChanged();
                }
            }
        }

        public bool Status_invalidCredentials
        {
            get { lock (m_lockObj) { return m_deviceStatus.Get((int)statusBits.INVALID_CREDENTIALS); } }

            set
            {
                lock (m_lockObj)
                {
                    // Each status setter raises DeviceChanged only when the bit actually flips, so
                    // callbacks can assign the same value on every poll without sending an event
                    // each time.
                    if (m_deviceStatus.Get((int)statusBits.INVALID_CREDENTIALS) != value)
                    {
                        m_deviceStatus.Set((int)statusBits.INVALID_CREDENTIALS, value);
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        public bool Status_alarm
        {
            get { lock (m_lockObj) { return m_deviceStatus.Get((int)statusBits.ALARM); } }

            set
            {
                lock (m_lockObj)
                {
                    if (m_deviceStatus.Get((int)statusBits.ALARM) != value)
                    {
                        m_deviceStatus.Set((int)statusBits.ALARM, value);
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        public bool Status_new
        {
            get { lock (m_lockObj) { return m_deviceStatus.Get((int)statusBits.NEW); } }

            set
            {
                lock (m_lockObj)
                {
                    if (m_deviceStatus.Get((int)statusBits.NEW) != value)
                    {
                        m_deviceStatus.Set((int)statusBits.NEW, value);
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        public bool Status_detectedSinceRefresh
        {
            get { lock (m_lockObj) { return m_deviceStatus.Get((int)statusBits.DETECTED_SINCE_REFRESH); } }

            set
            {
                lock (m_lockObj)
                {
                    if (m_deviceStatus.Get((int)statusBits.DETECTED_SINCE_REFRESH) != value)
                    {
                        m_deviceStatus.Set((int)statusBits.DETECTED_SINCE_REFRESH, value);
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Set by CheckKeepAliveAndRefreshTimerDevice after MAX_MISSING polls and cleared by
        /// ClearMissingTrigger when a reply shows the device answered.
        /// </summary>
        public bool Status_missing
        {
            get { lock (m_lockObj) { return m_deviceStatus.Get((int)statusBits.MISSING); } }

            set
            {
                lock (m_lockObj)
                {
                    if (m_deviceStatus.Get((int)statusBits.MISSING) != value)
                    {
                        m_deviceStatus.Set((int)statusBits.MISSING, value);
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Set by UpdateIPError from the subnet check and cleared by any callback whose error shows
        /// the device answered.
        /// </summary>
        public bool Status_ipError
        {
            get { lock (m_lockObj) { return m_deviceStatus.Get((int)statusBits.IPERROR); } }

            set
            {
                lock (m_lockObj)
                {
                    if (m_deviceStatus.Get((int)statusBits.IPERROR) != value)
                    {
                        m_deviceStatus.Set((int)statusBits.IPERROR, value);
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        public bool OEMHttpApiFound { get { lock (m_lockObj) { return m_stateMachine.OEMHttpApiDetermined; } } }

        public string DeviceModel
        {
            get { lock (m_lockObj) { return m_deviceModel; } }

            set
            {
                lock (m_lockObj)
                {
                    if (value != null && m_deviceModel != value)
                    {
                        m_deviceModel = value;
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        public string FirmwareVersion
        {
            get { lock (m_lockObj) { return m_firmwareVersion; } }

            set
            {
                lock (m_lockObj)
                {
                    if (value != null && m_firmwareVersion != value)
                    {
                        m_firmwareVersion = value;
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Read-only: it keeps the constructor argument, and no reply handler here updates it.
        /// </summary>
        public string SerialNumber { get { lock (m_lockObj) { return m_serialNumber; } } }

        public string SlotPosition 
        { 
            get { lock (m_lockObj) { return m_slotPosition; } }

            set
            {
                lock (m_lockObj)
                {
                    if (value != null && m_slotPosition != value)
                    {
                        m_slotPosition = value;
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        public string AllUsers
        {
            get { lock (m_lockObj) { return m_allUsers; } }
            set
            {
                lock (m_lockObj)
                {
                    if (value != null && m_allUsers != value)
                    {
                        m_allUsers = value;
                        // Reparsed before the event, so DeviceChanged handlers already see the new
                        // list.
                        SplitAllUsersStringIntoListOfUsernamePlusRolePairs();

                        RaiseDeviceChanged();
                    }
                }
            }
        }

        private void SplitAllUsersStringIntoListOfUsernamePlusRolePairs()
        {
            m_allUsersAsList.Clear();

            // Without the prefix the list stays empty, and UserExistsOnThisDevice then returns
            // false for any name.
            if (HasSupportForChangingCredentialsUsingObnenexMAPI())
            {
                // Example: "[],[admin,Administrator,1]" loses its "[]," prefix and splits on '['
                // into "" and "admin,Administrator,1]"; the second piece has three comma fields
                // and yields the pair ("admin", "Administrator").
                var secondarySeparatedString = m_allUsers.Substring(s_mapiArrayIdentifier.Length).Split('[');
                foreach (var substring in secondarySeparatedString)
                {
                    var separatedStrings = substring.Split(',');
                    // Pieces with fewer than three comma fields, such as the empty piece before
                    // the first '[', are skipped; only the first two fields are kept.
                    if (separatedStrings.Length >= 3)
                    {
                        var username = separatedStrings[0];
                        var userRole = separatedStrings[1];
                        m_allUsersAsList.Add(new KeyValuePair<string, string>(username, userRole));
                    }
                }
            }
        }

        public bool UserExistsOnThisDevice(string userName, out string userRole)
        {
            userRole = "";
            lock (m_lockObj)
            {
                // Scans every entry without stopping, so with duplicate names the last role wins;
                // a matching user whose role is empty still yields false, because the result tests
                // the role's length.
                foreach (KeyValuePair<string, string> user in m_allUsersAsList)
                {
                    if (user.Key == userName)
                    {
                        userRole = user.Value;
                    }
                }
            }
            return userRole.Length > 0;
        }

        public bool HasSupportForChangingCredentialsUsingObnenexMAPI()
        {
            // m_allUsers is never null, since its field starts empty and the AllUsers setter
            // rejects null.
            return m_allUsers.Length > 0 && m_allUsers.StartsWith(s_mapiArrayIdentifier);
        }

        public string SubnetAddress { get { lock (m_lockObj) { return m_subnetAddress; } } }

        public string MACAddress 
        { 
            get { lock (m_lockObj) { return m_MACAddress; } }

            set
            {
                lock (m_lockObj)
                {
                    if (value != null && m_MACAddress != value)
                    {
                        m_MACAddress = value;
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        public string OEMProject 
        { 
            get { lock (m_lockObj) { return m_OEMProject; } }

            set
            {
                lock (m_lockObj)
                {
                    if (value != null && m_OEMProject != value)
                    {
                        m_OEMProject = value;
                        RaiseDeviceChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Becomes null after Dispose.
        /// </summary>
        public DeviceSettingsTreeNode DeviceSettings { get { return m_settings; } }
        
        public ArcsDeviceType DeviceType { get { lock (m_lockObj) { return m_deviceType; } } }

        public string NTPServer 
        { 
            get { lock (m_lockObj) { return m_ntpServer; } }

            set
            {
                lock (m_lockObj)
                {
                    // The time, DHCP and port setters store the value without comparing it and
                    // raise no DeviceChanged.
                    if (value != null) { m_ntpServer = value; }
                }
            }
        }

        public TimeSpan TimeZoneGmtOffset
        {
            get { lock (m_lockObj) { return m_timeZoneGmtOffset; } }

            set
            {
                lock (m_lockObj)
                {
                    m_timeZoneGmtOffset = value;
                }
            }
        }

        public bool NTPOn 
        { 
            get { lock (m_lockObj) { return m_ntpOn; } } 
            
            set 
            { 
                lock (m_lockObj) 
                { 
                    m_ntpOn = value; 
                } 
            } 
        }

        /// <summary>
        /// Auto-property outside the lock, unlike the other time settings.
        /// </summary>
        public int NTPPollPeriod { get; set; }

        public bool DHCPOn 
        { 
            get { lock (m_lockObj) { return m_dhcpOn; } }

            set
            {
                lock (m_lockObj)
                {
                    m_dhcpOn = value;
                }
            }
        }

        public DaylightSavingsTimeInfo DstInfo
        {
            get { lock (m_lockObj) { return m_dstInfo; } }

            set
            {
                lock (m_lockObj)
                {
                    m_dstInfo = value;
                }
            }
        }

        public ushort HttpPort
        {
            get { lock (m_lockObj) { return m_httpPort; } }
            set { lock (m_lockObj) { m_httpPort = value; } }
        }

        public ushort Port
        {
            get { lock (m_lockObj) { return m_port; } }
            set { lock (m_lockObj) { m_port = value; } }
        }        

        #endregion

        #region Constructors

        public Device(IPAddress ipAddress, string deviceName, IPAddress subnetMask, IPAddress gateway, string brand, string deviceModel, string firmwareVersion, string serialNumber, string slotPosition, string MACAddress, string OEMProject, ArcsDeviceType deviceType, string username, string password,
            AutoDetect.DetectionMethod method, IPAddress LocalAddress, IPAddress LocalMask)
        {
            // Example: a draw of 8000 gives a first interval of 8 seconds and a running interval
            // of 170 + 8 = 178 seconds, so devices created together poll at different offsets both
            // at first and later.
            int delayMilliseconds = s_randomGenerator.Next((int)DeviceRefreshIntervalMin.TotalMilliseconds, (int)DeviceRefreshIntervalMax.TotalMilliseconds);
            m_firstDeviceRefreshInterval = TimeSpan.FromMilliseconds(delayMilliseconds);
            m_runningDeviceRefreshInterval = RunningDeviceRefreshInterval + m_firstDeviceRefreshInterval;
            m_deviceRefreshInterval = m_firstDeviceRefreshInterval;

            lock (m_lockObj)
            {
                m_eventRaiser = new EventRaiser(this);
                // Null arguments become IPAddress.Any or empty strings, so the later Equals,
                // Split, StartsWith and Length calls in this class have non-null values to work
                // on.
                m_ipAddress = ipAddress ?? IPAddress.Any;
                m_localInterfaceAddress = LocalAddress ?? IPAddress.Any;
                m_localInterfaceMask = LocalMask ?? IPAddress.Any;

                m_MACAddress = MACAddress ?? String.Empty;
                m_deviceName = deviceName ?? String.Empty;
                m_brand = brand ?? String.Empty;
                m_deviceModel = deviceModel ?? String.Empty;
                m_firmwareVersion = firmwareVersion ?? String.Empty;
                m_serialNumber = serialNumber ?? String.Empty;
                m_slotPosition = slotPosition ?? String.Empty;
                m_OEMProject = OEMProject ?? String.Empty;

                // A null mask or gateway leaves the field at IPAddress.Any and its Valid flag
                // false.
                if (subnetMask != null)
                {
                    m_subnetMask = subnetMask;
                    m_subnetMaskValid = true;
                }
                if (gateway != null)
                {
                    m_gateway = gateway;
                    m_gatewayValid = true;
                }

                m_deviceStatus.SetAll(false);

                // Computed from the raw arguments, so a null address or mask gives the localized
                // unknown-subnet text rather than a subnet of IPAddress.Any.
                if (ipAddress != null && subnetMask != null)
                {
                    m_subnetAddress = SubnetLogic.GetSubnetAddress(ipAddress, subnetMask);
                    if (m_subnetAddress == "Invalid subnet")
                    {
                        ResourceManager rm = new ResourceManager("DordaNex.LocalizationStrings", Assembly.GetExecutingAssembly());
                        m_subnetAddress = rm.GetString("Invalid Subnet");
                    }
                }
                else
                {
                    ResourceManager rm = new ResourceManager("DordaNex.LocalizationStrings", Assembly.GetExecutingAssembly());
                    m_subnetAddress = rm.GetString("Unknown Subnet");
                }

                // These setters run under the lock and raise DeviceChanged through m_eventRaiser,
                // which is why it was created first; no handler can be subscribed yet.
                Status_new = true;
                Status_OK = true;
                m_deviceType = deviceType;

                m_stateMachine = new OemHttpApiStateMachine(m_deviceType);
                m_userName = "";
                m_password = "";

                // Credentials are taken only as a pair: if either is null, SetDefaultPassword sees
                // the empty user name assigned just above and fills in its fixed defaults.
                if (username == null || password == null)
                {
                    SetDefaultPassword();
                }
                else
                {
                    m_userName = username;
                    m_password = password;
                }
                SetDetectionProtocol(method);
            }

            // Created after the locked block; FillTree later checks whether this tree is Empty to
            // decide whether capabilities must be fetched first.
            m_settings = new DeviceSettingsTreeNode();
            Status_detectedSinceRefresh = true;
            // Has no effect until the local interface address and mask are known, because
            // UpdateIPError skips the check while any of the four addresses is IPAddress.Any.
            UpdateIPError();
            // The first basic-settings request is sent from the constructor itself, before the
            // caller has had a chance to subscribe to any event.
            GetHTTPBasicVars();
        }

        ~Device()
        {
            // Runs the same cleanup as Dispose when the object was never disposed.
            Dispose(false);
        }
        #endregion

        #region Public Methods

        /// <summary>
        ///     Locks the Devicemanager state machine to the oemHTTPApi protocol.
        ///     This is used where we want only to show the Hikvision specific settings when
        ///     a hikvision is discovered.
        /// </summary>
        /// <param name="protocolType">The Protocol we want to lock</param>
        public void LockToOEMProtocol(string protocolType)
        {
            m_stateMachine.SetOEMHttpApiState(protocolType);
        }

        public void beginUpdate()
        {
            lock (m_lockObj)
            {
                // The flag is a single bool, not a nesting count: any endUpdate, including the one
                // inside ClearMissingTrigger, turns events back on.
                m_enableDeviceChanged = false;
            }
        }
        
        public void endUpdate()
        {
            lock (m_lockObj)
            {
                m_enableDeviceChanged = true;
            }

            // Always raises one DeviceChanged, even when nothing changed in between, and it covers
            // every change counted while events were held back.
            RaiseDeviceChanged();
        }

        public void ClearMissingTrigger()
        {
            lock (m_lockObj)
            {
                // Wrapping the reset in beginUpdate and endUpdate turns the counter reset and the
                // status change into one DeviceChanged.
                beginUpdate();
                m_missingCount = 0;
                Status_missing = false;
                endUpdate();
            }
        }

        public void SetDetectionProtocol(AutoDetect.DetectionMethod method)
        {
            lock (m_lockObj)
            {
                // UNKNOWN, MAX and SADP are never recorded, and a method that is already recorded
                // raises no event.
                if (AutoDetect.DetectionMethod.UNKNOWN == method ||
                    AutoDetect.DetectionMethod.MAX == method || method == AutoDetect.DetectionMethod.SADP)
                {
                    return;
                }

                if (m_detectionMethod.Get((int)method) == false)
                {
                    m_detectionMethod.Set((int)method, true);
                    RaiseDeviceChanged();
                }
            }
        }

        public void ResetforRefresh()
        {
            lock (m_lockObj)
            {
                // Clears the detected flag so that the next successful reply sets it again, and
                // restores the short first interval so that poll comes sooner than the running
                // interval.
                Status_detectedSinceRefresh = false;
                m_deviceRefreshInterval = m_firstDeviceRefreshInterval;
            }
        }

        public bool UpdateTreeSetting(string TreeKey, string Setting)
        {
            return m_settings.UpdateLeafSetting(TreeKey, Setting);
        }

        public bool GetDetectionProtocol(AutoDetect.DetectionMethod method)
        {
            // SADP is not filtered here, but SetDetectionProtocol never stores it, so querying it
            // returns false.
            if (AutoDetect.DetectionMethod.UNKNOWN == method ||
                AutoDetect.DetectionMethod.MAX == method)
            {
                return false;
            }

            lock (m_lockObj)
            {
                return m_detectionMethod.Get((int)method);
            }
        }

        public void FillTree(Dictionary<string, string> bcFdTemplate)
        {
            // An empty tree needs its capabilities first. DEVICE_TYPE_OBNENEX fetches them from the
            // device, and DEVICE_TYPE_OEM takes them from the template. Any other type, or an
            // empty template, sends no request, and FillTreeCompleted is not raised.
            if (m_settings.WhatAmI == DeviceSettingsTreeNode.NodeType.Empty)
            {
                if (DeviceType == ArcsDeviceType.DEVICE_TYPE_OBNENEX)
                {
                    ObnenexHttpApiParameter param = new ObnenexHttpApiParameter(null);
                    param.RequestCompleted += ObnenexCapabilitiesTreeCompleted;
                    param.getCapabilities(this);
                }
                else if (DeviceType == ArcsDeviceType.DEVICE_TYPE_OEM && bcFdTemplate.Count > 0)
                {
                    m_settings.FillTreeCapabilities(bcFdTemplate);
                    FillTreeSettings();
                }
            }
            else
            {
                FillTreeSettings();
            }
        }

        public void FillTreeSettings()
        {
            // Uses the request class that matches the device type; the reply comes back through
            // SettingsDataTreeCompleted, which raises FillTreeCompleted whatever the outcome.
            HttpApiParameter param = GetHttpApi();
            param.RequestCompleted += SettingsDataTreeCompleted;
            param.GetAllSettings(this);
        }

        public void UpdateUserPassword(string inUsername, string inPassword)
        {
            UserName = inUsername;
            Password = inPassword;
            // The flag is cleared in advance; the basic-settings reply sets it again if the new
            // credentials are rejected with UNAUTHORIZED.
            Status_invalidCredentials = false;
            GetHTTPBasicVars();
        }

        /// <summary>
        /// This method is used to update only the basic device information.
        /// It is used when making changes to the device settings from a Obnenex device
        /// Most of the settings for a Obnenex device are stored in a XML which currently found to be causing UI block during execution.
        /// This new method will not update the XML and thereby resolves the UI Blocking issue
        /// </summary>
        public void UpdateDeviceInformation()
        {
            GetHTTPBasicVars();
        }

        public void EnableDeviceRefresh()
        {
            m_deviceRefreshEnabled = true;
            // Only shortens the interval; m_lastDeviceRefreshTime is kept, so the next poll runs
            // once the first interval has passed since the last refresh.
            m_deviceRefreshInterval = m_firstDeviceRefreshInterval;
        }

        public void DisableDeviceRefresh()
        {
            // ShouldUpdateDeviceInfo still advances its timestamp while refresh is disabled, but
            // it returns false, so no request is sent.
            this.m_deviceRefreshEnabled = false;
        }

        public void CheckKeepAliveAndRefreshTimerDevice()
        {
            if (ShouldUpdateDeviceInfo() == false)
            {
                return;
            }

            lock (m_lockObj)
            {
                beginUpdate();
                // Devices with a known HTTP API are polled every running interval, about three
                // minutes, and others every 10 seconds; the new interval takes effect from the
                // next check.
                if ((DeviceType == ArcsDeviceType.DEVICE_TYPE_OBNENEX) || (OEMHttpApiFound))
                {
                    m_deviceRefreshInterval = m_runningDeviceRefreshInterval;
                }
                else
                {
                    m_deviceRefreshInterval = DefaultDeviceRefreshInterval;
                }

                // Capped at MAX_MISSING, so the counter stops growing while the device stays
                // silent; the reply to the request sent below resets it to zero through
                // ClearMissingTrigger. Two polls with no clearing reply take it from 0 to 1 to 2
                // and mark the device missing on the second.
                if (m_missingCount < MAX_MISSING)
                {
                    m_missingCount++;
                }
                if (m_missingCount >= MAX_MISSING)
                {
                    Status_missing = true;
                }

                // Sent each time the interval passes, even when the device is already missing, so
                // a device that answers again is recovered by the reply handler.
                GetHTTPBasicVars();
            }

            // Runs after the lock is released and raises one DeviceChanged covering the interval
            // and status changes.
            endUpdate();
        }
        #endregion

        #region private Method

        #region Update Lazy Initialise Methods

        public void Dispose()
        {
            // Calling it twice is harmless, because the second call finds m_isDisposed already
            // set.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// DEVICE_TYPE_OEM and the other OEM type each get their own request class. Every other
        /// type, including unknown ones, falls back to the Obnenex request.
        /// </summary>
        public HttpApiParameter GetHttpApi()
        {
            if (DeviceType == ArcsDeviceType.DEVICE_TYPE_OEM)
            {
                return new OemHttpApiParameter();
            }
            if (DeviceType == ArcsDeviceType.DEVICE_TYPE_HIKVISION)
            {
                return new OemHikvisionHttpApiParameter();
            }
            return new ObnenexHttpApiParameter(null);
        }

        /// <summary>
        /// This raises the device event on the GUI thread.
        /// </summary>
        protected virtual void RaiseDeviceChanged()
        {
            lock (m_lockObj)
            {
                // While events are held back, each call only increments the counter; the next
                // enabled call sends one event and resets it, so a burst of setter calls between
                // beginUpdate and endUpdate produces a single DeviceChanged.
                m_modificationCount++;

                if (m_enableDeviceChanged && m_modificationCount > 0)
                {
                    m_modificationCount = 0;
                    m_eventRaiser.RaiseEventOnGuiThread(DeviceChanged, new EventArgs());
                }
            }
        }

        protected virtual void RaiseFillTreeCompleted(ErrorCode err)
        {
            lock (m_lockObj)
            {
                m_eventRaiser.RaiseEventOnGuiThread(FillTreeCompleted, new ErrorEventArgs() { Error = err });
            }
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (!m_isDisposed)
            {
                // The finalizer and Dispose both reach this point, and the argument does not
                // change what is done; refresh is disabled and the tree is cleared and released.
                DisableDeviceRefresh();

                if (m_settings != null)
                {
                    m_settings.ClearTree();
                    m_settings = null;
                }

                m_isDisposed = true;
            }
        }

        private void UpdateIPError()
        {
            IPAddress anyAddress = IPAddress.Any;
            
            // If any of the four addresses is still IPAddress.Any, no check is made and
            // Status_ipError keeps its current value.
            if (!m_localInterfaceAddress.Equals(anyAddress) 
                && !m_localInterfaceMask.Equals(anyAddress) 
                && !this.IPAddress.Equals(anyAddress)
                && !this.SubnetMask.Equals(anyAddress))
            {
                bool inSubnet = Obnenex.SA.ArcsDriver.Common.IPAddressHelper.IsIPInNetwork(m_localInterfaceAddress, m_localInterfaceMask, this.IPAddress, this.SubnetMask);

                // The IP error flag is set exactly when IsIPInNetwork returns false for the device
                // address and mask against the local interface address and mask.
                Status_ipError = (inSubnet == false);
            }
        }

        private void GetHTTPBasicVars()
        {
            lock (m_lockObj)
            {
                // Each call creates a new request object; BasicSettingsReceived unsubscribes
                // itself from that sender after handling its reply.
                var param = GetHttpApi();
                param.RequestCompleted += BasicSettingsReceived;
                param.GetBasicSettings(this);
            }
        }

        private void GetExtendedSettings()
        {
            lock (m_lockObj)
            {
                // Only DEVICE_TYPE_OBNENEX devices get an extended request, and it is the one
                // request here created with GuiTaskScheduler instead of null.
                if (DeviceType == ArcsDeviceType.DEVICE_TYPE_OBNENEX)
                {
                    ObnenexHttpApiParameter param = new ObnenexHttpApiParameter(GuiTaskScheduler);
                    param.RequestCompleted += ExtendedSettingsReceived;
                    param.GetExtendedSettings(this);
                }
            }
        }

        private void ObnenexCapabilitiesTreeCompleted(HttpApiParameter sender)
        {
            var sw = new Stopwatch();

            sw.Start();

            if (HttpApiParameter.OpType.CAPABILITIESGET == sender.RequestType)
            {
                lock (m_lockObj)
                {
                    // Any error other than these three means the device answered, so the IP error
                    // is cleared; SERVICE_UNAVAILABLE still counts as an answer for the IP check
                    // but does not reset the missing counter. The other handlers begin with the
                    // same check.
                    if ((sender.Error != ErrorCode.NOT_REACHABLE) && (sender.Error != ErrorCode.NOT_IMPLEMENTED) && (sender.Error != ErrorCode.INCOMPATIBLE_DEVICE))
                    {
                        Status_ipError = false;

                        if (sender.Error != ErrorCode.SERVICE_UNAVAILABLE)
                        {
                            ClearMissingTrigger();
                        }
                    }

                    // On success the tree receives its capabilities and the all-settings request
                    // follows, and that request's handler raises FillTreeCompleted; every failure
                    // ends the fill here with its error.
                    switch (sender.Error)
                    {
                        case ErrorCode.OK:
                            m_settings.FillTreeCapabilities(sender.Vars);
                            FillTreeSettings();
                            break;
                        case ErrorCode.UNAUTHORIZED:
                            Status_invalidCredentials = true;
                            RaiseFillTreeCompleted(sender.Error);
                            break;
                        default:
                            RaiseFillTreeCompleted(sender.Error);
                            break;
                    }
                }

            }

            sw.Stop();
            // Detached even when the request type did not match, so a later completion from the
            // same object no longer reaches this handler.
            sender.RequestCompleted -= ObnenexCapabilitiesTreeCompleted;
        }

        private void SettingsDataTreeCompleted(HttpApiParameter sender)
        {
            var sw = new Stopwatch();

            sw.Start();

            if (HttpApiParameter.OpType.ALLSETTINGSGET == sender.RequestType)
            {
                lock (m_lockObj)
                {
                    if ((sender.Error != ErrorCode.NOT_REACHABLE) && (sender.Error != ErrorCode.NOT_IMPLEMENTED) && (sender.Error != ErrorCode.INCOMPATIBLE_DEVICE))
                    {
                        Status_ipError = false;

                        if (sender.Error != ErrorCode.SERVICE_UNAVAILABLE)
                        {
                            ClearMissingTrigger();
                        }
                    }

                    switch (sender.Error)
                    {
                        case ErrorCode.OK:
                            // An OK reply that carries no data is reported as NOT_IMPLEMENTED by
                            // changing the sender's error before the event below.
                            if (sender.Vars != null)
                            {
                                m_settings.FillTreeSettings(sender.Vars);
                            }
                            else
                            {
                                sender.Error = ErrorCode.NOT_IMPLEMENTED;
                            }
                            break;
                        case ErrorCode.UNAUTHORIZED:
                            Status_invalidCredentials = true;
                            break;
                    }

                    // Raised for every outcome of the all-settings request, including UNAUTHORIZED
                    // after the invalid-credentials flag has been set.
                    this.RaiseFillTreeCompleted(sender.Error); 
                }

                sw.Stop();
            }

            sender.RequestCompleted -= SettingsDataTreeCompleted;
        }

        private void SetDefaultPassword()
        {
            lock (m_lockObj)
            {
                // Defaults are filled in only when no user name is set, so existing credentials
                // are not overwritten, and the password is only replaced together with the name.
                if (m_userName == "")
                {
                    m_userName = "Admin";
                    m_password = "1234";
                }
            }
        }

        private void BasicSettingsReceived(HttpApiParameter sender)
        {
            // Stays true except for an OK reply from a DEVICE_TYPE_OBNENEX device, whose
            // SettingsUpdated comes later from ExtendedSettingsReceived.
            bool raiseSettingsUpdated = true;

            if (HttpApiParameter.OpType.BASICSETTINGSGET == sender.RequestType)
            {
                lock (m_lockObj)
                {
                    if ((sender.Error != ErrorCode.NOT_REACHABLE) && (sender.Error != ErrorCode.NOT_IMPLEMENTED) && (sender.Error != ErrorCode.INCOMPATIBLE_DEVICE))
                    {
                        Status_ipError = false;

                        if (sender.Error != ErrorCode.SERVICE_UNAVAILABLE)
                        {
                            ClearMissingTrigger();
                        }
                    }

                    switch (sender.Error)
                    {
                        case ErrorCode.OK:
                            Status_alarm = false;
                            Status_invalidCredentials = false;
                            Status_detectedSinceRefresh = true;

                            DeviceName = sender.UnitName;
                            MACAddress = sender.MAC;
                            // Gateway and SubnetMask go through their setters, so UpdateIPError
                            // and the subnet address are recomputed from the values in the reply.
                            Gateway = sender.NewGateway;
                            SubnetMask = sender.NewSubnetMask;
                            Brand = sender.CompanyName;
                            DeviceModel = sender.ModelName;
                            FirmwareVersion = sender.FirmwareVersion;
                            DHCPOn = sender.DHCPOn;

                            if (DeviceType == ArcsDeviceType.DEVICE_TYPE_OBNENEX)
                            {
                                // For Obnenex devices the time, slot and user values come from the
                                // extended request. SettingsUpdated is therefore left to
                                // ExtendedSettingsReceived and is not raised here.
                                raiseSettingsUpdated = false;
                                GetExtendedSettings();
                            }
                            else
                            {
                                // A successful reply from a device of any other type feeds true to
                                // the OEM protocol state machine, whose result backs
                                // OEMHttpApiFound; the time and NTP values come straight from this
                                // reply.
                                m_stateMachine.OEMProtocolStateMachine(true);

                                NTPOn = sender.NTPOn;
                                NTPServer = sender.NTPServer;
                                NTPPollPeriod = sender.NTPPollPeriod;
                                TimeZoneGmtOffset = sender.TimeZoneGmtOffset;
                                DstInfo = sender.DstInfo;
                            }
                            break;
                        case ErrorCode.SERVICE_UNAVAILABLE:
                            // The device answered but cannot serve: the alarm is set and it still
                            // counts as detected, yet the missing counter was not cleared by the
                            // check above.
                            Status_alarm = true;
                            m_stateMachine.OEMProtocolStateMachine(false);
                            Status_detectedSinceRefresh = true;
                            break;
                        case ErrorCode.UNAUTHORIZED:
                            m_stateMachine.OEMProtocolStateMachine(false);
                            Status_invalidCredentials = true;
                            Status_detectedSinceRefresh = true;
                            Status_alarm = false;
                            break;
                    }
                }
                // Raised outside the lock for every basic-settings reply, whatever its error,
                // including NOT_REACHABLE.
                m_eventRaiser.RaiseEventOnGuiThread(BasicSettingsUpdated, new BasicSettingsEventArgs(this));
                if (raiseSettingsUpdated)
                {
                    m_eventRaiser.RaiseEventOnGuiThread(SettingsUpdated, new BasicSettingsEventArgs(this));
                }

            }
            sender.RequestCompleted -= BasicSettingsReceived;
        }

        private void ExtendedSettingsReceived(HttpApiParameter sender)
        {
            if (HttpApiParameter.OpType.EXTENDEDSETTINGSGET == sender.RequestType)
            {
                lock (m_lockObj)
                {
                    if ((sender.Error != ErrorCode.NOT_REACHABLE) && (sender.Error != ErrorCode.NOT_IMPLEMENTED) && (sender.Error != ErrorCode.INCOMPATIBLE_DEVICE))
                    {
                        Status_ipError = false;

                        if (sender.Error != ErrorCode.SERVICE_UNAVAILABLE)
                        {
                            ClearMissingTrigger();
                        }
                    }

                    switch (sender.Error)
                    {
                        case ErrorCode.OK:
                            // Here the alarm follows the device's own report, whereas the basic
                            // reply only clears it, or sets it on SERVICE_UNAVAILABLE.
                            Status_alarm = sender.HasAlarm;
                            SlotPosition = sender.SlotNumber;
                            DstInfo = sender.DstInfo;
                            NTPOn = sender.NTPOn;
                            NTPServer = sender.NTPServer;
                            NTPPollPeriod = sender.NTPPollPeriod;
                            TimeZoneGmtOffset = sender.TimeZoneGmtOffset;
                            // Assigning AllUsers reparses the user list before DeviceChanged is
                            // raised.
                            AllUsers = sender.AllUsers;
                            Status_detectedSinceRefresh = true;
                            break;
                        case ErrorCode.UNAUTHORIZED:
                            Status_invalidCredentials = true;
                            Status_detectedSinceRefresh = true;
                            break;
                    }
                }
                // Raised for every extended reply, and it supplies the SettingsUpdated that
                // BasicSettingsReceived held back for DEVICE_TYPE_OBNENEX devices.
                m_eventRaiser.RaiseEventOnGuiThread(SettingsUpdated, new BasicSettingsEventArgs(this));
            }

            sender.RequestCompleted -= ExtendedSettingsReceived;
        }

        private bool ShouldUpdateDeviceInfo()
        {
            // With an interval of 178 seconds, a last refresh 100 seconds ago returns false; one
            // 180 seconds ago resets the timestamp and returns the enabled flag.
            TimeSpan time = DateTime.UtcNow - m_lastDeviceRefreshTime;
            if (time < m_deviceRefreshInterval)
            {
                return false;
            }
            
            // The timestamp moves forward whenever the interval has passed, even while refresh is
            // disabled, so re-enabling does not cause an immediate catch-up poll.
            m_lastDeviceRefreshTime = DateTime.UtcNow;

            return m_deviceRefreshEnabled;
        }
        #endregion
    }
}
