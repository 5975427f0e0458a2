using System;
using System.Runtime.InteropServices;

namespace WiGigMsApiLogic
{
    /// <summary>
    /// A dock in range, as a query reports it to the docking host.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class VisibleDock
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MaxDockName)]
        public string DisplayName;

        public Guid DeviceId;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MaxDockName)]
        public string Bssid;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Constants.MacLen)]
        public byte[] HardwareAddress = new byte[Constants.MacLen];

        /// <summary>
        /// The pairing methods the dock allows (PairingMethodsEnum flags).
        /// </summary>
        public ushort PairingMethods;

        [MarshalAs(UnmanagedType.Bool)]
        public bool Paired;

        [MarshalAs(UnmanagedType.Bool)]
        public bool AutoConnectDisabled;

        public override string ToString()
        {
            return $"{DisplayName} ({Bssid}), PairingMethods: {PairingMethods}, Paired: {Paired}, AutoConnectDisabled: {AutoConnectDisabled}";
        }
    }
}
