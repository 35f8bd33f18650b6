// Stand-in devices (not product code): the lantedor family's parameter API (/api/param.cgi) and event streams (/api/events.cgi).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceStandIn
{
    /// <summary>
    /// A lantedor camera: one video input with H.264 and M-JPEG streams, motion detection, two
    /// input pins. GET /api/param.cgi?req=K&amp;req=K2 answers key=value lines; POST sets the body's
    /// key=value lines and echoes them. /api/events.cgi?MotionEvent:N=on or ?InputPin:N=on sends
    /// the current state and keeps the connection open, pushing a document on every change of
    /// VideoInput.N.Motion.State (on|off) or InputPin.N.State (open|close).
    /// </summary>
    public class LantedorRoutes : HttpRoutes
    {
        public const string FAMILY = "lantedor";

        public override string Family { get { return FAMILY; } }

        public override void Initialize(StandInDevice device)
        {
            if (device.Family != FAMILY)
            {
                return;
            }
            byte last = device.Address.GetAddressBytes()[3];
            Dictionary<string, string> defaults = new Dictionary<string, string>
            {
                { "General.UnitName", "Lantedor " + device.Address },
                { "General.Brand.CompanyName", "Obnenex" },
                { "General.Brand.ModelName", "SC56" },
                { "General.FirmwareVersion", "5.6.1" },
                { "General.SerialNumber", "SN5600" + last.ToString("D3") },
                { "General.SlotNumber", "1" },
                { "General.ProtocolVersion", "1.0" },
                { "Network.1.MacAddress", "00:11:22:33:44:" + last.ToString("X2") },
                { "Network.1.StaticSubnetMask", "255.255.255.0" },
                { "Network.1.StaticDefaultGateway", "127.0.0.1" },
                { "PTZ.Capabilities.EntityCount", "0" },
                { "AudioInput.Capabilities.EntityCount", "0" },
                { "AudioOutput.Capabilities.EntityCount", "0" },
                { "VideoOutput.Capabilities.EntityCount", "0" },
                { "VideoInput.Capabilities.EntityCount", "1" },
                { "VideoInput.1.Capabilities.CodecList", "h264,mjpeg" },
                { "VideoInput.1.h264.Capabilities.StreamCount", "2" },
                { "VideoInput.1.h264.1.FrameRate", "25" },
                { "VideoInput.1.h264.1.Resolution", "1920x1080" },
                { "VideoInput.1.h264.2.FrameRate", "15" },
                { "VideoInput.1.h264.2.Resolution", "640x360" },
                { "VideoInput.1.mjpeg.Capabilities.StreamCount", "1" },
                { "VideoInput.1.mjpeg.1.FrameRate", "10" },
                { "VideoInput.1.mjpeg.1.Resolution", "640x480" },
                { "VideoInput.1.Motion.Capabilities.MotionSupported", "true" },
                { "VideoInput.1.Motion.Capabilities.RoiCount", "2" },
                { "VideoInput.1.Motion.ROI.1.Enabled", "false" },
                { "VideoInput.1.Motion.ROI.2.Enabled", "true" },
                { "VideoInput.1.Motion.State", "off" },
                { "InputPin.Capabilities.EntityCount", "2" },
                { "InputPin.1.State", "close" },
                { "InputPin.2.State", "close" },
            };
            foreach (KeyValuePair<string, string> pair in defaults)
            {
                device.Params.TryAdd(pair.Key, pair.Value);
            }
        }

        public override bool Serve(StandInDevice device, HttpRequest request, HttpReply reply)
        {
            if (request.Path == "/api/param.cgi" && request.Method == "GET")
            {
                reply.Text = KeyValues(device, request.QueryPairs.Where(p => p.Key == "req").Select(p => p.Value));
                return true;
            }
            if (request.Path == "/api/param.cgi" && request.Method == "POST")
            {
                List<KeyValuePair<string, string>> lines = BodyLines(request).ToList();
                lines.ForEach(l => device[l.Key] = l.Value);
                reply.Text = KeyValues(device, lines.Select(l => l.Key));
                return true;
            }
            if (request.Path == "/api/events.cgi")
            {
                return ServeEvents(device, request, reply);
            }
            return false;
        }

        /// <summary>The parameter that holds the state an event query names, or null.</summary>
        static string StateKey(HttpRequest request, out string element)
        {
            element = null;
            KeyValuePair<string, string> query = request.QueryPairs.FirstOrDefault();
            string[] parts = (query.Key ?? "").Split(':');
            int number;
            if (parts.Length != 2 || query.Value != "on" || !int.TryParse(parts[1], out number))
            {
                return null;
            }
            element = parts[0];
            switch (parts[0])
            {
                case "MotionEvent": return "VideoInput." + number + ".Motion.State";
                case "InputPin": return "InputPin." + number + ".State";
                default: return null;
            }
        }

        static bool ServeEvents(StandInDevice device, HttpRequest request, HttpReply reply)
        {
            string element;
            string key = StateKey(request, out element);
            string state = key == null ? null : device[key];
            if (state == null)
            {
                return false;
            }
            reply.Written = true;
            Stream stream = request.Stream;
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            WriteDocument(stream, element, state);
            // The client closing the connection ends the stream.
            Task<int> closed = stream.ReadAsync(new byte[1], 0, 1);
            try
            {
                while (!closed.Wait(100))
                {
                    string now = device[key];
                    if (now != state)
                    {
                        state = now;
                        WriteDocument(stream, element, state);
                    }
                }
            }
            catch (AggregateException) { }
            return true;
        }

        static void WriteDocument(Stream stream, string element, string state)
        {
            string document = string.Format("<UnitEvents Timestamp=\"{0:yyyy-MM-ddTHH:mm:ssZ}\"><{1} State=\"{2}\"/></UnitEvents>\r\n",
                DateTime.UtcNow, element, state);
            byte[] bytes = Encoding.UTF8.GetBytes(document);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }

    /// <summary>
    /// When StandIn.ToggleEvents is set, toggles every lantedor device's motion state and input
    /// pins every few seconds.
    /// </summary>
    public class LantedorEventToggle : IStandInService
    {
        const int TOGGLE_INTERVAL_MS = 4000;
        Timer m_timer;

        public void Initialize(StandInDevice device) { }

        public void Start(StandIn standIn)
        {
            if (!standIn.ToggleEvents)
            {
                return;
            }
            List<StandInDevice> devices = standIn.Of(LantedorRoutes.FAMILY).ToList();
            m_timer = new Timer(_ =>
            {
                foreach (StandInDevice device in devices)
                {
                    foreach (string key in device.Params.Keys.Where(k => k.EndsWith(".State")))
                    {
                        device[key] = Toggle(device[key]);
                    }
                }
            }, null, TOGGLE_INTERVAL_MS, TOGGLE_INTERVAL_MS);
        }

        static string Toggle(string state)
        {
            switch (state)
            {
                case "on": return "off";
                case "off": return "on";
                case "open": return "close";
                default: return "open";
            }
        }

        public void Dispose()
        {
            if (m_timer != null)
            {
                m_timer.Dispose();
            }
        }
    }
}
