/*
 * Builds and sends HTTP requests to a networked device's param.cgi, date.cgi, pwdgrp.cgi,
 * upload.cgi and upgrade scripts, and reads device settings back from the replies. Each request
 * method stores Target, RequestType and Error on this instance, then assembles a URL of the form
 * http, the device address, the device's OemHttpApiInterface path segment and a script with its
 * query. Most methods start an asynchronous HttpApi call whose completion goes to
 * OEMAsyncRequestCompleted, which switches on RequestType to parse the reply and then raises the
 * request-completed event. GetAllPlainSettings and AfterUpgrade run synchronously and return an
 * ErrorCode. Private static helpers convert time zones, DST rules and time spans between .NET
 * values and the device's query-string text.
 */
using System.Collections.Generic;
using System.Globalization;
using Obnenex.SA.ArcsDriver.Common;
using System;
using System.IO;
using System.Net;
using System.Text;
using Obnenex.OM.Logging;
using System.Windows.Forms;
using System.Web;

namespace DordaNex
{
    //OEM http api command class
    public class OemHttpApiParameter : HttpApiParameter
    {
        public static readonly string OEMPROTOCOLONE = "obnenex-cgi";
        public static readonly string OEMPROTOCOLTWO = "cgi-bin";

        //override ipaddressset
        public override void IpAddressSet(Device target, IPAddress ipAddress, IPAddress netmask, IPAddress gateway, bool dhcpOn)
        {
            // Every request method sets these instance fields first, so a second call on the same
            // instance before the first completes overwrites RequestType, which the completion
            // handler switches on.
            Target = target;
            string protocol = target.OemHttpApiInterface;
            NewIpAddress = ipAddress;
            NewGateway = gateway;
            NewSubnetMask = netmask;
            // IPADDRESSSET has an empty case in OEMAsyncRequestCompleted, so its reply is not
            // parsed; only Error is set there from the transport result.
            RequestType = OpType.IPADDRESSSET;
            Error = ErrorCode.OK;
            //build the command
            StringBuilder urlString = new StringBuilder();
            HttpApi httpApi = new HttpApi(m_log);

           

            urlString.Append("http://");
            urlString.Append(Target.IPAddress.ToString());
            urlString.Append("/");
            urlString.Append(protocol);
            // With DHCP on, only BootProto=dhcp is sent; the address, mask and gateway are still
            // stored on this instance but are not put in the URL.
            if (dhcpOn)
            {
                urlString.Append("/admin/param.cgi?action=update&Network.BootProto=dhcp");
            }
            else
            {
                // Static mode sends the address, SubnetMask, DefaultRouter and BootProto=none
                // together in one update query, joined with ampersands.
                urlString.Append("/admin/param.cgi?action=update&Network.IPAddress=");
                urlString.Append(ipAddress.ToString());
                urlString.Append("&Network.SubnetMask=");
           
                urlString.Append(NewSubnetMask.ToString());
                urlString.Append("&Network.DefaultRouter=");
                urlString.Append(NewGateway.ToString());
                urlString.Append("&Network.BootProto=none");
            }

            //hook the async request completed event.
            httpApi.GetPostHTTPVarsAsyncCompleted += OEMAsyncRequestCompleted;
            //async call
            httpApi.GetHTTPVarsAsync("Network.1.CurrentIpAddress", urlString.ToString(), target, this, false);
        }


        //Post a file to Oem device asynchronously.
        public void PostFile(Device target, string FileName)
        {
            // POSTFILENAME has no case of its own in OEMAsyncRequestCompleted, so it reaches the
            // default branch. That branch throws NotImplementedException, which is caught, and
            // Error is then set from the transport exception and the HTTP status.
            Target = target;
            string protocol = target.OemHttpApiInterface;
            RequestType = OpType.POSTFILENAME;
            
            Error = ErrorCode.OK;
            //build the command
            StringBuilder urlString = new StringBuilder();
            urlString.Append("http://");
            urlString.Append(Target.IPAddress);
            urlString.Append("/");
            urlString.Append(protocol);

            // Unlike the other requests, this URL has no query string, and the call passes true as
            // its last argument where the others pass false.
            urlString.Append("/upload.cgi");

            HttpApi httpApi = new HttpApi(m_log);
            //hook the async request completed event.
            httpApi.GetPostHTTPVarsAsyncCompleted += OEMAsyncRequestCompleted;
            //async call
            httpApi.PostHTTPVarsAsync("", urlString.ToString(), FileName, target, this, true);
        }

        // Handles the response and populates the target with the response values.
        protected void OEMAsyncRequestCompleted(object sender, HTTPVarsEventArgs e){
            // Nothing in this method sets bRaiseEvent to false, so every path that reaches the end
            // raises completion.
            bool bRaiseEvent = true;
            // The request's fields are read from and written to the object carried as UserState,
            // not from this instance's own fields. Vars is the one exception.
            HttpApiParameter target = (HttpApiParameter)e.UserState;

            //Response
            try
            {
                //Check for exceptions
                if (e.Error != null)
                {
                    // A transport error is turned into KeyNotFoundException so that control jumps
                    // straight to the matching catch. The reply is not parsed, and Error is
                    // derived from e.exception and e.StatusCode.
                    throw new KeyNotFoundException();
                }

                // Cases that throw NotImplementedException skip parsing. This covers SUBNETMASKSET
                // from SubnetMaskSet, and PASSWORDSET and POSTFILENAME through the default branch.
                // The catch below still sets Error and completion is still raised.
                switch (target.RequestType)
                {
                    case OpType.BASICSETTINGSGET:
                        // An empty reply leaves every target field as it was and falls through to
                        // the Error conversion.
                        if (e.HTTPVars.Count > 0)
                        {
                            target.UnitName = e.HTTPVars["root.Network.HostName"];
                            target.ModelName = e.HTTPVars["root.Brand.ProdShortName"];
                            target.FirmwareVersion = e.HTTPVars["root.Properties.Firmware.Version"];
                            target.CompanyName = e.HTTPVars["root.Brand.Brand"];
                            // The comparison is exact and case-sensitive, so any BootProto value
                            // other than "dhcp", such as "none", counts as DHCP off.
                            target.DHCPOn = ("dhcp" == e.HTTPVars["root.Network.BootProto"]);
                            // The gateway is read only in static mode. Under DHCP, NewGateway
                            // keeps whatever value it had before.
                            if (!target.DHCPOn)
                            {
                                target.NewGateway = IPAddress.Parse(e.HTTPVars["root.Network.DefaultRouter"]);
                            }
                            // IPAddress.Parse throws FormatException on an empty or malformed
                            // mask (or router above), caught below.
                            target.NewSubnetMask = IPAddress.Parse(e.HTTPVars["root.Network.SubnetMask"]);

                            // NTP is on only when SynSource is exactly "NTP"; any other source
                            // leaves NTPOn false.
                            target.NTPOn = ("NTP" == e.HTTPVars["root.Time.SynSource"]);
                            target.NTPServer = e.HTTPVars["root.Time.NTP.Server"];

                            string pollPeriod = e.HTTPVars["root.Time.NTP.Update"];
                            // This matches by substring, in the same terms SetNTPServer sends for
                            // updateinterval. For example, "hour" gives 3600 seconds, "day" 86400
                            // and "week" 604800 (7 × 86400).
                            if (pollPeriod.Contains("hour"))
                            {
                                target.NTPPollPeriod = 3600;
                            }
                            else if (pollPeriod.Contains("day"))
                            {
                                target.NTPPollPeriod = 86400;
                            }
                            else if (pollPeriod.Contains("week"))
                            {
                                target.NTPPollPeriod = 604800;
                            }
                            else
                            {
                                // Any other text falls back to one day, the same value as "day".
                                target.NTPPollPeriod = 86400;
                            }

                            // For example, "GMT+1" becomes one hour, while "GMT" alone or a value
                            // without the GMT prefix becomes zero.
                            target.TimeZoneGmtOffset = ConvertTimeZoneStringToTimeSpan(e.HTTPVars["root.Time.TimeZone"]);

                            // The changes below are made through dstInfo, which refers to whatever
                            // target.DstInfo returned.
                            var dstInfo = target.DstInfo;
                            dstInfo.Enabled = "yes" == e.HTTPVars["root.Time.DST.Enabled"];
                            dstInfo.AdvancedSettingsSupported = true;
                            dstInfo.SupportsCustomOffset = true;

                            dstInfo.Offset = ConvertStringToTimeSpan(e.HTTPVars["root.Time.DST.Offset"]);
                            // Counting from 1
                            int month;
                            // The device counts months from 0 to 11, so a StartMonth of "2"
                            // becomes Month 3. If the text does not parse, the previous Month is
                            // kept.
                            if (Int32.TryParse(e.HTTPVars["root.Time.DST.StartMonth"], out month))
                            {
                                dstInfo.StartDate.Month = month + 1;
                            }
                            int day;
                            // The device's day number is cast directly to DayOfWeek, so 0 means
                            // Sunday and 6 means Saturday.
                            if (Int32.TryParse(e.HTTPVars["root.Time.DST.StartDay"], out day))
                            {
                                dstInfo.StartDate.Day = (DayOfWeek)day;
                            }
                            // The same parsing is applied to the start and stop groups, and
                            // GetStartEndQuery writes the same fields back in the opposite
                            // direction.
                            dstInfo.StartDate.Week = ConvertTypeOfDayToWeek(e.HTTPVars["root.Time.DST.StartTypeOfDate"]);
                            dstInfo.StartDate.Time = ConvertStringToTimeSpan(e.HTTPVars["root.Time.DST.StartTime"]);

                            // Counting from 1
                            if (Int32.TryParse(e.HTTPVars["root.Time.DST.StopMonth"], out month))
                            {
                                // As with the start month, the device's 0 to 11 month is shifted
                                // to 1 to 12 here and shifted back by GetStartEndQuery.
                                dstInfo.EndDate.Month = month + 1;
                            }
                            if (Int32.TryParse(e.HTTPVars["root.Time.DST.StopDay"], out day))
                            {
                                dstInfo.EndDate.Day = (DayOfWeek) day;
                            }
                            dstInfo.EndDate.Week = ConvertTypeOfDayToWeek(e.HTTPVars["root.Time.DST.StopTypeOfDate"]);
                            dstInfo.EndDate.Time = ConvertStringToTimeSpan(e.HTTPVars["root.Time.DST.StopTime"]);
                        }
                        break;
                    // These operation types have no reply handling. The throw lands in the
                    // NotImplementedException catch, so Error still comes from the transport
                    // result and completion is still raised.
                    case OpType.BOOTDEVICE:
                        throw new NotImplementedException();
                    case OpType.BOOTDEVICEAFTERIPADDRESSSET:
                        throw new NotImplementedException();
                    case OpType.UNITNAMEGET:
                        throw new NotImplementedException();
                    case OpType.IDENTIFYDEVICE:
                        throw new NotImplementedException();
                    case OpType.IDENTIFYCAPABILITYGET:
                        throw new NotImplementedException();
                    case OpType.SUBNETMASKSET:
                        throw new NotImplementedException();
                    case OpType.SUBNETMASKGET:
                        throw new NotImplementedException();
                    // Both the full listing and the eth0 network listing store the raw variables
                    // unchanged, without picking out any key.
                    case OpType.ALLSETTINGSGET:
                    case OpType.NETWORKGET:
                        if (e.HTTPVars.Count > 0)
                        {
                            // The variables are stored on this instance's Vars rather than on
                            // target, and only when the reply is non-empty. An empty reply keeps
                            // the previous Vars.
                            Vars = e.HTTPVars;
                        }
                        break;
                    case OpType.GENERALGET:
                        throw new NotImplementedException();
                    case OpType.ALARMSTATUSGET:
                        throw new NotImplementedException();
                    // For these write requests the reply is ignored, and success or failure is
                    // judged only by the conversion below.
                    case OpType.IPADDRESSSET:
                    case OpType.UNITNAMESET:
                    case OpType.SETDATETIME:
                    case OpType.TREEKEYSET:
                    case OpType.ALLSETTINGSSET:
                        break;
                    // Any RequestType not listed above, including PASSWORDSET, POSTFILENAME,
                    // BEFOREUPGRADE and AFTERUPGRADE, ends up here.
                    default:
                        throw new NotImplementedException();
                }//switch end

                // This runs only after the switch completed without throwing, and it maps
                // e.exception and e.StatusCode to the ErrorCode reported to the caller.
                target.Error = ConvertHttpApiExceptionToErrorCode(e.exception, e.StatusCode);
            }catch(KeyNotFoundException){
                target.Error = ConvertHttpApiExceptionToErrorCode(e.exception, e.StatusCode);
            }catch(NotImplementedException){
                target.Error = ConvertHttpApiExceptionToErrorCode(e.exception, e.StatusCode);
            }catch(FormatException ex){
                // An empty or malformed mask or router: the reply cannot be used.
                target.Error = ConvertHttpApiExceptionToErrorCode(ex, e.StatusCode);
            }

            // Completion is raised after the normal path and after each caught exception type.
            // The caller therefore gets a result even when parsing failed.
            if (bRaiseEvent)
            {
                RaiseRequestCompleted(target);
            }
        }


        /// <summary>
        ///Sets the SubnetMask on the specified target.
        /// </summary>
        /// <param name="target">The target to set SubnetMask on.</param>
        /// <param name="SubnetMask">The SubnetMask to set.</param>
        public void SubnetMaskSet(Device target, IPAddress SubnetMask)
        {
            // UnitName is cleared and the new mask is stored on this instance before the request
            // is sent.
            Target = target;
            string protocol = target.OemHttpApiInterface;
            NewSubnetMask = SubnetMask;
            UnitName = "";
            // OEMAsyncRequestCompleted throws NotImplementedException for this type, so the
            // outcome is reported only through Error, derived from the transport result.
            RequestType = OpType.SUBNETMASKSET;
            Error = ErrorCode.OK;
            //build the command
            HttpApi httpApi = new HttpApi(m_log);
            //hook the async request completed event.
            httpApi.GetPostHTTPVarsAsyncCompleted += OEMAsyncRequestCompleted;
            //build the url
            StringBuilder urlString = new StringBuilder();
            urlString.Append("http://");
            urlString.Append(Target.IPAddress.ToString());
            urlString.Append("/");
            urlString.Append(protocol);
            urlString.Append("/admin/param.cgi?action=update&group=Network&Network.SubnetMask=");
            urlString.Append(SubnetMask.ToString());

            //async call
            httpApi.GetHTTPVarsAsync("", urlString.ToString(), target, this, false);
        }


        //set creds
        public void setUsernamePassword(Device target, string Username, string Password)
        {
            // No protocol field holds the new credentials; they travel only in the URL.
            Target = target;
            string protocol = target.OemHttpApiInterface;
            UnitName = "";
            RequestType = OpType.PASSWORDSET;
            Error = ErrorCode.OK;
            //build the command
            HttpApi httpApi = new HttpApi(m_log);
            //hook the async request completed event.
            httpApi.GetPostHTTPVarsAsyncCompleted += OEMAsyncRequestCompleted;
            //build the url
            StringBuilder urlString = new StringBuilder();
            urlString.Append("http://");
            urlString.Append(Target.IPAddress.ToString());
            urlString.Append("/");
            urlString.Append(protocol);
            urlString.Append("/admin/pwdgrp.cgi?action=update&user=");
            // Both values are URL-encoded, so characters such as & or = in a name or password
            // cannot split the query.
            urlString.Append(HttpUtility.UrlEncode(Username));
            urlString.Append("&pwd=");
            urlString.Append(HttpUtility.UrlEncode(Password));

            //async call
            httpApi.GetHTTPVarsAsync("", urlString.ToString(), target, this, false);
        }
        #region Unit Name

        /// <summary>
        /// Sets the name of the unit on the specified date.cgi
        /// </summary>
        /// <param name="target">The target which to set the unit name on.</param>
        /// <param name="name">The name given to diplay on web interface.</param>
        public override void UnitNameSet( Device target, string name){
            // The name is stored in UnitName before sending. This instance keeps it even if the
            // device rejects the change.
            Target = target;
            string protocol = target.OemHttpApiInterface;
            UnitName = name;
            RequestType = OpType.UNITNAMESET;
            Error = ErrorCode.OK;

            //build the command
            HttpApi httpApi = new HttpApi(m_log);
            //hook the async request completed event.
            httpApi.GetPostHTTPVarsAsyncCompleted += OEMAsyncRequestCompleted;

            //build the url
            StringBuilder urlString = new StringBuilder();
            urlString.Append("http://");
            urlString.Append(Target.IPAddress);
            urlString.Append("/");
            urlString.Append(protocol);
            // The hostname goes to date.cgi, not to param.cgi, and is URL-encoded.
            urlString.Append("/date.cgi?system_hostname=");
            urlString.Append(HttpUtility.UrlEncode(name));
            //async call
            httpApi.GetHTTPVarsAsync("", urlString.ToString(), target, this, false);
        }
        #endregion

        //get netwrok...
        public void NetworkGet(Device target)
        {
            // The reply is handled by the shared ALLSETTINGSGET/NETWORKGET case, which stores the
            // variables in Vars.
            Target = target;
            string protocol = Target.OemHttpApiInterface;
            RequestType = OpType.NETWORKGET;
            Error = ErrorCode.OK;

            //build the command
            HttpApi httpApi = new HttpApi(m_log);
            //hook the async request completed event.
            httpApi.GetPostHTTPVarsAsyncCompleted += OEMAsyncRequestCompleted;

            //build the url
            StringBuilder urlString = new StringBuilder();
            urlString.Append("http://");
            urlString.Append(Target.IPAddress);
            urlString.Append("/");
            urlString.Append(protocol);
            // Only the Network.eth0 group is listed, as opposed to the unfiltered list in
            // GetAllSettings.
            urlString.Append("/admin/param.cgi?action=list&group=Network.eth0");
            //async call
            httpApi.GetHTTPVarsAsync("", urlString.ToString(), target, this, false);
        }

        #region get all settings

        /// <summary>
        /// quaries the Oem for all setting under the group "list"
        /// </summary>
        /// <param name="inTarget"></param>
        public override void GetAllSettings(Device inTarget)
        {
            // The device is passed to the call here as inTarget; Target refers to the same object.
            Target = inTarget;
            string protocol = Target.OemHttpApiInterface;
            RequestType = OpType.ALLSETTINGSGET;
            Error = ErrorCode.OK;

            //build the command
            HttpApi httpApi = new HttpApi(m_log);
            //hook the async request completed event.
            httpApi.GetPostHTTPVarsAsyncCompleted += OEMAsyncRequestCompleted;

            //build the url
            StringBuilder urlString = new StringBuilder();
            urlString.Append("http://");
            urlString.Append(Target.IPAddress);
            urlString.Append("/");
            urlString.Append(protocol);
            // With no group filter, the device is asked for its whole parameter list, and the
            // variables end up in Vars.
            urlString.Append("/admin/param.cgi?action=list");
            //async call
            httpApi.GetHTTPVarsAsync("", urlString.ToString(), inTarget, this, false);
        }
        #endregion

        #region get basic settings

        /// <summary>
        /// quaries the Oem for basic settings. Settings from Time, Network, Brand, Version and  dhcp
        /// </summary>
        /// <param name="target">the device target</param>
        public override void GetBasicSettings(Device target)
        {
            // The groups requested here line up with the keys that the BASICSETTINGSGET case
            // reads, for example root.Network.HostName and root.Time.*.
            Target = target;
            string protocol = Target.OemHttpApiInterface;
            RequestType = OpType.BASICSETTINGSGET;
            Error = ErrorCode.OK;

            //build the command
            HttpApi httpApi = new HttpApi(m_log);
            //hook the async request completed event.
            httpApi.GetPostHTTPVarsAsyncCompleted += OEMAsyncRequestCompleted;

            //build the url
            StringBuilder urlString = new StringBuilder();
            urlString.Append("http://");
            urlString.Append(Target.IPAddress);
            urlString.Append("/");
            urlString.Append(protocol);
            // Each group is sent as a separate repeated group= parameter and joined with a literal
            // ampersand; the last one has no trailing ampersand.
            urlString.Append("/admin/param.cgi?action=list&");
            urlString.Append("group=Time&");
            urlString.Append("group=Network.HostName&");
            urlString.Append("group=Brand.ProdShortName&");
            urlString.Append("group=Brand.Brand&");
            urlString.Append("group=Properties.Firmware.Version&");
            urlString.Append("group=Network.DefaultRouter&");
            urlString.Append("group=Network.BootProto&");
            urlString.Append("group=Network.SubnetMask");

            //async call
            httpApi.GetHTTPVarsAsync("", urlString.ToString(), target, this, false);
        }
        #endregion

        #region get all plain settings

        /// <summary>
        /// Queries the Oem for all Parameters and the corresponding Values in the private structure.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="responseLines">The response lines, one for each Param Value</param>
        /// <returns>Error Code</returns>
        public override ErrorCode GetAllPlainSettings(Device device, ref List<string> responseLines)
        {
            // This runs synchronously on the calling thread, uses no completion event and returns
            // the result directly.
            Target = device;
            RequestType = OpType.ALLSETTINGSGET;
            string protocol = device.OemHttpApiInterface;
            // Error starts as INCOMPATIBLE_DEVICE, so a failure that is not a WebException leaves
            // that value and the method returns it.
            Error = ErrorCode.INCOMPATIBLE_DEVICE;

            //build the command
            HttpApi httpApi = new HttpApi(m_log);

            //build the url
            StringBuilder urlString = new StringBuilder();
            urlString.Append("http://");
            urlString.Append(Target.IPAddress);
            urlString.Append("/");
            urlString.Append(protocol);
            urlString.Append("/admin/param.cgi?action=list");
            //Set the target url
            Uri targetUrl = new Uri(urlString.ToString());
            // statusCode is passed by ref, so the HTTP status set by the request is what the
            // conversion reads, both on success and when a WebException is thrown.
            HttpStatusCode statusCode = HttpStatusCode.OK;
            try{
                //Perform the query
                responseLines = httpApi.ExecuteHTTPGetRequest(targetUrl, Target.UserName, Target.Password, ref statusCode);
                //Parse the result to an Error Code
                Error = ConvertHttpApiExceptionToErrorCode(new WebException(), statusCode);
                //Return Error Code
                return Error;
            }catch(Exception e){
                //Assign the Error Code
                if (e.GetType() == typeof (WebException))
                {  
                    // This branch runs only when the exception is exactly WebException; a type
                    // derived from it fails the equality test and keeps INCOMPATIBLE_DEVICE.
                    Error = ConvertHttpApiExceptionToErrorCode(e, statusCode);
                }
            }
            //Return Error Code
            return Error;
        }
        #endregion

        /// <summary>
        /// Calls begintoupgrade.cgi on the device asynchronously.
        /// </summary>
        /// <param name="device"></param>
        public void BeforeUpgrade(Device device)
        {
            // BEFOREUPGRADE has no case in OEMAsyncRequestCompleted, but this request is hooked to
            // BeforeUpgradeAsyncCompleted instead.
            Target = device;
            string protocol = device.OemHttpApiInterface;
            RequestType = OpType.BEFOREUPGRADE;
            Error = ErrorCode.OK;
            HttpStatusCode statusCode = HttpStatusCode.OK;
            //build the command
            HttpApi httpApi = new HttpApi(m_log);

            //build the url
            StringBuilder urlString = new StringBuilder();
            urlString.Append("http://");
            urlString.Append(Target.IPAddress);
            urlString.Append("/");
            urlString.Append(protocol);
            urlString.Append("/begintoupgrade.cgi");

            // The try block covers only hooking the handler and starting the call. Errors that
            // arrive later are reported through BeforeUpgradeAsyncCompleted, not through this
            // catch.
            try
            {
                // The handler is attached before the call starts, so a reply that completes
                // quickly still reaches it.
                httpApi.GetPostHTTPVarsAsyncCompleted += BeforeUpgradeAsyncCompleted;
                httpApi.GetHTTPVarsAsync("", urlString.ToString(), device, this, false);
            }
            catch (Exception e)
            {
                if (e.GetType() == typeof(WebException))
                {
                    Error = ConvertHttpApiExceptionToErrorCode(e, statusCode);
                }
            }
        }

        /// <summary>
        /// Calls doupgrade.cgi on the device.
        /// </summary>
        /// <param name="device"></param>
        public ErrorCode AfterUpgrade(Device device)
        {
            // This sends a synchronous POST to doupgrade.cgi with an empty body and the device's
            // credentials, then returns the resulting ErrorCode.
            Target = device;
            string protocol = device.OemHttpApiInterface;
            RequestType = OpType.AFTERUPGRADE;
            Error = ErrorCode.OK;
            HttpStatusCode statusCode = HttpStatusCode.OK;
            //build the command
            HttpApi httpApi = new HttpApi(m_log);

            //build the url
            StringBuilder urlString = new StringBuilder();
            urlString.Append("http://");
            urlString.Append(Target.IPAddress);
            urlString.Append("/");
            urlString.Append(protocol);
            urlString.Append("/doupgrade.cgi");

            //Set the target url
            Uri targetUrl = new Uri(urlString.ToString());
            try
            {
                // The return value is not used. A call that returns without throwing leaves Error
                // as OK.
                httpApi.ExecuteHTTPPostRequest(targetUrl, "", device.UserName, device.Password, ref statusCode);
            }
            catch (Exception e)
            {
                // Only an exception whose type is exactly WebException is mapped using statusCode.
                // Every other failure, including a derived type, becomes INCOMPATIBLE_DEVICE.
                if (e.GetType() == typeof(WebException))
                {
                    Error = ConvertHttpApiExceptionToErrorCode(e, statusCode);
                }
                else
                {
                    Error = ErrorCode.INCOMPATIBLE_DEVICE;
                }
            }
            // The same value is also left in the Error field.
            return Error;
        }
        #region setdatetime

        /// <summary>
        /// Sets the date and / or time on a target
        /// </summary>
        /// <param name="device"></param>
        /// <param name="dateTime"></param>
        /// <param name="sync"></param>
        /// <param name="timeZoneGmtOffset"></param>
        /// <param name="dstInfo"></param>
        public override void SetDateTime(Device device, DateTime dateTime, bool sync, TimeSpan timeZoneGmtOffset, DaylightSavingsTimeInfo dstInfo)
        {
            //sets the date and / or time on a target
            Target = device;
            // The reply is handled by SetDateTimeAsyncCompleted rather than by the shared
            // OEMAsyncRequestCompleted.
            string protocol = device.OemHttpApiInterface;
            RequestType = OpType.SETDATETIME;
            Error = ErrorCode.OK;
            //build the command
            HttpApi httpApi = new HttpApi(m_log);
            //hook the async request completed event.
            httpApi.GetPostHTTPVarsAsyncCompleted += SetDateTimeAsyncCompleted;

            //build the url
            StringBuilder urlString = new StringBuilder();
            urlString.Append("http://");
            urlString.Append(Target.IPAddress);
            urlString.Append("/");
            urlString.Append(protocol);
            urlString.Append("/date.cgi?");
            // The time zone always comes first, directly after the question mark, so every later
            // parameter starts with an ampersand.
            urlString.Append(GetPartialTimeZoneQuery(timeZoneGmtOffset));
            // In sync mode the value is sent as pcdate/pctime with method=sync. In manual mode the
            // same formatted value is sent as system_date/system_time with method=manu.
            if (sync)
            {
                urlString.Append("&");
                urlString.Append("method=sync");
                urlString.Append("&");
                urlString.Append("pcdate=");
                // The date is sent as four-digit year, month and day separated by %2F, the
                // URL-encoded slash. The time is sent as 24-hour HH, mm and ss separated by %3A,
                // the encoded colon.
                urlString.Append(dateTime.ToString("yyyy"));
                urlString.Append("%2F");
                urlString.Append(dateTime.ToString("MM"));
                urlString.Append("%2F");
                urlString.Append(dateTime.ToString("dd"));
                urlString.Append("&");
                urlString.Append("pctime=");
                urlString.Append(dateTime.ToString("HH"));
                urlString.Append("%3A");
                urlString.Append(dateTime.ToString("mm"));
                urlString.Append("%3A");
                urlString.Append(dateTime.ToString("ss"));
            }
            else
            {
                urlString.Append("&");
                urlString.Append("method=manu");
                urlString.Append("&");
                urlString.Append("system_date=");
                urlString.Append(dateTime.ToString("yyyy"));
                urlString.Append("%2F");
                urlString.Append(dateTime.ToString("MM"));
                urlString.Append("%2F");
                urlString.Append(dateTime.ToString("dd"));
                urlString.Append("&");
                urlString.Append("system_time=");
                urlString.Append(dateTime.ToString("HH"));
                urlString.Append("%3A");
                urlString.Append(dateTime.ToString("mm"));
                urlString.Append("%3A");
                urlString.Append(dateTime.ToString("ss"));
            }
            // When DST is disabled this appends nothing, so no dst_ parameters are sent.
            urlString.Append(GetDstQueryString(dstInfo));
            //async call
            httpApi.GetHTTPVarsAsync("", urlString.ToString(), device, this, false);
        }
        #endregion
        #region set ntpserver

        /// <summary>
        /// Sets the NTP server on a target
        /// </summary>
        /// <param name="device"></param>
        /// <param name="ntpServer"></param>
        /// <param name="update"></param>
        /// <param name="timeZoneGmtOffset"></param>
        /// <param name="dstInfo"></param>
        public override void SetNTPServer(Device device, IPAddress ntpServer, NtpUpdateInterval update, TimeSpan timeZoneGmtOffset, DaylightSavingsTimeInfo dstInfo)
        {
            // This uses the same date.cgi endpoint and the same completion handler as SetDateTime,
            // but sends method=auto with an NTP address.
            Target = device;
            string protocol = device.OemHttpApiInterface;
            // RequestType is set to SETDATETIME, not to a separate NTP type.
            RequestType = OpType.SETDATETIME;
            Error = ErrorCode.OK;
            //build the command
            HttpApi httpApi = new HttpApi(m_log);
            //hook the async request completed event.
            httpApi.GetPostHTTPVarsAsyncCompleted += SetDateTimeAsyncCompleted;

            //build the url
            StringBuilder urlString = new StringBuilder();
            urlString.Append("http://");
            urlString.Append(Target.IPAddress);
            urlString.Append("/");
            urlString.Append(protocol);
            urlString.Append("/date.cgi?");
            // The time zone is sent first, in the same way as in SetDateTime.
            urlString.Append(GetPartialTimeZoneQuery(timeZoneGmtOffset));
            urlString.Append("&");
            urlString.Append("method=auto");
            urlString.Append("&");
            urlString.Append("ntpaddr=");
            urlString.Append(ntpServer.ToString());
            urlString.Append("&");
            urlString.Append("updateinterval=");
            // The words sent here are the ones the BASICSETTINGSGET parsing looks for. Any other
            // NtpUpdateInterval value leaves updateinterval empty.
            switch (update)
            {
                case NtpUpdateInterval.HOUR:
                    urlString.Append("hour");
                    break;
                case NtpUpdateInterval.DAY:
                    urlString.Append("day");
                    break;
                case NtpUpdateInterval.WEEK:
                    urlString.Append("week");
                    break;
            }
            // The DST block goes last. It is an empty string when dstInfo is disabled.
            urlString.Append(GetDstQueryString(dstInfo));
            //async call
            httpApi.GetHTTPVarsAsync("", urlString.ToString(), device, this, false);
        }
        #endregion

        /// <summary>
        /// This builds the DST part of a date.cgi query, which starts with an ampersand so it can
        /// be appended directly after the earlier parameters.
        /// </summary>
        private static string GetDstQueryString(DaylightSavingsTimeInfo dstInfo)
        {
            if (dstInfo.Enabled)
            {
                // For example, with an offset of 1 hour and a start on Sunday at 2:00 in month 3,
                // the result starts with &dst_enabled=1&dst_offset=01%3A00%3A00&dst_start_month=2,
                // followed by the day, weekday=0 and time parameters, and then the same for end.
                return string.Format("&dst_enabled=1{0}{1}{2}", GetDstOffsetQuery(dstInfo.Offset),
                        GetStartEndQuery(dstInfo.StartDate, true), GetStartEndQuery(dstInfo.EndDate, false));
            }
            return string.Empty;
        }

        /// <summary>
        /// The offset is written in the same hh%3Amm%3Ass form as the change times.
        /// </summary>
        private static string GetDstOffsetQuery(TimeSpan offset)
        {
            return string.Format("&dst_offset={0}", ConvertTimespanToString(offset));
        }

        /// <summary>
        /// This writes one change date under either a start or an end prefix. It reverses the read
        /// in OEMAsyncRequestCompleted: Month is shifted back by one, and Week and Day are written
        /// as their integer values.
        /// </summary>
        private static string GetStartEndQuery(DstChangeDate dstChangeDate, bool isStart)
        {
            return string.Format(
                "&dst_{0}_month={1}&dst_{0}_day={2}w&dst_{0}_weekday={3}&dst_{0}_time={4}",
                (isStart ? "start" : "end"),
                (dstChangeDate.Month - 1),  // Month is countet from 0 to 11
                (int) dstChangeDate.Week,   // We count day weeks from 1 to 4, but if Week is last, that's -1
                (int) dstChangeDate.Day,    // We count week days from 0 to 6, same as DayOfWeek
                ConvertTimespanToString(dstChangeDate.Time));
        }

        /// <summary>
        /// This gives two-digit hours, minutes and seconds separated by %3A, so 2 h 30 min becomes
        /// 02%3A30%3A00.
        /// </summary>
        private static string ConvertTimespanToString(TimeSpan timeSpan)
        {
            // hh is the hours component only, so whole days in the TimeSpan are left out, and no
            // sign is written.
            return string.Format("{0:hh}%3A{0:mm}%3A{0:ss}", timeSpan);
        }

        /// <summary>
        /// This reads time text from the device. Text that does not parse yields TimeSpan.Zero,
        /// because TryParse sets its out value to the default on failure.
        /// </summary>
        private static TimeSpan ConvertStringToTimeSpan(string time)
        {
            TimeSpan timeSpan;
            // The bool result is ignored on purpose, so bad input silently becomes zero instead of
            // raising an error.
            TimeSpan.TryParse(time, out timeSpan);
            return timeSpan;
        }

        /* typeOfDate: "When to start/End daylight saving time"
         *  staratMonth/endMonth = integer 0-11 (Jan-Dec)
         *  startDay/endDay = integer
         *  startTypeOfDate/endTypeOfDate:
         *      None (-> use startDay/endDay), "last", "1".."4"
         */
        private static DstWeek ConvertTypeOfDayToWeek(string typeOfDay)
        {
            // The values "1" to "4" map to the first to fourth week, and "-1" maps to the last
            // week.
            switch (typeOfDay)
            {
                case "1":
                    return DstWeek.First;
                case "2":
                    return DstWeek.Second;
                case "3":
                    return DstWeek.Third;
                case "4":
                    return DstWeek.Fourth;
                // "last" is not matched here, only "-1".
                case "-1":
                    return DstWeek.Last;
            }
            // Anything else, including empty or null text, falls back to the first week.
            return DstWeek.First;
        }

        /// <summary>
        /// This parses text such as "GMT+1", "GMT-3" or "GMT+5.5" into an offset of hours.
        /// </summary>
        private static TimeSpan ConvertTimeZoneStringToTimeSpan(string timeZone)
        {
            // GMT+1
            if (!timeZone.StartsWith("GMT") || timeZone.Equals("GMT"))
            {
                return TimeSpan.Zero;
            }
            // After the prefix is removed, "+5.5" remains. NumberStyles.Any accepts the sign, and
            // the invariant culture reads the dot, giving 5.5 hours, which is 5 h 30 min.
            timeZone = timeZone.Remove(0, "GMT".Length);
            float offsetValue;
            // A suffix that does not parse gives zero rather than an error.
            if (float.TryParse(timeZone, NumberStyles.Any, CultureInfo.InvariantCulture, out offsetValue))
            {
                return TimeSpan.FromHours(offsetValue);
            }
            return TimeSpan.Zero;
        }

        /// <summary>
        /// This builds the timezone parameter that SetDateTime and SetNTPServer send first in the
        /// query.
        /// </summary>
        private static string GetPartialTimeZoneQuery(TimeSpan gmtOffset)
        {
            string region = string.Empty;
            // A zero offset produces plain "timezone=GMT", which ConvertTimeZoneStringToTimeSpan
            // reads back as zero.
            if (gmtOffset == TimeSpan.Zero)
            {
                region = string.Empty;
            }
            else if (gmtOffset < TimeSpan.Zero)
            {
                // A negative offset is negated before formatting, so −3 h becomes
                // "timezone=GMT-3.00".
                region += "-";
                region += ConvertTimeSpanToHoursString(gmtOffset.Negate());
            }
            else
            {
                // The plus sign is URL-encoded as %2B, since a literal + in a query would be read
                // as a space. So +5.5 h becomes "timezone=GMT%2B5.50".
                region += "%2B";
                region += ConvertTimeSpanToHoursString(gmtOffset);
            }
            return string.Format("timezone=GMT{0}", region);
        }

        private static string ConvertTimeSpanToHoursString(TimeSpan gmtOffset)
        {
            // "N2" always gives two decimals, with a dot in every culture: 5.5 becomes "5.50", as
            // ConvertTimeZoneStringToTimeSpan reads it back.
            return gmtOffset.TotalHours.ToString("N2", CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// This writes a single parameter to the device with param.cgi action=update. The reply
        /// goes through the TREEKEYSET case, which only sets Error.
        /// </summary>
        public override void SetTreeElement(Device inTarget, string treeKey, string value)
        {
            Target = inTarget;
            string protocol = inTarget.OemHttpApiInterface;
            // Every occurrence of "root." is removed, not just a leading one, so
            // "root.Network.HostName" is sent as "Network.HostName".
            treeKey = treeKey.Replace("root.", "");
            RequestType = OpType.TREEKEYSET;
            Error = ErrorCode.OK;

            //build the command
            HttpApi httpApi = new HttpApi(m_log);
            //hook the async request completed event.
            httpApi.GetPostHTTPVarsAsyncCompleted += OEMAsyncRequestCompleted;
            // Call async, the OEMAsyncRequestCompleted will end it...

            //build the url
            StringBuilder urlString = new StringBuilder();
            urlString.Append("http://");
            urlString.Append(Target.IPAddress);
            urlString.Append("/");
            urlString.Append(protocol);

            // The key and value are appended exactly as given, with no URL encoding.
            urlString.Append("/admin/param.cgi?action=update&");
            urlString.Append(treeKey);
            urlString.Append("=");
            urlString.Append(value);
            //async call
            httpApi.GetHTTPVarsAsync("", urlString.ToString(), inTarget, this, false);
        }

        #region post settings file
        /// <summary>
        /// Uploads a settings file to a target.
        /// </summary>
        /// <param name="inTarget">The target to upload to.</param>
        /// <param name="inFile">The file to upload.</param>
        public override void PostSettingsFile(Device inTarget, string inFile)
        {
            // ALLSETTINGSSET has an empty case in OEMAsyncRequestCompleted, so the device's reply
            // is not parsed, only converted into Error.
            Target = inTarget;
            RequestType = OpType.ALLSETTINGSSET;
            Error = ErrorCode.OK;
            //build the url
            StringBuilder urlString = new StringBuilder();
            urlString.Append("http://");
            urlString.Append(Target.IPAddress);
            urlString.Append("/");
            urlString.Append(inTarget.OemHttpApiInterface);
            // This URL uses params.cgi, whereas the other requests in this class call param.cgi.
            urlString.Append("/admin/params.cgi?action=list");

            StringBuilder tempBuf = new StringBuilder();
            try
            {
                // Reading the file inside the try means that a missing or unreadable file lands in
                // the catch before any request is started.
                string[] lines = File.ReadAllLines(inFile);

                // The lines are joined again with CRLF after every line, the last one included,
                // and the text is passed to PostHTTPVarsAsync.
                foreach(string line in lines)
                {
                    tempBuf.Append(line);
                    tempBuf.Append("\r\n");
                }

                //build the command
                HttpApi httpApi = new HttpApi(m_log);
                //hook the async request completed event.
                httpApi.GetPostHTTPVarsAsyncCompleted += OEMAsyncRequestCompleted;
                // Call async, the OEMAsyncRequestCompleted will end it...
                //async call
                httpApi.PostHTTPVarsAsync("", urlString.ToString(), tempBuf.ToString(), inTarget, this, false);
            }
            catch (Exception ex)
            {
                // A failure here is shown to the user in a message box. Error stays OK and this
                // method raises no completion event.
                MessageBox.Show(ex.Message);
                return;
            }
        }
        #endregion
    }//class end

}//name space end
