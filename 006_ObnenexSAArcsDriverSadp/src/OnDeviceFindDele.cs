/*
 * Stdcall callback type through which native discovery delivers each DeviceInfo record with its
 * user pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Obnenex.SA.ArcsDriver.Sadp
{
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void OnDeviceFind(DeviceInfo deviceInfo, IntPtr userData);
}
