/*
 * Base for HTTP requests to a device, where each object carries one request's kind, target,
 * settings values read or to be written, and an ErrorCode. Subclasses implement the abstract
 * operations, and their completion handlers set Error from the exception and HTTP status through
 * ConvertHttpApiExceptionToErrorCode, then raise RequestCompleted with the object whose request
 * finished. The shared handlers in this class read that object back from the request's UserState
 * and act only when its RequestType matches.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using IPAddressControlLib;
using Obnenex.SA.ArcsDriver.Common;
using DordaNex;
using Obnenex.SA.ArcsDriver.HTTP;
using DordaNex.Properties;

namespace DordaNex
{
    public abstract class HttpApiParameter
    {
        protected ArcsLogging m_log;

        /// <summary>
        /// Values count up from 0, and OPTYPECOUNT, kept last, equals 23, the number of kinds
        /// before it.
        /// </summary>
        public enum OpType
        {
            IPADDRESSSET = 0,
            BEFOREUPGRADE,
            AFTERUPGRADE,
            BOOTDEVICE,
            BOOTDEVICEAFTERIPADDRESSSET,
            UNITNAMESET,
            UNITNAMEGET,
            SETDATETIME,
            IDENTIFYDEVICE,
            IDENTIFYCAPABILITYGET,
            SUBNETMASKSET,
            SUBNETMASKGET,
            NETWORKGET,
            GENERALGET,
            ALARMSTATUSGET,
            CAPABILITIESGET,
            ALLSETTINGSGET,
            BASICSETTINGSGET,
            EXTENDEDSETTINGSGET,
            TREEKEYSET,
            PASSWORDSET,
            POSTFILENAME,
            ALLSETTINGSSET,
            OPTYPECOUNT,
        };

        public delegate void RequestCompletedDelegate(HttpApiParameter sender);

        /// <summary>
        /// Backing field of RequestCompleted; add and remove swap in a whole new delegate list
        /// rather than changing this one.
        /// </summary>
        private RequestCompletedDelegate m_requestCompleted;

        /// <summary>
        /// Target, NewIpAddress, HasAlarm and Vars have protected setters, so only subclasses
        /// assign them.
        /// </summary>
        public Device Target { get; protected set; }
        public IPAddress NewIpAddress { get; protected set; }
        public IPAddress NewSubnetMask { get; set; }
        public IPAddress NewGateway { get; set; }
        public string UnitName { get; set; }
        public OpType RequestType { get; set; }
        public ErrorCode Error { get; set; }
        public string MAC { get; set; }
        public string ModelName { get; set; }
        public string CompanyName { get; set; }
        public string ProtocolVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public string SlotNumber { get; set; }
        public string AllUsers { get; set; }
        public bool HasAlarm { get; protected set; }
        public bool DHCPOn { get; set; }
        public Dictionary<string, string> Vars { get; protected set; }

        public bool NTPOn { get; set; }
        public string NTPServer { get; set; }
        public int NTPPollPeriod { get; set; }

        public TimeSpan TimeZoneGmtOffset { get; set; }
        public DaylightSavingsTimeInfo DstInfo { get; set; }

        protected HttpApiParameter()
        {
            // DstInfo starts as a new object, not null.
            DstInfo = new DaylightSavingsTimeInfo();
            m_log = new ArcsLogging();
        }

        protected virtual void RaiseRequestCompleted(HttpApiParameter task)
        {
            // Handlers may be removed from another thread, so the field is copied once and the
            // copy is checked and called.
            RequestCompletedDelegate handler = m_requestCompleted;
            if (handler != null)
            {
                handler(task);
            }
        }

        protected virtual void SetDateTimeAsyncCompleted(object sender, HTTPVarsEventArgs args)
        {
            // UserState must be the HttpApiParameter given when the request started, or this cast
            // throws; completion is reported on that object, not on this one.
            var para = (HttpApiParameter) args.UserState;

            // A callback for any other request kind is ignored and raises nothing.
            if (OpType.SETDATETIME == para.RequestType)
            {
                para.Error = ConvertHttpApiExceptionToErrorCode(args.exception, args.StatusCode);
                RaiseRequestCompleted(para);
            }
        }

        protected virtual void BeforeUpgradeAsyncCompleted(object sender, HTTPVarsEventArgs args)
        {
            var para = (HttpApiParameter) args.UserState;
            if (OpType.BEFOREUPGRADE == para.RequestType)
            {
                para.Error = ConvertHttpApiExceptionToErrorCode(args.exception, args.StatusCode);
                RaiseRequestCompleted(para);
            }
        }

        public abstract void GetAllSettings(Device inTarget);

        public abstract void GetBasicSettings(Device target);

        /// <summary>
        /// Unlike the void operations here, this returns its ErrorCode directly and hands the
        /// response text back as lines through the ref list.
        /// </summary>
        public abstract ErrorCode GetAllPlainSettings(Device device, ref List<string> responseLines);

        public abstract void PostSettingsFile(Device inTarget, string inFile);

        public abstract void SetDateTime(Device device, DateTime dateTime, bool sync, TimeSpan timeZoneGmtOffset,
            DaylightSavingsTimeInfo dstInfo);

        public abstract void SetNTPServer(Device device, IPAddress ntpServer, NtpUpdateInterval update,
            TimeSpan timeZoneGmtOffset,
            DaylightSavingsTimeInfo dstInfo);

        /// <summary>
        /// Set device IP Address
        /// </summary>
        /// <param name="target"></param>
        /// <param name="ipAddress"></param>
        /// <param name="netmask"></param>
        /// <param name="gateway"></param>
        /// <param name="dhcpOn"></param>
        public abstract void IpAddressSet(Device target, IPAddress ipAddress, IPAddress netmask, IPAddress gateway,
            bool dhcpOn);


        public abstract void UnitNameSet(Device inTarget, string name);

        public abstract void SetTreeElement(Device inTarget, string treeKey, string value);

        /// <summary>
        /// Lock-free add and remove: read the current list, build a new one with Delegate.Combine
        /// or Remove, and store it only if the field still holds what was read; if another thread
        /// changed it meanwhile, CompareExchange returns the newer list and the loop retries from
        /// it.
        /// </summary>
        public event RequestCompletedDelegate RequestCompleted
        {
            add
            {
                RequestCompletedDelegate current = m_requestCompleted;
                RequestCompletedDelegate expected;
                do
                {
                    expected = current;
                    RequestCompletedDelegate updated =
                        (RequestCompletedDelegate) Delegate.Combine(expected, value);
                    current =
                        Interlocked.CompareExchange(ref m_requestCompleted, updated, expected);
                } while (current != expected);
            }
            remove
            {
                RequestCompletedDelegate current = m_requestCompleted;
                RequestCompletedDelegate expected;
                do
                {
                    expected = current;
                    RequestCompletedDelegate updated =
                        (RequestCompletedDelegate) Delegate.Remove(expected, value);
                    current =
                        Interlocked.CompareExchange(ref m_requestCompleted, updated, expected);
                } while (current != expected);
            }
        }

        /// <summary>
        /// A null exception means OK whatever the status. Types are matched exactly, so a subclass
        /// of WebException or ArgumentException falls to the last branch and gives
        /// INCOMPATIBLE_DEVICE.
        /// </summary>
        public static ErrorCode ConvertHttpApiExceptionToErrorCode(Exception e, HttpStatusCode StatusCode)
        {
            if (null == e)
                return ErrorCode.OK;
            ErrorCode errorCode = ErrorCode.OK;
            if (e.GetType() == typeof (WebException))
            {
                // Only this exact message marks a timeout; it replaces whatever status was passed
                // with RequestTimeout, which maps to NOT_REACHABLE.
                if (e.Message.Equals("The operation has timed out"))
                {
                    StatusCode = HttpStatusCode.RequestTimeout;
                }
                errorCode = ConvertHttpStatusCodeToErrorCode(StatusCode);
            }
            else if (e.GetType() == typeof (NotImplementedException))
            {
                errorCode = ErrorCode.NOT_IMPLEMENTED;
            }
            else if (e.GetType() == typeof (ArgumentException))
            {
                // An ArgumentException with status OK still counts as success; with any other
                // status, say 404, it gives INCOMPATIBLE_DEVICE rather than SERVICE_UNAVAILABLE.
                if (HttpStatusCode.OK == StatusCode)
                {
                    errorCode = ErrorCode.OK;
                }
                else
                {
                    errorCode = ErrorCode.INCOMPATIBLE_DEVICE;
                }
            }
            else
            {
                errorCode = ErrorCode.INCOMPATIBLE_DEVICE;
            }
            return errorCode;
        }

        /// <summary>
        /// For requests that share data.Error: one that succeeds must not overwrite the failure of
        /// another.
        /// </summary>
        protected static void KeepFailure(HttpApiParameter data, ErrorCode error)
        {
            // Only failures are written: with UNAUTHORIZED stored, a later OK leaves it, but a
            // later NOT_REACHABLE replaces it, so the last failure wins.
            if (error != ErrorCode.OK)
            {
                data.Error = error;
            }
        }

        protected static ErrorCode ConvertHttpStatusCodeToErrorCode(HttpStatusCode statusCode)
        {
            ErrorCode result;
            // Authentication failures map to UNAUTHORIZED, server-side and missing-resource
            // statuses to SERVICE_UNAVAILABLE, and a timeout to NOT_REACHABLE.
            switch (statusCode)
            {
                case HttpStatusCode.OK:
                    result = ErrorCode.OK;
                    break;
                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.ProxyAuthenticationRequired:
                    result = ErrorCode.UNAUTHORIZED;
                    break;
                case HttpStatusCode.Forbidden:
                case HttpStatusCode.NotFound:
                case HttpStatusCode.InternalServerError:
                case HttpStatusCode.NotImplemented:
                case HttpStatusCode.BadGateway:
                case HttpStatusCode.ServiceUnavailable:
                    result = ErrorCode.SERVICE_UNAVAILABLE;
                    break;
                case HttpStatusCode.RequestTimeout:
                    result = ErrorCode.NOT_REACHABLE;
                    break;
                default:
                    // Any status not listed, such as 400 BadRequest or a redirect, is treated as
                    // INCOMPATIBLE_DEVICE.
                    result = ErrorCode.INCOMPATIBLE_DEVICE;
                    break;
            }
            return result;
        }
    }
}
