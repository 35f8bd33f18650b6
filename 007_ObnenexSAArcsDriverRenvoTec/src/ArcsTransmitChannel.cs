using System.Collections.Generic;
using System.Net;

namespace Obnenex.SA.ArcsDriver.RenvoTec
{
    /// <summary>
    /// Sends new network settings to one BC/FD device over the OEM broadcast (a "network"
    /// message, OemBroadcastMessage). The device named by its MAC address applies them; it does
    /// not answer.
    /// </summary>
    public class ArcsTransmitChannel
    {
        #region Public Methods

        /// <summary>
        /// Broadcasts the new network settings of the device with the given MAC address.
        /// </summary>
        /// <param name="model">Model of the device.</param>
        /// <param name="oemProject">OEM project of the device.</param>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="ip">New IP address.</param>
        /// <param name="netmask">New subnet mask.</param>
        /// <param name="gateway">New default gateway.</param>
        /// <param name="macAddress">MAC address of the device, with dashes or colons.</param>
        /// <param name="dhcpEnabled">Whether the device takes its address from DHCP.</param>
        public void SendIPAddressInfo(string model, string oemProject, string deviceName, IPAddress ip, IPAddress netmask, IPAddress gateway, string macAddress, bool dhcpEnabled)
        {
            // Detection hands MAC addresses on with dashes; the message carries them with colons.
            string message = OemBroadcastMessage.Format(new Dictionary<string, object>
            {
                { OemBroadcastMessage.KEY_MESSAGE, OemBroadcastMessage.MESSAGE_NETWORK },
                { OemBroadcastMessage.KEY_MAC, macAddress.Replace('-', ':') },
                { OemBroadcastMessage.KEY_MODEL, model },
                { OemBroadcastMessage.KEY_PROJECT, oemProject },
                { OemBroadcastMessage.KEY_NAME, deviceName },
                { OemBroadcastMessage.KEY_IP, ip },
                { OemBroadcastMessage.KEY_SUBNET, netmask },
                { OemBroadcastMessage.KEY_GATEWAY, gateway },
                { OemBroadcastMessage.KEY_DHCP, dhcpEnabled ? "yes" : "no" }
            });
            new CommsHandler().SendRequestOverBroadcast(message);
        }

        #endregion Public Methods
    }
}
