using System;
using System.Collections.Generic;
using System.Text;

namespace Obnenex.SA.ArcsDriver.RenvoTec
{
    /// <summary>
    /// The text of the OEM broadcast, used by CommsHandler and ArcsTransmitChannel: one
    /// "key=value" line per field, UTF-8. The "message" line says what it is:
    /// "detect" (a host asks every device, broadcast to port 6666),
    /// "device" (a device answers with its details, to the asking host's port 6667),
    /// "network" (a host gives the device with the given MAC address new network settings,
    /// broadcast to port 6666; the device does not answer).
    /// </summary>
    internal static class OemBroadcastMessage
    {
        #region Constants

        public const int REQUEST_PORT = 6666;
        public const int REPLY_PORT = 6667;

        public const string KEY_MESSAGE = "message";
        public const string MESSAGE_DETECT = "detect";
        public const string MESSAGE_DEVICE = "device";
        public const string MESSAGE_NETWORK = "network";

        public const string KEY_IP = "ip";
        /// <summary>
        /// MAC address with colons, e.g. "00:11:22:AA:BB:CC".
        /// </summary>
        public const string KEY_MAC = "mac";
        public const string KEY_NAME = "name";
        public const string KEY_SUBNET = "subnet";
        public const string KEY_GATEWAY = "gateway";
        public const string KEY_BRAND = "brand";
        public const string KEY_MODEL = "model";
        public const string KEY_FIRMWARE = "firmware";
        public const string KEY_SERIAL = "serial";
        public const string KEY_PROJECT = "project";
        /// <summary>
        /// "yes" or "no".
        /// </summary>
        public const string KEY_DHCP = "dhcp";

        #endregion Constants

        #region Public Methods

        /// <summary>
        /// The message text of the given fields; a null value gives an empty one.
        /// </summary>
        public static string Format(IEnumerable<KeyValuePair<string, object>> fields)
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, object> field in fields)
            {
                text.AppendFormat("{0}={1}\n", field.Key, field.Value);
            }
            return text.ToString();
        }

        /// <summary>
        /// The fields of a received message; lines without '=' are skipped.
        /// </summary>
        public static Dictionary<string, string> Parse(byte[] message)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string line in Encoding.UTF8.GetString(message).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = line.Split(new[] { '=' }, 2);
                if (pair.Length == 2)
                {
                    fields[pair[0]] = pair[1];
                }
            }
            return fields;
        }

        #endregion Public Methods
    }
}
