/*
 * Runs device operations for one camera family over its HTTP XML interface, on top of the result
 * fields and completion event of HttpApiParameter. Each implemented operation stores the target
 * and request type in shared fields, resets Error to OK, then passes a request sequence to
 * ExecuteHttpRequest. That method builds an authenticated HttpClient for the device address, runs
 * the sequence, maps any exception to an error code and raises RequestCompleted once. Reading
 * basic settings fills the network and identity fields from two concurrent GETs. Setting the
 * address reads the current address XML, edits it, writes it back and reboots. Operations with no
 * device code still complete, through a posted NOT_IMPLEMENTED result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Obnenex.SA.ArcsDriver.HTTP;
using Obnenex.SA.ArcsDriver.Common;

namespace DordaNex
{
    public class OemHikvisionHttpApiParameter : HttpApiParameter
    {
        public OemHikvisionHttpApiParameter() : base()
        {
        }

        /// <summary>
        /// The results land in DHCPOn, NewSubnetMask, NewGateway, MAC, UnitName, ModelName and
        /// FirmwareVersion, so callers read them after RequestCompleted is raised, not when this
        /// returns.
        /// </summary>
        public override void GetBasicSettings(Device target)
        {
            Target = target;
            RequestType = OpType.BASICSETTINGSGET;
            // Resetting Error here matters because the catch in ExecuteHttpRequest only sets a
            // code while Error is still OK. Without the reset, an error left over from an earlier
            // call would be reported again.
            Error = ErrorCode.OK;
            ExecuteHttpRequest(target, async client =>
            {
                // Both requests are started before either is awaited, so the two GETs run
                // concurrently on the same client; each writes Error only for a failing status,
                // and both end before the client is disposed.
                var interfacesTask = GetNetworkInterfaces(client);
                var deviceInfoTask = GetDeviceInformation(client);
                await Task.WhenAll(interfacesTask, deviceInfoTask);
            });
        }

        /// <summary>
        /// The requested values are kept in the fields before any request is sent. UnitName is
        /// cleared because this operation does not read it.
        /// </summary>
        public override async void IpAddressSet(Device target, IPAddress ipAddress, IPAddress netmask, IPAddress gateway, bool dhcpOn)
        {
            Target = target;
            NewIpAddress = ipAddress;
            NewGateway = gateway;
            NewSubnetMask = netmask;
            DHCPOn = dhcpOn;
            UnitName = "";
            RequestType = HttpApiParameter.OpType.IPADDRESSSET;
            Error = ErrorCode.OK;
            // The three steps run in order, and each one throws on a failing status, so the device
            // is only sent a reboot after the new address was accepted.
            ExecuteHttpRequest(target, async client =>
            {
                var content = await GetNetworkSettings(client);
                await SetNetworkSettings(ipAddress, netmask, gateway, dhcpOn, content, client);
                await SendRebootCommand(client);
            });
        }

        public override void UnitNameSet(Device inTarget, string name)
        {
            CompleteNotImplemented(inTarget, OpType.UNITNAMESET);
        }

        public override void GetAllSettings(Device inTarget)
        {
            CompleteNotImplemented(inTarget, OpType.ALLSETTINGSGET);
        }

        /// <summary>
        /// Unlike the other unimplemented operations, this one returns the code synchronously and
        /// raises no event.
        /// </summary>
        public override ErrorCode GetAllPlainSettings(Device device, ref List<string> responseLines)
        {
            return ConvertHttpApiExceptionToErrorCode(new NotImplementedException(), HttpStatusCode.NotImplemented);
        }

        public override void PostSettingsFile(Device inTarget, string inFile)
        {
            CompleteNotImplemented(inTarget, OpType.ALLSETTINGSSET);
        }

        public override void SetDateTime(Device device, DateTime dateTime, bool sync, TimeSpan timeZoneGmtOffset, DaylightSavingsTimeInfo dstInfo)
        {
            CompleteNotImplemented(device, OpType.SETDATETIME);
        }

        public override void SetNTPServer(Device device, IPAddress ntpServer, NtpUpdateInterval update, TimeSpan timeZoneGmtOffset, DaylightSavingsTimeInfo dstInfo)
        {
            CompleteNotImplemented(device, OpType.SETDATETIME);
        }

        public override void SetTreeElement(Device inTarget, string treeKey, string value)
        {
            CompleteNotImplemented(inTarget, OpType.TREEKEYSET);
        }

        /// <summary>
        /// This family has no code for the operation: it completes with NOT_IMPLEMENTED, raised
        /// later on the caller's context as the HTTP requests are, so callers that subscribe after
        /// the call still see it.
        /// </summary>
        private void CompleteNotImplemented(Device target, OpType requestType)
        {
            Target = target;
            RequestType = requestType;
            Error = ConvertHttpApiExceptionToErrorCode(new NotImplementedException(), HttpStatusCode.NotImplemented);
            // CreateOperation captures the current SynchronizationContext. PostOperationCompleted
            // queues the callback there, or on the thread pool when there is none, and ends the
            // operation.
            AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(null);
            asyncOp.PostOperationCompleted(state => RaiseRequestCompleted(this), null);
        }

        /// <summary>
        /// Being async void, this returns to the caller at its first await. Completion is only
        /// signalled through RaiseRequestCompleted, and exceptions from the actions are caught here
        /// rather than propagated.
        /// </summary>
        private async void ExecuteHttpRequest(Device target, Func<HttpClient, Task> actions)
        {
            // Known bad credentials short-circuit before any connection, giving UNAUTHORIZED with
            // no network traffic.
            if (target.Status_invalidCredentials)
            {
                Error = ErrorCode.UNAUTHORIZED;
                RaiseRequestCompleted(this);
                return;
            }

            try
            {
                var credential = new NetworkCredential(target.UserName, target.Password);
                // The handler and client are disposed only after the awaited actions finish, so
                // concurrent requests inside the actions can share them.
                using (var authHandler = new HttpClientHandler() { Credentials = credential })
                using (var client = new HttpClient(authHandler))
                {
                    // No port is set, so the default HTTP port is used. The root-relative paths
                    // passed to GetAsync and PutAsync resolve against this base address.
                    var builder = new UriBuilder
                    {
                        Scheme = "http",
                        Host = target.IPAddress.ToString(),
                    };

                    client.BaseAddress = builder.Uri;
                    await actions(client);
                }
            }
            catch (Exception e)
            {
                // With no failing status recorded (no connection, a timeout, a reply that does not
                // parse) Error would still say OK.
                if (Error == ErrorCode.OK)
                {
                    // Transport failures and timeouts (HttpClient reports a timeout as
                    // TaskCanceledException) count as unreachable. Anything else, such as
                    // malformed XML or a missing element, means the device answered in a shape
                    // this code does not handle.
                    Error = e is HttpRequestException || e is TaskCanceledException ? ErrorCode.NOT_REACHABLE : ErrorCode.INCOMPATIBLE_DEVICE;
                }
            }

            // This is reached after both success and failure, so every call that gets past the
            // credential check raises exactly one completion.
            RaiseRequestCompleted(this);
        }

        /// <summary>
        /// The fetched document is edited in place and sent back, so any elements not touched here
        /// keep the device's own values. With DHCP on, only addressingType changes.
        /// </summary>
        private async Task<HttpResponseMessage> SetNetworkSettings(IPAddress ipAddress, IPAddress netmask, IPAddress gateway, bool dhcpOn, string content, HttpClient client)
        {
            XmlNamespaceManager ns;
            var xmlDocument = LoadXmlDocument(content, out ns);
            var xmlRoot = xmlDocument.SelectSingleNode("/std:IPAddress", ns);
            var addressing = xmlRoot.SelectSingleNode("./std:addressingType", ns);
            addressing.InnerText = dhcpOn ? "dynamic" : "static";

            if (!dhcpOn)
            {
                var address = xmlRoot.SelectSingleNode("./std:ipAddress", ns);
                address.InnerText = ipAddress.ToString();
                var mask = xmlRoot.SelectSingleNode("./std:subnetMask", ns);
                mask.InnerText = netmask.ToString();
                // Each SelectSingleNode here returns null if the element is absent, and setting
                // InnerText then throws, which ExecuteHttpRequest reports as INCOMPATIBLE_DEVICE.
                var defaultGateway = xmlRoot.SelectSingleNode("./std:DefaultGateway/std:ipAddress", ns);
                defaultGateway.InnerText = gateway.ToString();
            }


            var response = await client.PutAsync($"/ISAPI/System/Network/interfaces/1/ipAddress",
                new StringContent(xmlDocument.InnerXml, Encoding.UTF8, "application/xml"));

            // Error is set from the status before EnsureSuccessStatusCode throws. The catch then
            // sees a non-OK value and keeps this status-based code.
            Error = HttpApiParameter.ConvertHttpStatusCodeToErrorCode(response.StatusCode);
            response.EnsureSuccessStatusCode();

            return response;
        }

        private async Task<string> GetNetworkSettings(HttpClient client)
        {
            var response = await client.GetAsync($"/ISAPI/System/Network/interfaces/1/ipAddress");
            // Error is set before the status check, as in SetNetworkSettings, so a failing GET is
            // reported by its HTTP status.
            Error = HttpApiParameter.ConvertHttpStatusCodeToErrorCode(response.StatusCode);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// With XmlResolver set to null, no external entities or DTDs referenced by the reply are
        /// fetched. The replies use a default namespace, so XPath needs the std prefix, because
        /// unprefixed XPath names match only elements with no namespace.
        /// </summary>
        private static XmlDocument LoadXmlDocument(string content, out XmlNamespaceManager ns)
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(content);
            ns = new XmlNamespaceManager(xmlDocument.NameTable);
            ns.AddNamespace("std", "http://www.std-cgi.com/ver20/XMLSchema");
            return xmlDocument;
        }

        private async Task SendRebootCommand(HttpClient client)
        {
            // This PUT has no body. A failing status sets Error and then throws like the other
            // requests.
            var response = await client.PutAsync($"/ISAPI/System/reboot", null);
            Error = HttpApiParameter.ConvertHttpStatusCodeToErrorCode(response.StatusCode);
            response.EnsureSuccessStatusCode();
        }

        private async Task GetDeviceInformation(HttpClient client)
        {
            var response = await client.GetAsync("/ISAPI/System/deviceInfo");
            // Runs alongside the other basic GET, so a success must not overwrite its failure.
            KeepFailure(this, HttpApiParameter.ConvertHttpStatusCodeToErrorCode(response.StatusCode));
            response.EnsureSuccessStatusCode();
            var responseBody = await response.Content.ReadAsStringAsync();

            XmlNamespaceManager ns;
            var xmlDocument = LoadXmlDocument(responseBody, out ns);

            // A missing element makes SelectSingleNode return null, and reading InnerText then
            // throws. That is reported as INCOMPATIBLE_DEVICE unless Error already holds a
            // failure.
            UnitName = xmlDocument.SelectSingleNode("/std:DeviceInfo/std:deviceName", ns).InnerText;
            ModelName = xmlDocument.SelectSingleNode("/std:DeviceInfo/std:model", ns).InnerText;
            FirmwareVersion = xmlDocument.SelectSingleNode("/std:DeviceInfo/std:firmwareVersion", ns).InnerText;
        }

        private async Task GetNetworkInterfaces(HttpClient client)
        {
            var response = await client.GetAsync("/ISAPI/System/Network/interfaces");
            // Runs alongside the other basic GET, so a success must not overwrite its failure.
            KeepFailure(this, HttpApiParameter.ConvertHttpStatusCodeToErrorCode(response.StatusCode));
            response.EnsureSuccessStatusCode();
            var responseBody = await response.Content.ReadAsStringAsync();

            XmlNamespaceManager ns;
            var xmlDocument = LoadXmlDocument(responseBody, out ns);

            // The predicate compares the id text with the number 1, so an id of "1" matches. Only
            // the first matching interface is used.
            var networkInterface = xmlDocument.SelectSingleNode("/std:NetworkInterfaceList/std:NetworkInterface[std:id=1]", ns);
            var ipAddress = networkInterface.SelectSingleNode("./std:IPAddress", ns);
            // Any addressing type other than "dynamic" is treated as static.
            DHCPOn = ipAddress.SelectSingleNode("./std:addressingType", ns).InnerText == "dynamic";
            // IPAddress.Parse throws FormatException on text that is not an address, which ends
            // the operation as INCOMPATIBLE_DEVICE.
            NewSubnetMask = IPAddress.Parse(ipAddress.SelectSingleNode("./std:subnetMask", ns).InnerText);
            NewGateway = IPAddress.Parse(ipAddress.SelectSingleNode("./std:DefaultGateway/std:ipAddress", ns).InnerText);
            MAC = networkInterface.SelectSingleNode("./std:Link/std:MACAddress", ns).InnerText;
        }
    }
}
