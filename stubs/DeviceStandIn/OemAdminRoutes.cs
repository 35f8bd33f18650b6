// Stand-in devices (not product code): the setting, credential, restore and upgrade requests of
// family "oem", as 002_DordaNex/src/OemHttpApiParameter.cs and HttpApi.cs send them, under either
// path prefix (/obnenex-cgi or /cgi-bin).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DeviceStandIn
{
    /// <summary>
    /// date.cgi sets the host name (system_hostname), the time zone, the time source (method=auto
    /// with ntpaddr and updateinterval, or manu/sync with a date and time) and DST (dst_enabled=1
    /// with the dst_* rules; none of them turns DST off) as root.Network.HostName and root.Time.*
    /// parameters, so the parameter list shows them. admin/param.cgi?action=update sets each
    /// Key=Value as root.Key (other actions are not served here); admin/pwdgrp.cgi sets the password
    /// of the device's user; POST admin/params.cgi sets the root.* lines of a restored backup.
    /// begintoupgrade.cgi, POST upload.cgi (a multipart form with a file part) and POST
    /// doupgrade.cgi (after an upload) answer 200. Queries are form-decoded ('+' is a space).
    /// </summary>
    public class OemAdminRoutes : HttpRoutes
    {
        const string ROOT = "root.";

        static readonly string[] s_prefixes = { "/obnenex-cgi/", "/cgi-bin/" };

        /// <summary>The firmware file a device got last, until it upgrades.</summary>
        static readonly ConcurrentDictionary<StandInDevice, MultipartForm.Part> s_uploads = new ConcurrentDictionary<StandInDevice, MultipartForm.Part>();

        public override string Family { get { return "oem"; } }

        /// <summary>The time parameters (months 0-11, weekdays 0-6, -1 for the last week).</summary>
        public override void Initialize(StandInDevice device)
        {
            if (device.Family != Family)
            {
                return;
            }
            Dictionary<string, string> defaults = new Dictionary<string, string>
            {
                { "root.Time.SynSource", "NTP" },
                { "root.Time.NTP.Server", "127.0.0.1" },
                { "root.Time.NTP.Update", "day" },
                { "root.Time.TimeZone", "GMT+1" },
                { "root.Time.DST.Enabled", "yes" },
                { "root.Time.DST.Offset", "01:00:00" },
                { "root.Time.DST.StartMonth", "2" },
                { "root.Time.DST.StartDay", "0" },
                { "root.Time.DST.StartTypeOfDate", "-1" },
                { "root.Time.DST.StartTime", "02:00:00" },
                { "root.Time.DST.StopMonth", "9" },
                { "root.Time.DST.StopDay", "0" },
                { "root.Time.DST.StopTypeOfDate", "-1" },
                { "root.Time.DST.StopTime", "03:00:00" },
            };
            foreach (KeyValuePair<string, string> pair in defaults)
            {
                device.Params.TryAdd(pair.Key, pair.Value);
            }
        }

        public override bool Serve(StandInDevice device, HttpRequest request, HttpReply reply)
        {
            string prefix = s_prefixes.FirstOrDefault(p => request.Path.StartsWith(p));
            if (prefix == null)
            {
                return false;
            }
            Dictionary<string, string> query = FormPairs(request.Query)
                .GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.Last().Value);
            switch (request.Method + " " + request.Path.Substring(prefix.Length))
            {
                case "GET date.cgi":
                    SetDate(device, query);
                    return true;
                case "GET admin/param.cgi":
                    if (Field(query, "action") != "update")
                    {
                        return false;
                    }
                    foreach (KeyValuePair<string, string> pair in query.Where(p => p.Key != "action" && p.Key != "group"))
                    {
                        device[ROOT + pair.Key] = pair.Value;
                    }
                    return true;
                case "GET admin/pwdgrp.cgi":
                    if (Field(query, "action") == "update" && Field(query, "user") == device.UserName && Field(query, "pwd") != null)
                    {
                        device.Password = query["pwd"];
                    }
                    return true;
                case "POST admin/params.cgi":
                    foreach (KeyValuePair<string, string> line in BodyLines(request).Where(l => l.Key.StartsWith(ROOT)))
                    {
                        device[line.Key] = line.Value;
                    }
                    return true;
                case "GET begintoupgrade.cgi":
                    return true;
                case "POST upload.cgi":
                    MultipartForm.Part file = MultipartForm.Parts(request).FirstOrDefault(p => p.FileName != null);
                    if (file == null || file.Length == 0)
                    {
                        reply.Status = 400;
                        reply.Text = "no firmware file";
                        return true;
                    }
                    s_uploads[device] = file;
                    return true;
                case "POST doupgrade.cgi":
                    MultipartForm.Part uploaded;
                    if (!s_uploads.TryRemove(device, out uploaded))
                    {
                        reply.Status = 400;
                        reply.Text = "no firmware uploaded";
                        return true;
                    }
                    Console.WriteLine("{0}: firmware {1} ({2} bytes) installed", device, uploaded.FileName, uploaded.Length);
                    return true;
            }
            return false;
        }

        /// <summary>The query's pairs, form-decoded ('+' is a space, then %xx).</summary>
        static IEnumerable<KeyValuePair<string, string>> FormPairs(string query)
        {
            return query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(new[] { '=' }, 2))
                .Select(p => new KeyValuePair<string, string>(FormDecode(p[0]), p.Length > 1 ? FormDecode(p[1]) : ""));
        }

        static string FormDecode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        static string Field(Dictionary<string, string> query, string name)
        {
            string value;
            return query.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>Keeps what date.cgi was told under the names the parameter list shows.</summary>
        static void SetDate(StandInDevice device, Dictionary<string, string> query)
        {
            Action<string, string> keep = (name, key) =>
            {
                string value = Field(query, name);
                if (value != null) device[key] = value;
            };
            keep("system_hostname", "root.Network.HostName");
            keep("timezone", "root.Time.TimeZone");
            string method = Field(query, "method");
            if (method == null)
            {
                return;
            }
            device["root.Time.SynSource"] = method == "auto" ? "NTP" : "None";
            keep("ntpaddr", "root.Time.NTP.Server");
            keep("updateinterval", "root.Time.NTP.Update");
            keep(method == "sync" ? "pcdate" : "system_date", "root.Time.SystemDate");
            keep(method == "sync" ? "pctime" : "system_time", "root.Time.SystemTime");
            device["root.Time.DST.Enabled"] = Field(query, "dst_enabled") == "1" ? "yes" : "no";
            keep("dst_offset", "root.Time.DST.Offset");
            foreach (string end in new[] { "start", "end" })
            {
                string key = "root.Time.DST." + (end == "start" ? "Start" : "Stop");
                keep("dst_" + end + "_month", key + "Month");
                keep("dst_" + end + "_weekday", key + "Day");
                keep("dst_" + end + "_time", key + "Time");
                string week = Field(query, "dst_" + end + "_day");
                if (week != null) device[key + "TypeOfDate"] = week.TrimEnd('w');
            }
        }
    }

    /// <summary>
    /// The parts of a multipart/form-data body. A header line that starts with a space or a tab
    /// continues the one before it.
    /// </summary>
    public static class MultipartForm
    {
        public class Part
        {
            public string Name;
            /// <summary>The filename of a file part, else null.</summary>
            public string FileName;
            public int Length;
        }

        public static List<Part> Parts(HttpRequest request)
        {
            List<Part> parts = new List<Part>();
            string contentType;
            Match boundary = request.Headers.TryGetValue("Content-Type", out contentType)
                ? Regex.Match(contentType, "boundary=\"?([^\";]+)\"?") : Match.Empty;
            if (!boundary.Success)
            {
                return parts;
            }
            // Latin-1 keeps one character per byte, so lengths are byte counts.
            string body = Encoding.GetEncoding(28591).GetString(request.Body);
            string[] sections = body.Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None);
            // Before the first boundary is the preamble; from "--" on, the epilogue.
            foreach (string section in sections.Skip(1).TakeWhile(s => !s.StartsWith("--")))
            {
                int headerEnd = section.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0)
                {
                    continue;
                }
                string headers = Regex.Replace(section.Substring(0, headerEnd), "\r\n[ \t]+", " ");
                Match disposition = Regex.Match(headers, "^Content-Disposition:(.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                Match name = Regex.Match(disposition.Groups[1].Value, "\\bname=\"([^\"]*)\"");
                Match fileName = Regex.Match(disposition.Groups[1].Value, "\\bfilename=\"([^\"]*)\"");
                int length = section.Length - headerEnd - 4;
                if (section.EndsWith("\r\n"))
                {
                    length -= 2;
                }
                parts.Add(new Part
                {
                    Name = name.Success ? name.Groups[1].Value : null,
                    FileName = fileName.Success ? fileName.Groups[1].Value : null,
                    Length = Math.Max(length, 0),
                });
            }
            return parts;
        }
    }
}
