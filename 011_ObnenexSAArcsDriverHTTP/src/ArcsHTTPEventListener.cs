using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Obnenex.SA.ArcsDriver.Common;

namespace Obnenex.SA.ArcsDriver.HTTP
{
    /// <summary>
    /// Holds a device's HTTP event stream open over TCP (port 80) and raises HttpEventReceived once
    /// per &lt;UnitEvents&gt; document the device pushes.
    /// </summary>
    public class ArcsHTTPEventListener : IArcsHTTPEventListener
    {
        const int HTTP_PORT = 80;
        const int HTTP_TIMEOUT = 30000;
        const string UNFORMATTED_BEGIN_PATTERN = @"(<{0})";
        const string UNFORMATTED_END_PATTERN = @"(</{0}>)|((<{0})([\w\d\s=\-:.""]+)(/>))";
        const string UNIT_EVENTS_BEGIN = "<UnitEvents";
        const string UNIT_EVENTS_END = "</UnitEvents>";

        public event EventHandler<HTTPEventEventArgs> HttpEventReceived;

        private IArcsLogging m_log;
        private Guid m_producerID;
        private TcpClient m_client;
        private volatile bool m_stopped;

        public ArcsHTTPEventListener(IArcsLogging log)
        {
            m_log = log;
        }

        /// <summary>
        /// Connects to the device and sends the request made from the template ({0} the event
        /// request, {1} the Basic credentials); the stream is read on a background thread.
        /// </summary>
        public void Initialize(Guid producerID, IPAddress address, string userName, string password, string eventRequest, string httpRequestTemplate)
        {
            m_producerID = producerID;
            string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            string request = string.Format(httpRequestTemplate, eventRequest, credentials);
            m_client = new TcpClient();
            TcpClient client = m_client;
            new Thread(() => Listen(client, address, request)) { IsBackground = true, Name = "HTTP events " + address }.Start();
        }

        /// <summary>
        /// Closes the event stream.
        /// </summary>
        public void Teardown()
        {
            m_stopped = true;
            m_client.Close();
        }

        /// <summary>
        /// GETs the uri and returns the first &lt;delimiter&gt; block of the reply (lines from the
        /// begin tag to the end tag), or an empty string when the reply holds none.
        /// </summary>
        public string GetCurrentEventState(string uri, string userName, string password, string delimiter)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.PreAuthenticate = true;
            request.KeepAlive = false;
            request.Timeout = HTTP_TIMEOUT;
            request.ReadWriteTimeout = HTTP_TIMEOUT;
            request.Credentials = CredentialCacheProvider.CreateCredentialCache(new Uri(uri), userName, password);
            Regex beginRegex = new Regex(string.Format(UNFORMATTED_BEGIN_PATTERN, delimiter), RegexOptions.IgnoreCase);
            Regex endRegex = new Regex(string.Format(UNFORMATTED_END_PATTERN, delimiter), RegexOptions.IgnoreCase);
            StringBuilder foundXmlContent = new StringBuilder();
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            try
            {
                // The device keeps the stream open after the current state, so reading stops at
                // the end of the first block.
                StreamReader reader = new StreamReader(response.GetResponseStream());
                string line = reader.ReadLine();
                while (line != null && !beginRegex.IsMatch(line))
                {
                    line = reader.ReadLine();
                }
                if (line == null)
                {
                    return string.Empty;
                }
                foundXmlContent.Append(line);
                while (line != null && !endRegex.IsMatch(line))
                {
                    line = reader.ReadLine();
                    foundXmlContent.Append(line);
                }
            }
            finally
            {
                request.Abort();
                response.Close();
            }
            return foundXmlContent.ToString();
        }

        private void Listen(TcpClient client, IPAddress address, string request)
        {
            try
            {
                client.Connect(address, HTTP_PORT);
                NetworkStream stream = client.GetStream();
                byte[] requestBytes = Encoding.ASCII.GetBytes(request);
                stream.Write(requestBytes, 0, requestBytes.Length);

                Decoder decoder = Encoding.UTF8.GetDecoder();
                byte[] buffer = new byte[4096];
                char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
                StringBuilder received = new StringBuilder();
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    received.Append(chars, 0, decoder.GetChars(buffer, 0, read, chars, 0));
                    string document;
                    while ((document = TakeDocument(received)) != null)
                    {
                        EventHandler<HTTPEventEventArgs> handler = HttpEventReceived;
                        if (handler != null)
                        {
                            handler(this, new HTTPEventEventArgs(document, m_producerID));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (!m_stopped)
                {
                    m_log.Warning("HTTP event stream of {0} failed: {1}", address, e.Message);
                }
            }
        }

        /// <summary>
        /// Removes and returns the first whole &lt;UnitEvents&gt; document of the received text (the
        /// text before it is dropped), or null when none is complete yet.
        /// </summary>
        private static string TakeDocument(StringBuilder received)
        {
            string text = received.ToString();
            int begin = text.IndexOf(UNIT_EVENTS_BEGIN, StringComparison.Ordinal);
            if (begin < 0)
            {
                return null;
            }
            int tagEnd = text.IndexOf('>', begin);
            if (tagEnd < 0)
            {
                return null;
            }
            int end;
            if (text[tagEnd - 1] == '/')
            {
                end = tagEnd + 1;
            }
            else
            {
                int close = text.IndexOf(UNIT_EVENTS_END, tagEnd, StringComparison.Ordinal);
                if (close < 0)
                {
                    return null;
                }
                end = close + UNIT_EVENTS_END.Length;
            }
            received.Remove(0, end);
            return text.Substring(begin, end - begin);
        }
    }
}
