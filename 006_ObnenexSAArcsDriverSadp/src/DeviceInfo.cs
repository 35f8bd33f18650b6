/*
 * Describes, field for field, the fixed-layout record that native discovery code hands back for
 * each device it finds, so the marshaler can copy it into managed form. Field order and every
 * SizeConst set the unmanaged layout, so adding, removing or reordering a member shifts every
 * later offset.
 */
using System.Runtime.InteropServices;

namespace Obnenex.SA.ArcsDriver.Sadp
{
    public struct DeviceInfo
    {
        /// <summary>
        /// ByValTStr embeds a fixed character buffer inline, and SizeConst counts the terminator,
        /// so Series holds at most 11 characters and longer text is cut off.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
        public string Series;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
        public string SerialNO;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string  MAC;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string  IPv4Address;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string IPv4SubnetMask;
        /// <summary>
        /// The widths of these numeric fields are part of the layout, so changing uint to ushort
        /// here would move every field after it.
        /// </summary>
        public uint DeviceType;
        public uint Port;
        public uint NumberOfEncoders;
        public uint NumberOfHardDisk;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
        public string DeviceSoftwareVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
        public string DSPVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
        public string BootTime;
        public int Result;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string DevDesc;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string OEMinfo; 
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string IPv4Gateway;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46)]
        public string IPv6Address;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 46)]
        public string IPv6Gateway;
        public byte IPv6MaskLen;
        public byte Support;
        public byte DhcpEnabled;
        public byte DeviceAbility;
        public ushort HttpPort;
        public ushort DigitalChannelNum;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string CmsIPv4;
        public ushort CmsPort;
        public byte  OEMCode;
        public byte Activated;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string BaseDesc;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Res;        
    }
}
