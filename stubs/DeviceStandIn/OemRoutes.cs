// Stand-in devices (not product code): the parameter list of the "oem" family (BC/FD cameras).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DeviceStandIn
{
    /// <summary>
    /// GET /obnenex-cgi/admin/param.cgi?action=list[&amp;group=G...]: the device's "root." keys as
    /// key=value lines, all of them or those of the groups (a group is a key or a key prefix
    /// ending before a '.'). The device model comes from the spec (oem@127.0.0.4@FD62), BC-21
    /// if none; it decides how many video streams the resolution list holds.
    /// </summary>
    public class OemRoutes : HttpRoutes
    {
        public override string Family { get { return "oem"; } }

        public override void Initialize(StandInDevice device)
        {
            if (device.Family != Family)
            {
                return;
            }
            string model = device.Model ?? "BC-21";
            byte[] address = device.Address.GetAddressBytes();
            device["root.Brand.Brand"] = "Obnenex";
            device["root.Brand.ProdShortName"] = model;
            device["root.Network.HostName"] = "Obnenex";
            device["root.Network.IPAddress"] = device.Address.ToString();
            device["root.Network.SubnetMask"] = "255.255.255.0";
            device["root.Network.DefaultRouter"] = "127.0.0.1";
            device["root.Network.BootProto"] = "none";
            device["root.Network.eth0.MACAddress"] = string.Format("00:1A:2B:{0:X2}:{1:X2}:{2:X2}", address[1], address[2], address[3]);
            device["root.Properties.Firmware.Version"] = "4.40";
            device["root.Properties.Audio.Audio"] = "yes";
            device["root.AudioSource.A0.BitRate"] = "alaw";
            device["root.Image.I0.RateControl.MaxFPS"] = "25";
            // One entry per stream slot: BC/FD-64 M-JPEG, MPEG-4, H.264, H.264; other 6x
            // M-JPEG, H.264, H.264; 2x MPEG-4, M-JPEG.
            device["root.Image.I0.Appearance.Resolution"] =
                Regex.IsMatch(model, "(BC|FD)-?64", RegexOptions.IgnoreCase) ? "640x480,640x480,1280x720,640x360"
                : Regex.IsMatch(model, "(BC|FD)-?6", RegexOptions.IgnoreCase) ? "640x480,1280x720,640x360"
                : "640x480,320x240";
        }

        public override bool Serve(StandInDevice device, HttpRequest request, HttpReply reply)
        {
            List<KeyValuePair<string, string>> query = request.QueryPairs;
            if (request.Method != "GET" || request.Path != "/obnenex-cgi/admin/param.cgi"
                || !query.Any(p => p.Key == "action" && p.Value == "list"))
            {
                return false;
            }
            List<string> groups = query.Where(p => p.Key == "group").Select(p => "root." + p.Value).ToList();
            reply.Text = KeyValues(device, device.Params.Keys.OrderBy(k => k, StringComparer.Ordinal)
                .Where(k => groups.Count == 0 || groups.Any(g => k == g || k.StartsWith(g + "."))));
            return true;
        }
    }
}
