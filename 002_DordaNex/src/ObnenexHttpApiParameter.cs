/*
 * Reads and changes a networked device's settings over HTTP: network address, unit name, date,
 * time zone and daylight saving rules, NTP, alarms, identification and whole settings files. Each
 * public method stores the target, an OpType and Error in the inherited request state. It then
 * builds a URL in one of two styles: api/param.cgi with req= pairs, or params/get.cgi and
 * params/set.cgi with bare names or name=value pairs. It starts an HttpApi request that carries
 * this object as user state. SiqAsyncRequestCompleted or a dedicated handler fills fields, sets
 * Error and raises RequestCompleted; IP changes and identification first chain a second request. A
 * new call on the same instance overwrites the Target and RequestType that a pending reply will
 * read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Obnenex.OM.Logging;
using Obnenex.OM.Utility;
using Obnenex.SA.ArcsDriver.Common;

namespace DordaNex
{
    /// <summary>
    /// This class is an implementation of the abstract class HttpApiParameter
    /// hence the definitions of the methods of HttpApiParameter differ here
    /// The HttpApi object is used to perform HTTP requests whenever necessary.
    /// The http response object obtained is then parsed to read the configuration
    /// settings relevant to our manager application
    /// </summary>
    public class ObnenexHttpApiParameter : HttpApiParameter
    {
        /// <summary>
        /// Callback for SendRequestAndProcessResponse: it receives the parsed name-value reply and
        /// copies what it needs into the settings object. Any exception it throws, such as a
        /// missing key, is caught by the caller and turned into an ErrorCode.
        /// </summary>
        private delegate void ResponseHandler(Dictionary<string, string> response);

        // Obnenex API parameters
        private const string PARAM_NETWORK = "Network.1";
        /// <summary>
        /// Read and write use different names: GetBasicSettings reads the Current... values the
        /// unit runs with now, while IpAddressSet writes the Static... values.
        /// </summary>
        private const string PARAM_SUBNETMASK_GET = "Network.1.CurrentSubnetMask";
        private const string PARAM_SUBNETMASK_SET = "Network.1.StaticSubnetMask";
        private const string PARAM_GATEWAY_GET = "Network.1.CurrentDefaultGateway";
        private const string PARAM_GATEWAY_SET = "Network.1.StaticDefaultGateway";

        // Maintenance API parameters
        private const string PARAM_DATETIME = "Services.TimeManagement-1";
        private const string PARAM_DATETIME_DST_ACTIVE = "Services.TimeManagement-1.DaylightSavingsTimeActive";
        private const string PARAM_DATETIME_DST_STATUS = "Services.TimeManagement-1.ActualDaylightSavingsStatus";
        private const string PARAM_DATETIME_LOCALTIME = "Services.TimeManagement-1.LocalTime";
        private const string PARAM_DATETIME_NTP_ENABLE = "Services.TimeManagement-1.TimeServiceEnable";
        private const string PARAM_DATETIME_NTP_SERVER = "Services.TimeManagement-1.TimeServiceIpAddress";
        private const string PARAM_DATETIME_NTP_INTERVAL = "Services.TimeManagement-1.TimeServiceQueryInterval";
        private const string PARAM_DATETIME_TIMEZONE = "Services.TimeManagement-1.TimeZone";
        private const string PARAM_SLOTNUMBER = "General.SlotNumber";
        private const string PARAM_ALLUSERS = "Services.UserManagement.Users";

        /// <summary>
        /// Prefixes of the two time-zone formats parsed and written below: an older "GMT" plus
        /// offset, and a newer "POSIX:LOCAL" offset followed by "LOCAL_DST" and two change rules.
        /// </summary>
        private const string GMT = "GMT";
        private const string POSIX_LOCAL = "POSIX:LOCAL";
        private const string LOCAL_DST = "LOCAL_DST";

        /// <summary>
        /// Scheduler handed to the ParallelTaskQueue in GetExtendedSettings; the constructor allows
        /// null.
        /// </summary>
        private readonly TaskScheduler m_guiTaskScheduler;

        public ObnenexHttpApiParameter(TaskScheduler guiTaskScheduler = null)
        {
            m_guiTaskScheduler = guiTaskScheduler;
        }

        #region Publicly called methods

        /// <summary>
        /// With DHCP on, only the DHCP flag is sent. Otherwise the static address, mask and gateway
        /// are sent before Dhcp=false, all as CRLF-separated name=value lines in one POST body.
        /// With DHCP off, NewNM and NewGW must be non-null, since ToString is called on them.
        /// SiqAsyncRequestCompleted checks the reply and then asks for a reboot.
        /// </summary>
        public override void IpAddressSet(
            Device inTarget, IPAddress NewIP, IPAddress NewNM, IPAddress NewGW, bool DHCPon)
        {
            // These fields live on this object, and the completion handler reads them back from it
            // through UserState.
            Target = inTarget;
            NewIpAddress = NewIP;
            NewGateway = NewGW;
            NewSubnetMask = NewNM;
            DHCPOn = DHCPon;
            UnitName = "";

            RequestType = OpType.IPADDRESSSET;
            Error = ErrorCode.OK;

            // The POST goes to api/param.cgi with no query; the body carries the values.
            string baseRequest = BaseObnenexApiGetRequest(inTarget.IPAddress);

            StringBuilder par_s = new StringBuilder();
            if (DHCPon)
            {
                par_s.Append("Network.1.Dhcp=true");
                par_s.Append("\r\n");
            }
            else
            {
                par_s.Append("Network.1.StaticIpAddress=");
                par_s.Append(NewIpAddress);
                par_s.Append("\r\n");
                // AppendLine ends with Environment.NewLine, which is CRLF on Windows, so these
                // lines match the explicit CRLF separators around them.
                par_s.AppendLine(ParamPair(PARAM_SUBNETMASK_SET, NewSubnetMask.ToString()));
                par_s.AppendLine(ParamPair(PARAM_GATEWAY_SET, NewGateway.ToString()));
                par_s.Append("Network.1.Dhcp=false");
                par_s.Append("\r\n");
            }
            HttpApi httpApi = new HttpApi(m_log);
            // SiqAsyncRequestCompleted gets this object back as UserState and branches on
            // RequestType, so RequestType must be set before the request starts.
            httpApi.GetPostHTTPVarsAsyncCompleted += SiqAsyncRequestCompleted;
            httpApi.PostHTTPVarsAsync(
                "", baseRequest, par_s.ToString(), inTarget, this);
        }

        /// <summary>
        /// The name is appended as given, without URL or line encoding. SiqAsyncRequestCompleted
        /// compares the General.UnitName echoed in the reply with UnitName and reports an error
        /// when they differ or the key is absent.
        /// </summary>
        public override void UnitNameSet(Device inTarget, string name)
        {
            Target = inTarget;
            UnitName = name;

            RequestType = OpType.UNITNAMESET;
            Error = ErrorCode.OK;

            string baseRequest = BaseObnenexApiGetRequest(inTarget.IPAddress);

            StringBuilder par_s = new StringBuilder();
            par_s.Append("General.UnitName=");
            par_s.Append(UnitName);

            HttpApi httpApi = new HttpApi(m_log);
            httpApi.GetPostHTTPVarsAsyncCompleted += SiqAsyncRequestCompleted;
            httpApi.PostHTTPVarsAsync(
                "", baseRequest, par_s.ToString(), inTarget, this);
        }

        /// <summary>
        /// Two steps: this request only asks whether General.Capabilities.IdentifySupported is
        /// "true". SiqAsyncRequestCompleted sends api/identify.cgi only in that case, and
        /// RequestCompleted is raised once, after the second reply.
        /// </summary>
        public void IdentifyDevice(Device target)
        {
            Target = target;
            UnitName = "";

            RequestType = OpType.IDENTIFYCAPABILITYGET;
            Error = ErrorCode.OK;

            string getUriString = CreateObnenexApiGetParams(target.IPAddress,
                new List<string> {"General.Capabilities.IdentifySupported"});

            HttpApi httpApi = new HttpApi(m_log);
            httpApi.GetPostHTTPVarsAsyncCompleted += SiqAsyncRequestCompleted;
            httpApi.GetHTTPVarsAsync("General.Capabilities.IdentifySupported", getUriString, target, this, false);
        }

        /// <summary>
        /// "*Alarm" asks params/get.cgi for every parameter matching the pattern; the handler sets
        /// HasAlarm on this instance when any returned value contains "ON".
        /// </summary>
        public void getAlarmStatus(Device inTarget)
        {
            Target = inTarget;
            RequestType = OpType.ALARMSTATUSGET;
            Error = ErrorCode.OK;

            string getUriString = CreateMaintenanceApiGetParams(inTarget.IPAddress, "*Alarm");

            HttpApi httpApi = new HttpApi(m_log);
            httpApi.GetPostHTTPVarsAsyncCompleted += SiqAsyncRequestCompleted;
            httpApi.GetHTTPVarsAsync("", getUriString, inTarget, this);
        }

        /// <summary>
        /// list.cgi?* asks for the full parameter list. SiqAsyncRequestCompleted stores a non-empty
        /// reply in Vars, and an empty one leaves Vars as it was.
        /// </summary>
        public void getCapabilities(Device inTarget)
        {
            Target = inTarget;
            RequestType = OpType.CAPABILITIESGET;
            Error = ErrorCode.OK;

            HttpApi httpApi = new HttpApi(m_log);
            httpApi.GetPostHTTPVarsAsyncCompleted += SiqAsyncRequestCompleted;

            StringBuilder requestUri = new StringBuilder();
            requestUri.Append("http://");
            requestUri.Append(Target.IPAddress);
            requestUri.Append("/params/list.cgi?*");

            httpApi.GetHTTPVarsAsync("", requestUri.ToString(), inTarget, this, true);
        }

        /// <summary>
        /// Asynchronous counterpart of GetAllPlainSettings: it fetches every parameter with "*"
        /// and, like getCapabilities, stores a non-empty reply in Vars.
        /// </summary>
        public override void GetAllSettings(Device inTarget)
        {
            Target = inTarget;
            RequestType = OpType.ALLSETTINGSGET;
            Error = ErrorCode.OK;

            string getUriString = CreateMaintenanceApiGetParams(inTarget.IPAddress, "*");

            HttpApi httpApi = new HttpApi(m_log);
            httpApi.GetPostHTTPVarsAsyncCompleted += SiqAsyncRequestCompleted;
            httpApi.GetHTTPVarsAsync("", getUriString, inTarget, this);
        }

        /// <summary>
        /// Synchronous: it blocks until the reply arrives and returns the raw response lines
        /// through responseLines. Error starts as INCOMPATIBLE_DEVICE, so an exception other than
        /// WebException returns that code unchanged.
        /// </summary>
        public override ErrorCode GetAllPlainSettings(Device device, ref List<string> responseLines)
        {
            Target = device;
            RequestType = OpType.ALLSETTINGSGET;
            Error = ErrorCode.INCOMPATIBLE_DEVICE;
            HttpStatusCode statusCode = HttpStatusCode.OK;

            try
            {
                Uri uri = new Uri(CreateMaintenanceApiGetParams(device.IPAddress, "*"));
                HttpApi httpApi = new HttpApi(m_log);
                responseLines = httpApi.ExecuteHTTPGetRequest(uri, device.UserName, device.Password, ref statusCode);
                // Error is derived from the status code the request reported.
                Error = ConvertHttpApiExceptionToErrorCode(new WebException(), statusCode);
            }
            catch (Exception ex)
            {
                // This is an exact type match, so subclasses of WebException keep
                // INCOMPATIBLE_DEVICE; a WebException is converted with the status code reached so
                // far.
                if (ex.GetType() == typeof(WebException))
                {
                    Error = ConvertHttpApiExceptionToErrorCode(ex, statusCode);
                }
            }

            return Error;
        }

        /// <summary>
        /// Uses the api/param.cgi style with one req= per name. Its own completion handler copies
        /// the eight values into the settings object.
        /// </summary>
        public override void GetBasicSettings(Device inTarget)
        {
            Target = inTarget;
            RequestType = OpType.BASICSETTINGSGET;
            Error = ErrorCode.OK;

            List<string> parameters = new List<string>
            {
                "Network.1.MacAddress",
                "General.Brand.ModelName",
                "General.UnitName",
                "General.Brand.CompanyName",
                PARAM_SUBNETMASK_GET,
                "Network.1.Dhcp",
                PARAM_GATEWAY_GET,
                "General.FirmwareVersion"
            };
            string getUriString = CreateObnenexApiGetParams(inTarget.IPAddress, parameters);

            HttpApi httpApi = new HttpApi(m_log);
            httpApi.GetPostHTTPVarsAsyncCompleted += OnGetBasicSettingsAsyncCompleted;
            httpApi.GetHTTPVarsAsync("", getUriString, inTarget, this);
        }

        /// <summary>
        /// The four fills run through a ParallelTaskQueue on this same object. A fill sets
        /// data.Error only when it fails, so a failure is reported even if a later fill succeeds.
        /// </summary>
        public void GetExtendedSettings(Device inTarget)
        {
            Target = inTarget;
            RequestType = OpType.EXTENDEDSETTINGSGET;
            Error = ErrorCode.OK;

            // The queue is built around this object. When all four fills have run,
            // OnGetExtendedSettingsAsyncCompleted passes the queue's Result to
            // RaiseRequestCompleted.
            ParallelTaskQueue<HttpApiParameter> taskQueue =
                new ParallelTaskQueue<HttpApiParameter>(this, m_guiTaskScheduler);
            taskQueue.AllTasksCompleted += OnGetExtendedSettingsAsyncCompleted;
            taskQueue.Enqueue(FillSlotNumber);
            taskQueue.Enqueue(FillTimeSettingsAndAlarm);
            taskQueue.Enqueue(FillAdvancedDstSettingsSupported);
            taskQueue.Enqueue(FillAllUsers);
            taskQueue.Process();
        }

        /// <summary>
        /// Sets local time through params/set.cgi query parameters and turns NTP off in the same
        /// request. It then appends the time-zone and DST values in the format chosen by the
        /// device's AdvancedSettingsSupported flag.
        /// </summary>
        public override void SetDateTime(Device device, DateTime dateTime, bool sync,
            TimeSpan timeZoneGmtOffset, DaylightSavingsTimeInfo dstInfo)
        {
            Target = device;
            RequestType = OpType.SETDATETIME;
            Error = ErrorCode.OK;

            // The space between date and time is written already escaped as %20 because the value
            // goes straight into the URL; "FF" writes hundredths of a second without trailing
            // zeros.
            string formatDate = string.Format("{0}%20{1}", dateTime.ToString("yyyy-MM-dd"), dateTime.ToString("HH:mm:ss.FF"));

            List<string> parameters = new List<string>
            {
                ParamPair(PARAM_DATETIME_LOCALTIME, formatDate),
                ParamPair(PARAM_DATETIME_NTP_ENABLE, "False")
            };
            AddTimeZoneAndDstInfo(ref parameters, device, timeZoneGmtOffset, dstInfo);
            string getUriString = CreateMaintenanceApiSetParams(device.IPAddress, parameters);

            HttpApi httpApi = new HttpApi(m_log);
            httpApi.GetPostHTTPVarsAsyncCompleted += SetDateTimeAsyncCompleted;
            httpApi.GetHTTPVarsAsync("", getUriString, device, this);
        }

        /// <summary>
        /// Same request shape as SetDateTime, but it turns NTP on, sends the URL-encoded server
        /// address and the value of update.ToMinutes(). RequestType is SETDATETIME here too, and
        /// both methods use the same completion handler.
        /// </summary>
        public override void SetNTPServer(Device device, IPAddress ntpServer, NtpUpdateInterval update,
            TimeSpan timeZoneGmtOffset, DaylightSavingsTimeInfo dstInfo)
        {
            Target = device;
            RequestType = OpType.SETDATETIME;
            Error = ErrorCode.OK;

            List<string> parameters = new List<string>
            {
                ParamPair(PARAM_DATETIME_NTP_ENABLE, "True"),
                ParamPair(PARAM_DATETIME_NTP_SERVER, HttpUtility.UrlEncode(ntpServer.ToString())),
                ParamPair(PARAM_DATETIME_NTP_INTERVAL, update.ToMinutes().ToString())
            };
            AddTimeZoneAndDstInfo(ref parameters, device, timeZoneGmtOffset, dstInfo);
            string getUriString = CreateMaintenanceApiSetParams(device.IPAddress, parameters);

            HttpApi httpApi = new HttpApi(m_log);
            httpApi.GetPostHTTPVarsAsyncCompleted += SetDateTimeAsyncCompleted;
            httpApi.GetHTTPVarsAsync("", getUriString, device, this);
        }

        /// <summary>
        /// Writes a single key=value pair as a POST body to params/set.cgi; neither key nor value
        /// is encoded here.
        /// </summary>
        public override void SetTreeElement(Device inTarget, string treeKey, string value)
        {
            Target = inTarget;
            RequestType = OpType.TREEKEYSET;
            Error = ErrorCode.OK;

            StringBuilder setUriString = new StringBuilder();
            setUriString.Append("http://");
            setUriString.Append(Target.IPAddress);
            setUriString.Append("/params/set.cgi");

            StringBuilder parameter = new StringBuilder();
            parameter.Append(treeKey);
            parameter.Append("=");
            parameter.Append(value);

            HttpApi httpApi = new HttpApi(m_log);
            httpApi.GetPostHTTPVarsAsyncCompleted += SiqAsyncRequestCompleted;
            httpApi.PostHTTPVarsAsync("", setUriString.ToString(), parameter.ToString(), inTarget, this);
        }

        /// <summary>
        /// Each file line becomes one CRLF-terminated line of the POST body, so the file is sent
        /// line for line as settings. If reading the file or starting the request throws, the
        /// message is shown in a message box and RequestCompleted is not raised for this call.
        /// </summary>
        public override void PostSettingsFile(Device inTarget, string inFile)
        {
            Target = inTarget;
            RequestType = OpType.ALLSETTINGSSET;
            Error = ErrorCode.OK;

            StringBuilder setUriString = new StringBuilder();
            setUriString.Append("http://");
            setUriString.Append(Target.IPAddress);
            setUriString.Append("/params/set.cgi");

            StringBuilder param_s = new StringBuilder();
            try
            {
                string[] fileLines = File.ReadAllLines(inFile);
                foreach (string fileLine in fileLines)
                {
                    param_s.Append(fileLine);
                    param_s.Append("\r\n");
                }

                HttpApi httpApi = new HttpApi(m_log);
                httpApi.GetPostHTTPVarsAsyncCompleted += SiqAsyncRequestCompleted;
                httpApi.PostHTTPVarsAsync(
                    "", setUriString.ToString(), param_s.ToString(), inTarget, this, 
                    false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region Asynchronous operation completed handlers

        /// <summary>
        /// Values are copied in order, so a missing key stops the copying and leaves the earlier
        /// fields set. Error is then derived from the request's exception and status, and
        /// RequestCompleted is raised with the object. DHCPOn is true only for the exact lowercase
        /// string "true".
        /// </summary>
        private void OnGetBasicSettingsAsyncCompleted(object sender, HTTPVarsEventArgs args)
        {
            HttpApiParameter data = (HttpApiParameter) args.UserState;

            try
            {
                data.MAC = args.HTTPVars["Network.1.MacAddress"];
                data.ModelName = args.HTTPVars["General.Brand.ModelName"];
                data.UnitName = args.HTTPVars["General.UnitName"];
                data.CompanyName = args.HTTPVars["General.Brand.CompanyName"];
                data.DHCPOn = "true" == args.HTTPVars["Network.1.Dhcp"];
                data.NewSubnetMask = IPAddress.Parse(args.HTTPVars[PARAM_SUBNETMASK_GET]);
                data.NewGateway = IPAddress.Parse(args.HTTPVars[PARAM_GATEWAY_GET]);
                data.FirmwareVersion = args.HTTPVars["General.FirmwareVersion"];
            }
            catch (KeyNotFoundException)
            {
                data.Error = ConvertHttpApiExceptionToErrorCode(args.exception, args.StatusCode);
            }
            catch (FormatException ex)
            {
                // An empty or malformed mask or gateway: the reply cannot be used.
                data.Error = ConvertHttpApiExceptionToErrorCode(ex, args.StatusCode);
            }
            RaiseRequestCompleted(data);
        }

        /// <summary>
        /// Called by the task queue once the four fills have run; args.Result carries the collected
        /// settings and any kept failure.
        /// </summary>
        private void OnGetExtendedSettingsAsyncCompleted(object sender, ParallelTaskQueueEventArgs<HttpApiParameter> args)
        {
            RaiseRequestCompleted(args.Result);
        }

        /// <summary>
        /// Shared completion for most requests: a failed request only has its error converted,
        /// while a successful one branches on RequestType. The IP and identify cases start a
        /// follow-up request with this same handler and UserState and clear eventRaised.
        /// RequestCompleted therefore fires once, when the follow-up reply returns under its new
        /// RequestType.
        /// </summary>
        private void SiqAsyncRequestCompleted(object sender, HTTPVarsEventArgs args)
        {
            bool eventRaised = true;
            HttpApiParameter req = (HttpApiParameter) args.UserState; // Contains executing object

            try
            {
                if (args.Error == null) // Succesfully performed web request, handle response
                {
                    switch (req.RequestType)
                    {
                        case OpType.UNITNAMESET:
                            if (args.HTTPVars["General.UnitName"] == req.UnitName)
                                break;

                            // Thrown on purpose, so a mismatched name takes the same catch path as
                            // a missing key.
                            throw new KeyNotFoundException();
                        case OpType.IPADDRESSSET:
                            // A reply counts as accepted when it echoes the requested static
                            // address with DHCP off, or Dhcp "true" with DHCP on; only then is a
                            // reboot requested.
                            if (args.HTTPVars.Count > 0)
                            {
                                if ((!req.DHCPOn &&
                                     (args.HTTPVars["Network.1.StaticIpAddress"] == req.NewIpAddress.ToString())) ||
                                    (req.DHCPOn &&
                                     (args.HTTPVars["Network.1.Dhcp"] == "true")))
                                {
                                    HttpApi httpApi = new HttpApi(m_log);
                                    httpApi.GetPostHTTPVarsAsyncCompleted += SiqAsyncRequestCompleted;

                                    // RequestType is switched before sending, so the reboot reply
                                    // lands in the BOOTDEVICEAFTERIPADDRESSSET case and raises
                                    // RequestCompleted there.
                                    req.RequestType = OpType.BOOTDEVICEAFTERIPADDRESSSET;
                                    StringBuilder getUriBoot = new StringBuilder();
                                    getUriBoot.Append("http://");
                                    getUriBoot.Append(req.Target.IPAddress);
                                    getUriBoot.Append("/api/reboot.cgi");
                                    // The reboot goes to req.Target.IPAddress, the same address
                                    // the set request used.
                                    httpApi.GetHTTPVarsAsync("", getUriBoot.ToString(), req.Target, args.UserState, false);
                                    eventRaised = false;
                                    break;
                                }
                            }
                            req.Error = ConvertHttpApiExceptionToErrorCode(args.exception, args.StatusCode);
                            break;
                        case OpType.IDENTIFYCAPABILITYGET:
                            if (args.HTTPVars.Count > 0)
                            {
                                if ("true" == args.HTTPVars["General.Capabilities.IdentifySupported"])
                                {
                                    HttpApi httpApi = new HttpApi(m_log);
                                    httpApi.GetPostHTTPVarsAsyncCompleted += SiqAsyncRequestCompleted;

                                    req.RequestType = OpType.IDENTIFYDEVICE;
                                    StringBuilder getUriIdentify = new StringBuilder();
                                    getUriIdentify.Append("http://");
                                    getUriIdentify.Append(req.Target.IPAddress);
                                    getUriIdentify.Append("/api/identify.cgi");
                                    httpApi.GetHTTPVarsAsync("", getUriIdentify.ToString(), req.Target, args.UserState, false);
                                    eventRaised = false;
                                    break;
                                }
                            }
                            req.Error = ConvertHttpApiExceptionToErrorCode(args.exception, args.StatusCode);
                            break;
                        case OpType.ALARMSTATUSGET:
                            // HasAlarm here belongs to this instance, not to req; a single value
                            // that contains "ON" anywhere is enough.
                            HasAlarm = false;
                            foreach (KeyValuePair<string, string> httpVar in args.HTTPVars)
                            {
                                if(httpVar.Value.Contains("ON"))
                                {
                                    HasAlarm = true;
                                }
                            }
                            break;
                        case OpType.BASICSETTINGSGET:
                            break;
                        case OpType.CAPABILITIESGET:
                        // CAPABILITIESGET and ALLSETTINGSGET share this branch, and only a
                        // non-empty reply replaces Vars.
                        case OpType.ALLSETTINGSGET:
                            if (args.HTTPVars.Count == 0)
                                break;

                            Vars = args.HTTPVars;
                            break;
                        case OpType.UNITNAMEGET:
                            break;
                        case OpType.SETDATETIME:
                            break;
                        case OpType.SUBNETMASKSET:
                            break;
                        case OpType.SUBNETMASKGET:
                            break;
                        case OpType.NETWORKGET:
                            break;
                        case OpType.GENERALGET:
                            break;
                        case OpType.BOOTDEVICEAFTERIPADDRESSSET:
                            break;
                        case OpType.IDENTIFYDEVICE:
                            break;
                        case OpType.TREEKEYSET:
                            break;
                    }
                    // Every case that leaves the switch by break arrives here, so Error ends up as
                    // the converter's result for this reply's exception and status code.
                    req.Error = ConvertHttpApiExceptionToErrorCode(args.exception, args.StatusCode);
                }
                else
                {
                    req.Error = ConvertHttpApiExceptionToErrorCode(args.exception, args.StatusCode);
                }
            }
            catch (KeyNotFoundException)
            {
                // Reached for a missing key in the reply, including the deliberate throw for a
                // unit-name mismatch.
                req.Error = ConvertHttpApiExceptionToErrorCode(args.exception, args.StatusCode);
            }
            if (eventRaised)
                RaiseRequestCompleted(req);
        }

        #endregion

        /// <summary>
        /// Sends one params/get.cgi request with patterns: "*Alarm" for the alarm flags and
        /// "TimeService*" for the NTP enable, server and interval entries read below. A missing key
        /// in the lambda throws KeyNotFoundException, which SendRequestAndProcessResponse catches,
        /// so fields set before it stay set.
        /// </summary>
        private void FillTimeSettingsAndAlarm(HttpApiParameter data)
        {
            List<string> parameters = new List<string>
            {
                "*Alarm", // HasAlarm
                PARAM_DATETIME_DST_ACTIVE,
                "Services.TimeManagement-1.TimeService*",
                PARAM_DATETIME_TIMEZONE
            };
            string getUriString = CreateMaintenanceApiGetParams(data.Target.IPAddress, parameters);

            KeepFailure(data, SendRequestAndProcessResponse(getUriString, data.Target, response =>
            {
                // The time-zone prefix chooses the parser; the DST flag is used only by the GMT
                // format.
                FillTimeZoneAndDstSettings(ref data, response[PARAM_DATETIME_TIMEZONE], response[PARAM_DATETIME_DST_ACTIVE]);

                data.NTPOn = response[PARAM_DATETIME_NTP_ENABLE].Equals("True");
                data.NTPServer = response[PARAM_DATETIME_NTP_SERVER];

                int poll;
                // A non-numeric interval leaves NTPPollPeriod unchanged; for example, "60" becomes
                // 3600.
                if (int.TryParse(response[PARAM_DATETIME_NTP_INTERVAL], out poll))
                {
                    // The unit gives minutes; NTPPollPeriod is in seconds, as the OEM family's.
                    data.NTPPollPeriod = poll * 60;
                }

                // Only keys containing "Alarm" are checked, because the reply also holds the time
                // entries; the loop stops at the first value containing "ON".
                HasAlarm = false;
                foreach (var httpVar in response)
                {
                    if (httpVar.Key.Contains("Alarm"))
                    {
                        if (httpVar.Value.Contains("ON"))
                        {
                            HasAlarm = true;
                            break;
                        }
                    }
                }
            }));
        }
        
        /// <summary>
        /// Sets AdvancedSettingsSupported from whether the reply contains the status key. When
        /// writing, AddTimeZoneAndDstInfo reads this flag from the Device's DstInfo to choose
        /// between the two time-zone formats.
        /// </summary>
        private void FillAdvancedDstSettingsSupported(HttpApiParameter data)
        {
            string getUriString = CreateMaintenanceApiGetParams(data.Target.IPAddress, PARAM_DATETIME_DST_STATUS);

            KeepFailure(data, SendRequestAndProcessResponse(getUriString, data.Target, response =>
            {
                data.DstInfo.AdvancedSettingsSupported = response.ContainsKey(PARAM_DATETIME_DST_STATUS);
            }));
        }

        /// <summary>
        /// TryGetValue leaves SlotNumber unchanged when the unit does not report the key, and this
        /// is not treated as an error.
        /// </summary>
        private void FillSlotNumber(HttpApiParameter data)
        {
            string getUriString = CreateMaintenanceApiGetParams(data.Target.IPAddress, PARAM_SLOTNUMBER);

            KeepFailure(data, SendRequestAndProcessResponse(getUriString, data.Target, response =>
            {
                string slotnumber;
                if (response.TryGetValue(PARAM_SLOTNUMBER, out slotnumber))
                {
                    data.SlotNumber = slotnumber;
                }
            }));
        }
        
        /// <summary>
        /// As with the slot number, an absent user list leaves AllUsers unchanged without an error.
        /// </summary>
        private void FillAllUsers(HttpApiParameter data)
        {
            string getUriString = CreateMaintenanceApiGetParams(data.Target.IPAddress, PARAM_ALLUSERS);

            KeepFailure(data, SendRequestAndProcessResponse(getUriString, data.Target, response =>
            {
                string users;
                if (response.TryGetValue(PARAM_ALLUSERS, out users))
                {
                    data.AllUsers = users;
                }
            }));
        }

        /// <summary>
        /// Synchronous GET used by the fill methods. Request failures and exceptions from
        /// handleResponse are both caught. thrown stays null on success, and the converter receives
        /// it with the last status code.
        /// </summary>
        private ErrorCode SendRequestAndProcessResponse(string query, IHttpRequestParameters requestParams, ResponseHandler handleResponse)
        {
            HttpStatusCode statusCode = HttpStatusCode.OK;
            HttpApi httpApi = new HttpApi(m_log);
            Exception thrown = null;
            try
            {
                var response = httpApi.GetHTTPVars("", query, requestParams, ref statusCode, false);
                handleResponse(response);
            }
            catch (Exception ex)
            {
                thrown = ex;
            }
            return ConvertHttpApiExceptionToErrorCode(thrown, statusCode);
        }

        private static string CreateObnenexApiGetParams(IPAddress address, List<string> parameters)
        {
            StringBuilder getUriString = new StringBuilder(BaseObnenexApiGetRequest(address));
            getUriString.AppendFormat("?req={0}", parameters[0]);
            if (parameters.Count > 1)
            {
                for (int i = 1; i < parameters.Count; i++)
                {
                    getUriString.AppendFormat("&req={0}", parameters[i]);
                }
            }

            return getUriString.ToString();
        }

        private static string BaseObnenexApiGetRequest(IPAddress address)
        {
            return string.Format("http://{0}/api/param.cgi", address);
        }

        /// <summary>
        /// Single-name convenience overload of the list version below.
        /// </summary>
        private static string CreateMaintenanceApiGetParams(IPAddress address, string parameter)
        {
            return CreateMaintenanceApiGetParams(address, new List<string> {parameter});
        }

        /// <summary>
        /// Maintenance style: bare names or patterns are joined with "&amp;" after params/get.cgi.
        /// For example, "*Alarm" and "General.SlotNumber" give
        /// ".../params/get.cgi?*Alarm&amp;General.SlotNumber". An empty list throws at
        /// parameters[0].
        /// </summary>
        private static string CreateMaintenanceApiGetParams(IPAddress address, List<string> parameters)
        {
            StringBuilder getUriString = new StringBuilder(BaseMaintenanceApiGetRequest(address));
            getUriString.AppendFormat("?{0}", parameters[0]);
            if (parameters.Count > 1)
            {
                for (int i = 1; i < parameters.Count; i++)
                {
                    getUriString.AppendFormat("&{0}", parameters[i]);
                }
            }

            return getUriString.ToString();
        }

        private static string BaseMaintenanceApiGetRequest(IPAddress address)
        {
            return string.Format("http://{0}/params/get.cgi", address);
        }

        /// <summary>
        /// Joins entries the same way as the get variant, but the entries are name=value pairs from
        /// ParamPair and the path is params/set.cgi. Values must already be URL-encoded by the
        /// caller, as SetNTPServer and the time-zone builders do.
        /// </summary>
        private static string CreateMaintenanceApiSetParams(IPAddress address, List<string> parameters)
        {
            StringBuilder setUriString = new StringBuilder(BaseMaintenanceApiSetRequest(address));
            setUriString.AppendFormat("?{0}", parameters[0]);
            if (parameters.Count > 1)
            {
                for (int i = 1; i < parameters.Count; i++)
                {
                    setUriString.AppendFormat("&{0}", parameters[i]);
                }
            }

            return setUriString.ToString();
        }

        private static string BaseMaintenanceApiSetRequest(IPAddress address)
        {
            return string.Format("http://{0}/params/set.cgi", address);
        }

        /// <summary>
        /// Joins name and value with "="; the value is written as given.
        /// </summary>
        private static string ParamPair(string name, string value)
        {
            return string.Format("{0}={1}", name, value);
        }

        /// <summary>
        /// POSIX:LOCAL is checked first. A string with neither prefix leaves the offset and DST
        /// fields untouched.
        /// </summary>
        private static void FillTimeZoneAndDstSettings(ref HttpApiParameter data, string timeZone, string dstActive)
        {
            if (timeZone.StartsWith(POSIX_LOCAL))
            {
                FillTimeZoneAndDstSettingsNewWay(ref data, timeZone);
                return;
            }
            if (timeZone.StartsWith(GMT))
            {
                FillTimeZoneAndDstSettingsOldWay(ref data, timeZone, dstActive);
            }
        }

        /// <summary>
        /// Example: "POSIX:LOCAL-01:00LOCAL_DST,M3.5.0/2,M10.5.0/3" loses its prefix. The part
        /// before LOCAL_DST, "-01:00", parses to minus one hour and is negated to plus one hour.
        /// The remaining ",M3.5.0/2,M10.5.0/3" splits into the two change rules.
        /// </summary>
        private static void FillTimeZoneAndDstSettingsNewWay(ref HttpApiParameter data, string timeZone)
        {
            timeZone = timeZone.Remove(0, POSIX_LOCAL.Length);

            int index = timeZone.IndexOf(LOCAL_DST);
            // Without LOCAL_DST nothing is set; without exactly two rules only the offset is set.
            if (index < 0)
                return;
            string posix = timeZone.Substring(0, index);
            data.TimeZoneGmtOffset = ConvertStringToTimeSpan(posix).Negate();

            timeZone = timeZone.Remove(0, index + LOCAL_DST.Length);

            string[] dstChangeDates = timeZone.Split(new [] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (dstChangeDates.Length != 2)
                return;
            data.DstInfo.StartDate = ConvertStringToDstChangeDate(dstChangeDates[0]);
            data.DstInfo.EndDate = ConvertStringToDstChangeDate(dstChangeDates[1]);
            data.DstInfo.Enabled = true;
            data.DstInfo.SupportsCustomOffset = false;
            // The string carries no DST offset of its own, so Offset is fixed at one hour and
            // SupportsCustomOffset is cleared.
            data.DstInfo.Offset = new TimeSpan(1, 0, 0);
        }

        /// <summary>
        /// Example: "GMT+05:30" becomes "+05:30" and parses to plus five hours thirty. DST is only
        /// flagged on or off, from the exact string "True".
        /// </summary>
        private static void FillTimeZoneAndDstSettingsOldWay(ref HttpApiParameter data, string timeZone, string dstActive)
        {
            timeZone = timeZone.Remove(0, GMT.Length);
            data.TimeZoneGmtOffset = ConvertStringToTimeSpan(timeZone);
            data.DstInfo.Enabled = dstActive.Equals("True");
        }

        /// <summary>
        /// The first character is always removed and only "+" gives a positive result. So "-03:30"
        /// gives minus three hours thirty, and "03:00" becomes "3:00", negated to minus three
        /// hours. Anything not in hours:minutes form after that gives TimeSpan.Zero.
        /// </summary>
        private static TimeSpan ConvertStringToTimeSpan(string offset)
        {
            bool signPlus = offset.StartsWith("+");
            offset = offset.Remove(0, 1);

            string[] split = offset.Split(new[]{':'});
            int hours, mins;

            if (split.Length != 2 || !int.TryParse(split[0], out hours) || !int.TryParse(split[1], out mins))
                return new TimeSpan();

            TimeSpan ts = new TimeSpan(hours, mins, 0);

            return signPlus ? ts : ts.Negate();
        }

        /// <summary>
        /// The format written follows device.DstInfo.AdvancedSettingsSupported, as filled by
        /// FillAdvancedDstSettingsSupported, not the dstInfo argument.
        /// </summary>
        private static void AddTimeZoneAndDstInfo(ref List<string> parameters, Device device,
            TimeSpan gmtOffset, DaylightSavingsTimeInfo dstInfo)
        {
            if (device.DstInfo.AdvancedSettingsSupported)
            {
                AddTimezoneAndDstInfoNewWay(ref parameters, gmtOffset, dstInfo);
                return;
            }
            AddTimezoneAndDstInfoOldWay(ref parameters, gmtOffset, dstInfo);
        }

        /// <summary>
        /// With DST off, the GMT form is written even in this branch. With DST on, the offset is
        /// negated before formatting, mirroring the Negate in FillTimeZoneAndDstSettingsNewWay, and
        /// the two rules follow LOCAL_DST, separated by commas. The whole string is URL-encoded
        /// once.
        /// </summary>
        private static void AddTimezoneAndDstInfoNewWay(ref List<string> parameters, TimeSpan gmtOffset, DaylightSavingsTimeInfo dstInfo)
        {
            string tz;
            if (!dstInfo.Enabled)
            {
                tz = GetTimeZoneOldWay(gmtOffset);
            }
            else
            {
                string formatGmtPart = string.Format("{0}{1}", POSIX_LOCAL,
                    TimeSpanConvert.HoursMinutesToString(gmtOffset.Negate(), false, true));
                string formatDstPart = string.Format("{0},{1},{2}", LOCAL_DST,
                    ConvertDstChangeDateToString(dstInfo.StartDate),
                    ConvertDstChangeDateToString(dstInfo.EndDate));
                tz = HttpUtility.UrlEncode(formatGmtPart + formatDstPart);
            }
            parameters.Add(ParamPair(PARAM_DATETIME_TIMEZONE, tz));
        }

        /// <summary>
        /// Parses a rule like "M3.5.0/2" into month 3, the last week (POSIX week 5), day 0
        /// (Sunday) and 2 o'clock. The leading "M" is dropped. If any part is missing or not a
        /// number, the fields filled so far are kept and the rest stay at their defaults.
        /// </summary>
        private static DstChangeDate ConvertStringToDstChangeDate(string rule)
        {
            DstChangeDate dcd = new DstChangeDate();
            // The rules come from a split that drops empty entries, so there is at least one
            // character to remove.
            rule = rule.Remove(0, 1);
            string[] parts = rule.Split(new [] { '.', '/' });
            try
            {
                dcd.Month = int.Parse(parts[0]);
                dcd.Week = parts[1] == "5" ? DstWeek.Last : (DstWeek) int.Parse(parts[1]);
                dcd.Day = (DayOfWeek) int.Parse(parts[2]);
                dcd.Time = new TimeSpan(int.Parse(parts[3]), 0, 0);
            }
            catch
            {
            }
            return dcd;
        }

        /// <summary>
        /// Inverse of ConvertStringToDstChangeDate. Only whole hours are written, so the minutes of
        /// Time are lost; for example, month 10, last week, Sunday, 3:00 gives "M10.5.0/3".
        /// </summary>
        private static string ConvertDstChangeDateToString(DstChangeDate changeDate)
        {
            return string.Format("M{0}.{1}.{2}/{3}", 
                changeDate.Month, changeDate.Week == DstWeek.Last ? 5 : (int) changeDate.Week, (int) changeDate.Day, changeDate.Time.Hours);
        }

        /// <summary>
        /// The GMT format needs two parameters: the zone string and the DST on/off flag as "True"
        /// or "False".
        /// </summary>
        private static void AddTimezoneAndDstInfoOldWay(ref List<string> parameters, TimeSpan gmtOffset, DaylightSavingsTimeInfo dstInfo)
        {
            parameters.Add(ParamPair(PARAM_DATETIME_TIMEZONE, GetTimeZoneOldWay(gmtOffset)));
            parameters.Add(ParamPair(PARAM_DATETIME_DST_ACTIVE, dstInfo.Enabled ? "True" : "False"));
        }

        /// <summary>
        /// "GMT" followed by the offset text from TimeSpanConvert.HoursMinutesToString, URL-encoded
        /// because it goes into a query string.
        /// </summary>
        private static string GetTimeZoneOldWay(TimeSpan gmtOffset)
        {
            string formatTimezone = string.Format("{0}{1}", GMT, 
                TimeSpanConvert.HoursMinutesToString(gmtOffset, false, true));
            return HttpUtility.UrlEncode(formatTimezone);
        }
    }
}
