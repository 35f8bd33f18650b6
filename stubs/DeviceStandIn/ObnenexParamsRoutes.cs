// Stand-in devices (not product code): the settings requests of family "lantedor" (the Obnenex
// HTTP family), as 002_DordaNex/src/ObnenexHttpApiParameter.cs and the program's ObnenexWebClient
// send them: /params/{get,set,list}.cgi, /api/identify.cgi, /api/reboot.cgi, /api/upgrade.cgi.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DeviceStandIn
{
    /// <summary>
    /// GET /params/get.cgi?P&amp;P... answers the key=value lines of every setting matching one of
    /// the patterns ('*' matches any text). GET /params/set.cgi?K=V&amp;K=V... (values %-decoded) or
    /// a POST of raw K=V lines sets them, skipping read-only settings (a restored backup holds
    /// them), and echoes the keys' values; Services.UserManagement.StoreUser=[],[user,hash,password]
    /// is not kept but changes the device's password when the user is the device's. GET
    /// /params/list.cgi?P answers "key attributes" lines (Type=, Access=, ranges) for the matching
    /// settings. /api/identify.cgi and /api/reboot.cgi answer 200; a reboot puts the static network
    /// settings in force as the current ones. POST /api/upgrade.cgi takes a multipart firmware file,
    /// answers 200, takes a version from the file name (e.g. SC56_5.7.0.bin gives 5.7.0) and reboots:
    /// for RebootSeconds these routes answer 503.
    /// </summary>
    public class ObnenexParamsRoutes : HttpRoutes
    {
        /// <summary>How long the device is quiet after a firmware upgrade.</summary>
        public const int RebootSeconds = 3;

        const string STORE_USER = "Services.UserManagement.StoreUser";
        const string USERS = "Services.UserManagement.Users";
        const string FIRMWARE_VERSION = "General.FirmwareVersion";
        const string TIME_ZONE = "Services.TimeManagement-1.TimeZone";
        const string DST_ACTIVE = "Services.TimeManagement-1.DaylightSavingsTimeActive";

        /// <summary>Attributes of the settings the device describes exactly.</summary>
        static readonly Dictionary<string, string> s_capabilities = new Dictionary<string, string>
        {
            { "General.UnitName", "Type=String Access=R/W MinLength=0 MaxLength=32 ReadAccessLevel=Public WriteAccessLevel=Admin" },
            { "Video.1.Brightness", "Type=Integer Access=R/W RangeMin=0 RangeMax=100 Unit=\"%\" WriteAccessLevel=Operator" },
            { "Network.1.Dhcp", "Type=Enum Access=R/W Range=\"true,false\" WriteAccessLevel=Admin" },
            { "Network.1.StaticIpAddress", "Type=String Access=R/W MinLength=7 MaxLength=15 WriteAccessLevel=Admin" },
            { "Network.1.StaticSubnetMask", "Type=String Access=R/W MinLength=7 MaxLength=15 WriteAccessLevel=Admin" },
            { "Network.1.StaticDefaultGateway", "Type=String Access=R/W MinLength=7 MaxLength=15 WriteAccessLevel=Admin" },
            { TIME_ZONE, "Type=String Access=R/W MinLength=3 MaxLength=64" },
            { DST_ACTIVE, "Type=Enum Access=R/W Range=\"True,False\"" },
            { "Services.TimeManagement-1.TimeServiceEnable", "Type=Enum Access=R/W Range=\"True,False\"" },
            { "Services.TimeManagement-1.TimeServiceIpAddress", "Type=String Access=R/W MinLength=0 MaxLength=64" },
            { "Services.TimeManagement-1.TimeServiceQueryInterval", "Type=Integer Access=R/W RangeMin=1 RangeMax=10080 Unit=\"min\"" },
        };

        /// <summary>Settings the device only reports: identity, capabilities, current state.</summary>
        static readonly string[] s_readOnly =
        {
            "General.Brand.*", FIRMWARE_VERSION, "General.SerialNumber", "General.SlotNumber", "General.ProtocolVersion",
            "*Capabilities.*", "Network.1.MacAddress", "Network.1.Current*", "*.State", USERS,
            "Services.TimeManagement-1.ActualDaylightSavingsStatus",
        };

        /// <summary>End of the quiet time of a rebooting device.</summary>
        static readonly ConcurrentDictionary<StandInDevice, DateTime> s_rebootEnds = new ConcurrentDictionary<StandInDevice, DateTime>();

        public override string Family { get { return "lantedor"; } }

        /// <summary>
        /// Adds the settings these requests read that the family's parameter defaults do not hold
        /// (name, brand, firmware, MAC and the static mask and gateway are there).
        /// </summary>
        public override void Initialize(StandInDevice device)
        {
            if (device.Family != Family)
            {
                return;
            }
            Dictionary<string, string> defaults = new Dictionary<string, string>
            {
                { "Network.1.Dhcp", "false" },
                { "Network.1.StaticIpAddress", device.Address.ToString() },
                { "Network.1.CurrentIpAddress", device.Address.ToString() },
                { "Network.1.CurrentSubnetMask", "255.255.255.0" },
                { "Network.1.CurrentDefaultGateway", "127.0.0.1" },
                { "Services.TimeManagement-1.LocalTime", "2024-01-01 00:00:00" },
                { TIME_ZONE, "POSIX:LOCAL-01:00LOCAL_DST,M3.5.0/2,M10.5.0/3" },
                { DST_ACTIVE, "True" },
                { "Services.TimeManagement-1.ActualDaylightSavingsStatus", "False" },
                { "Services.TimeManagement-1.TimeServiceEnable", "True" },
                { "Services.TimeManagement-1.TimeServiceIpAddress", "127.0.0.1" },
                { "Services.TimeManagement-1.TimeServiceQueryInterval", "60" },
                { USERS, "[],[" + device.UserName + ",Administrator,1]" },
                { "General.Capabilities.IdentifySupported", "true" },
                { "Video.1.Brightness", "50" },
            };
            foreach (KeyValuePair<string, string> pair in defaults)
            {
                device.Params.TryAdd(pair.Key, pair.Value);
            }
        }

        public override bool Serve(StandInDevice device, HttpRequest request, HttpReply reply)
        {
            string route = request.Method + " " + request.Path;
            switch (route)
            {
                case "GET /params/get.cgi":
                case "GET /params/set.cgi":
                case "POST /params/set.cgi":
                case "GET /params/list.cgi":
                case "GET /api/identify.cgi":
                case "GET /api/reboot.cgi":
                case "POST /api/upgrade.cgi":
                    break;
                default:
                    return false;
            }
            DateTime rebootEnd;
            if (s_rebootEnds.TryGetValue(device, out rebootEnd) && DateTime.UtcNow < rebootEnd)
            {
                reply.Status = 503;
                reply.Text = "rebooting";
                return true;
            }
            switch (route)
            {
                case "GET /params/get.cgi":
                    reply.Text = KeyValues(device, Matching(device, request));
                    break;
                case "GET /params/set.cgi":
                    reply.Text = Set(device, request.QueryPairs.Where(p => p.Value != null));
                    break;
                case "POST /params/set.cgi":
                    reply.Text = Set(device, BodyLines(request));
                    break;
                case "GET /params/list.cgi":
                    reply.Text = string.Concat(Matching(device, request).Select(k => k + " " + Capability(k, device[k]) + "\r\n"));
                    break;
                case "GET /api/identify.cgi":
                    Console.WriteLine("{0}: identify", device);
                    break;
                case "GET /api/reboot.cgi":
                    Reboot(device);
                    break;
                case "POST /api/upgrade.cgi":
                    return Upgrade(device, request, reply);
            }
            return true;
        }

        /// <summary>The device's keys, in order, that match one of the query's patterns.</summary>
        static IEnumerable<string> Matching(StandInDevice device, HttpRequest request)
        {
            List<Regex> patterns = request.QueryPairs.Select(p => Pattern(p.Key)).ToList();
            return device.Params.Keys.OrderBy(k => k, StringComparer.Ordinal).Where(k => patterns.Any(p => p.IsMatch(k)));
        }

        static Regex Pattern(string wildcards)
        {
            return new Regex("^" + string.Join(".*", wildcards.Split('*').Select(Regex.Escape)) + "$");
        }

        static bool IsReadOnly(string key)
        {
            return s_readOnly.Any(p => Pattern(p).IsMatch(key));
        }

        /// <summary>Sets the writable settings given and answers their values.</summary>
        static string Set(StandInDevice device, IEnumerable<KeyValuePair<string, string>> settings)
        {
            List<string> keys = new List<string>();
            foreach (KeyValuePair<string, string> setting in settings)
            {
                if (setting.Key == STORE_USER)
                {
                    StoreUser(device, setting.Value);
                    continue;
                }
                if (!IsReadOnly(setting.Key))
                {
                    device[setting.Key] = setting.Value;
                }
                keys.Add(setting.Key);
            }
            // A time zone told without a DST flag carries DST itself: on with rules, off without.
            if (keys.Contains(TIME_ZONE) && !keys.Contains(DST_ACTIVE))
            {
                device[DST_ACTIVE] = device[TIME_ZONE].Contains(",") ? "True" : "False";
            }
            return KeyValues(device, keys);
        }

        /// <summary>[],[user,hash,password]: the new password of the device's user.</summary>
        static void StoreUser(StandInDevice device, string value)
        {
            Match user = Regex.Match(value, @"^\[\],\[([^,]*),([^,]*),(.*)\]$");
            if (user.Success && user.Groups[1].Value == device.UserName)
            {
                device.Password = user.Groups[3].Value;
            }
        }

        /// <summary>The attributes of a setting: its own, or by its value and the read-only list.</summary>
        static string Capability(string key, string value)
        {
            string attributes;
            if (s_capabilities.TryGetValue(key, out attributes))
            {
                return attributes;
            }
            string access = IsReadOnly(key) ? "Access=R/O" : "Access=R/W";
            if (value == "true" || value == "false")
            {
                return "Type=Enum " + access + " Range=\"true,false\"";
            }
            if (value == "True" || value == "False")
            {
                return "Type=Enum " + access + " Range=\"True,False\"";
            }
            return "Type=String " + access + " MinLength=0 MaxLength=64";
        }

        /// <summary>Puts the static network settings in force, unless DHCP is on.</summary>
        static void Reboot(StandInDevice device)
        {
            Console.WriteLine("{0}: reboot", device);
            if (device["Network.1.Dhcp"] == "true")
            {
                return;
            }
            foreach (string name in new[] { "IpAddress", "SubnetMask", "DefaultGateway" })
            {
                string value = device["Network.1.Static" + name];
                if (value != null)
                {
                    device["Network.1.Current" + name] = value;
                }
            }
        }

        /// <summary>Takes the firmware file of a multipart form, then reboots quietly.</summary>
        static bool Upgrade(StandInDevice device, HttpRequest request, HttpReply reply)
        {
            MultipartForm.Part file = MultipartForm.Parts(request).FirstOrDefault(p => p.FileName != null);
            if (file == null || file.Length == 0)
            {
                reply.Status = 400;
                reply.Text = "no firmware file";
                return true;
            }
            Match version = Regex.Match(file.FileName, @"\d+(\.\d+)+");
            if (version.Success)
            {
                device[FIRMWARE_VERSION] = version.Value;
            }
            Console.WriteLine("{0}: firmware {1} ({2} bytes)", device, file.FileName, file.Length);
            Reboot(device);
            s_rebootEnds[device] = DateTime.UtcNow.AddSeconds(RebootSeconds);
            return true;
        }
    }
}
