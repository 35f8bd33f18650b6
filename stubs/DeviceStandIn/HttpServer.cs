// Stand-in devices (not product code): a small HTTP/1.x server on each device's address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    /// <summary>
    /// One HTTP request as a device sees it. Lenient: no Host header is needed, as the event
    /// listener sends none.
    /// </summary>
    public class HttpRequest
    {
        public string Method;
        public string Path;
        public string Query = "";
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];
        /// <summary>The connection, for a reply that stays open (event streams).</summary>
        public Stream Stream;

        public string BodyText { get { return Encoding.UTF8.GetString(Body); } }

        /// <summary>The query's parts, %-decoded ('+' stays as it is).</summary>
        public List<KeyValuePair<string, string>> QueryPairs
        {
            get
            {
                return Query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(new[] { '=' }, 2))
                    .Select(p => new KeyValuePair<string, string>(Uri.UnescapeDataString(p[0]), p.Length > 1 ? Uri.UnescapeDataString(p[1]) : null))
                    .ToList();
            }
        }
    }

    /// <summary>
    /// The reply to one request.
    /// </summary>
    public class HttpReply
    {
        public int Status = 200;
        public string ContentType = "text/plain";
        public string Text = "";
        /// <summary>Set when the route wrote its own reply to the request's stream.</summary>
        public bool Written;
    }

    /// <summary>
    /// The requests of one device family. Serve returns false for a request it does not know.
    /// </summary>
    public abstract class HttpRoutes : IStandInService
    {
        public abstract string Family { get; }
        public virtual void Initialize(StandInDevice device) { }
        public void Start(StandIn standIn) { }
        public void Dispose() { }
        public abstract bool Serve(StandInDevice device, HttpRequest request, HttpReply reply);

        /// <summary>key=value lines for the given names the device has.</summary>
        public static string KeyValues(StandInDevice device, IEnumerable<string> names)
        {
            StringBuilder text = new StringBuilder();
            foreach (string name in names.Distinct())
            {
                string value = device[name];
                if (value != null)
                {
                    text.AppendFormat("{0}={1}\r\n", name, value);
                }
            }
            return text.ToString();
        }

        /// <summary>The request body's key=value lines.</summary>
        public static IEnumerable<KeyValuePair<string, string>> BodyLines(HttpRequest request)
        {
            return request.BodyText.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(l => l.Contains('=')).Select(l => l.Split(new[] { '=' }, 2))
                .Select(p => new KeyValuePair<string, string>(p[0], p[1]));
        }
    }

    /// <summary>
    /// Listens on port HttpPort of every device's address and hands each request to the routes of
    /// the device's family, after Basic authentication with the device's credentials.
    /// </summary>
    public class HttpServer : IStandInService
    {
        readonly List<TcpListener> m_listeners = new List<TcpListener>();
        List<HttpRoutes> m_routes;

        public void Initialize(StandInDevice device) { }

        public void Start(StandIn standIn)
        {
            m_routes = typeof(HttpRoutes).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(HttpRoutes)) && !t.IsAbstract)
                .Select(t => (HttpRoutes)Activator.CreateInstance(t)).ToList();
            foreach (StandInDevice device in standIn.Devices)
            {
                TcpListener listener = new TcpListener(device.Address, standIn.HttpPort);
                listener.Start();
                m_listeners.Add(listener);
                StandInDevice served = device;
                new Thread(() => Accept(listener, served)) { IsBackground = true }.Start();
            }
        }

        void Accept(TcpListener listener, StandInDevice device)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client, device)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Serve(TcpClient client, StandInDevice device)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    // One request is read per connection and the reply closes it (Connection:
                    // close), unlike the persistent connections that HTTP/1.1 uses by default.
                    HttpRequest request = Read(stream);
                    HttpReply reply = new HttpReply();
                    if (!Authorized(device, request))
                    {
                        Write(stream, 401, "text/plain", "unauthorized", "WWW-Authenticate: Basic realm=\"standin\"\r\n");
                        return;
                    }
                    HttpRoutes routes = m_routes.FirstOrDefault(r => r.Family == device.Family && r.Serve(device, request, reply));
                    if (routes == null)
                    {
                        reply.Status = 404;
                        reply.Text = "not found";
                    }
                    if (!reply.Written)
                    {
                        Write(stream, reply.Status, reply.ContentType, reply.Text, "");
                    }
                }
                catch (IOException) { }
            }
        }

        static bool Authorized(StandInDevice device, HttpRequest request)
        {
            string authorization;
            if (!request.Headers.TryGetValue("Authorization", out authorization) || !authorization.StartsWith("Basic "))
            {
                return false;
            }
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
            return pair == device.UserName + ":" + device.Password;
        }

        static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r') line.Append((char)b);
            }
            if (b < 0 && line.Length == 0) throw new IOException("closed");
            return line.ToString();
        }

        static HttpRequest Read(Stream stream)
        {
            string[] first = ReadLine(stream).Split(' ');
            HttpRequest request = new HttpRequest { Method = first[0], Stream = stream };
            string[] target = first[1].Split(new[] { '?' }, 2);
            request.Path = target[0];
            if (target.Length > 1) request.Query = target[1];
            string line;
            while ((line = ReadLine(stream)).Length > 0)
            {
                string[] header = line.Split(new[] { ':' }, 2);
                request.Headers[header[0].Trim()] = header.Length > 1 ? header[1].Trim() : "";
            }
            string expect, length;
            if (request.Headers.TryGetValue("Expect", out expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                byte[] goOn = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(goOn, 0, goOn.Length);
            }
            // Only a Content-Length body is read; a chunked body (Transfer-Encoding: chunked),
            // which HTTP/1.1 servers accept, is not read, and the request keeps an empty Body.
            if (request.Headers.TryGetValue("Content-Length", out length))
            {
                request.Body = new byte[int.Parse(length)];
                int read = 0;
                while (read < request.Body.Length)
                {
                    int n = stream.Read(request.Body, read, request.Body.Length - read);
                    if (n <= 0) break;
                    read += n;
                }
            }
            return request;
        }

        /// <summary>Writes a whole reply; extraHeaders are complete lines.</summary>
        public static void Write(Stream stream, int status, string contentType, string text, string extraHeaders)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            // The reason phrase is "Error" for every status but 200 and 401, where standard HTTP
            // uses phrases such as "Not Found" for 404; clients that go by the status code see no
            // difference.
            string head = string.Format("HTTP/1.1 {0} {1}\r\n{2}Content-Type: {3}\r\nContent-Length: {4}\r\nConnection: close\r\n\r\n",
                status, status == 200 ? "OK" : status == 401 ? "Unauthorized" : "Error", extraHeaders, contentType, body.Length);
            byte[] bytes = Encoding.ASCII.GetBytes(head).Concat(body).ToArray();
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            m_listeners.ForEach(l => l.Stop());
        }
    }
}
