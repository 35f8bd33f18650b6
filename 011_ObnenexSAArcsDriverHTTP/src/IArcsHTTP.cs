using System;
using System.Collections.Generic;
using System.Net;

namespace Obnenex.SA.ArcsDriver.HTTP
{
    /// <summary>
    /// Reads a device's parameters over HTTP. The URI is string.Format(uriFormatter, ip, varName).
    /// HTTP errors surface as WebException.
    /// </summary>
    public interface IArcsHTTP
    {
        string GetHTTPVar(string varName, string uriFormatter, IPAddress ip, string userName, string password);
        Dictionary<string, string> GetHTTPVars(string varNames, string uriFormatter, IPAddress ip, string userName, string password);
        List<string> ExecuteHTTPRequest(Uri uri, string userName, string password);
    }
}
