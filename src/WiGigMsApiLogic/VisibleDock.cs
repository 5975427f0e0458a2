using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace WiGigMsApiLogic
{
    /// <summary>
    /// A dock in range, as a query reports it to the docking host.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class VisibleDock
    {
        /// <summary>
        /// Marshalled as an inline buffer of MaxDockName characters. A longer name is cut short.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MaxDockName)]
        public string DisplayName;

        public Guid DeviceId;

        /// <summary>
        /// ByValArray needs exactly MacLen bytes when marshalled. This default keeps a new dock
        /// marshallable before an address is set.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Constants.MacLen)]
        public byte[] HardwareAddress = new byte[Constants.MacLen];

        /// <summary>
        /// The hardware address as text, XX:XX:XX:XX:XX:XX (the dock's id).
        /// </summary>
        public string Bssid
        {
            // For example, bytes 0A 1B 2C 3D 4E 5F read as "0A:1B:2C:3D:4E:5F", in uppercase hex.
            get { return BitConverter.ToString(HardwareAddress).Replace('-', ':'); }
            // Takes colon-separated hex pairs. The array's length is the number of pairs, so only
            // MacLen pairs marshal.
            set { HardwareAddress = value.Split(':').Select(b => Convert.ToByte(b, 16)).ToArray(); }
        }

        /// <summary>
        /// The pairing methods the dock allows (PairingMethodsEnum flags).
        /// </summary>
        public ushort PairingMethods;

        /// <summary>
        /// Marshalled as a 4-byte Win32 BOOL, not a single byte.
        /// </summary>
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
