using System;
using System.Runtime.InteropServices;

namespace WiGigMsApiLogic
{
    /// <summary>
    /// A paired dock as the docking host keeps it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class DockProfile
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MaxDockName)]
        public string DisplayName;

        public Guid DeviceId;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MaxDockName)]
        public string Bssid;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Constants.MacLen)]
        public byte[] HardwareAddress = new byte[Constants.MacLen];

        [MarshalAs(UnmanagedType.Bool)]
        public bool AutoConnect;

        public override string ToString()
        {
            return $"{DisplayName} ({Bssid}), AutoConnect: {AutoConnect}";
        }
    }
}
