using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Obnenex.SA.ArcsDriver.Common;

namespace Obnenex.SA.ArcsDriver.HTTP
{
    /// <summary>
    /// Reads a device's key=value parameter replies over HTTP with its credentials.
    /// </summary>
    public class ArcsHTTP : IArcsHTTP
    {
        const int HTTP_TIMEOUT = 30000;

        IArcsLogging m_log;

        public ArcsHTTP(IArcsLogging log)
        {
            m_log = log;
        }

        /// <summary>
        /// Returns the value of one variable, or null when the device does not name it.
        /// </summary>
        public string GetHTTPVar(string varName, string uriFormatter, IPAddress ip, string userName, string password)
        {
            string value;
            GetHTTPVars(varName, uriFormatter, ip, userName, password).TryGetValue(varName, out value);
            return value;
        }

        /// <summary>
        /// Returns every key=value line of the reply, split at the first '='; other lines are skipped.
        /// </summary>
        public Dictionary<string, string> GetHTTPVars(string varNames, string uriFormatter, IPAddress ip, string userName, string password)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            Uri uri = new Uri(string.Format(uriFormatter, ip, varNames));
            foreach (string line in ExecuteHTTPRequest(uri, userName, password))
            {
                string[] keyValue = line.Trim().Split(new[] { '=' }, 2);
                if (keyValue.Length == 2)
                {
                    keyValues[keyValue[0]] = new string(keyValue[1].Where(c => !char.IsControl(c)).ToArray());
                }
            }
            return keyValues;
        }

        /// <summary>
        /// GETs the URI with the credentials and returns the reply's lines.
        /// </summary>
        public List<string> ExecuteHTTPRequest(Uri uri, string userName, string password)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.PreAuthenticate = true;
            request.KeepAlive = false;
            request.Timeout = HTTP_TIMEOUT;
            request.Credentials = CredentialCacheProvider.CreateCredentialCache(uri, userName, password);
            List<string> lines = new List<string>();
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }
            return lines;
        }
    }
}
