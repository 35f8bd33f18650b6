using System;
using System.Net;

namespace DordaNex
{
    /// <summary>
    /// EventArgs for the end of a change of network settings.
    /// Contains the new settings and the message for the user
    /// </summary>
    public class NetworkSettingsChangeEventArgs : EventArgs
    {
        public IPAddress IPAddress { get; private set; }

        public IPAddress Netmask { get; private set; }

        public IPAddress Gateway { get; private set; }

        public string Message { get; private set; }

        public NetworkSettingsChangeEventArgs(IPAddress ipAddress, IPAddress netmask, IPAddress gateway, string message)
        {
            IPAddress = ipAddress;
            Netmask = netmask;
            Gateway = gateway;
            Message = message;
        }
    }
}
