/*
 * Fixed-layout network settings passed by reference to SadpWrapper.ModifyDeviceNetParam. Field
 * order and the SizeConst values set the unmanaged layout, and each string buffer cuts off text
 * longer than its SizeConst minus one character.
 */
using System.Runtime.InteropServices;

namespace Obnenex.SA.ArcsDriver.Sadp
{
    public struct SadpDevNetParam
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string IPv4Address;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string IPv4SubNetMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string IPv4Gateway;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string IPv6Address;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string IPv6Gateway;
        public ushort Port;
        public byte IPv6MaskLen;
        public byte DhcpEnable;
        public ushort HttpPort;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 126)]
        public string Reserved;
    }
}
