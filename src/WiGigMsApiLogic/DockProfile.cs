using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace WiGigMsApiLogic
{
    /// <summary>
    /// A paired dock as the docking host keeps it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class DockProfile
    {
        /// <summary>
        /// The name is marshalled into a fixed buffer and cut to fit MaxDockName characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MaxDockName)]
        public string DisplayName;

        public Guid DeviceId;

        /// <summary>
        /// Must stay exactly MacLen bytes, because ByValArray marshalling copies a fixed size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Constants.MacLen)]
        public byte[] HardwareAddress = new byte[Constants.MacLen];

        /// <summary>
        /// The hardware address as text, XX:XX:XX:XX:XX:XX (the dock's id).
        /// </summary>
        public string Bssid
        {
            // Example: bytes 00 1A 2B 3C 4D 5E give "00:1A:2B:3C:4D:5E".
            get { return BitConverter.ToString(HardwareAddress).Replace('-', ':'); }
            // Replaces the array with one byte per colon-separated hex part. A part that is not
            // hex throws FormatException.
            set { HardwareAddress = value.Split(':').Select(b => Convert.ToByte(b, 16)).ToArray(); }
        }

        [MarshalAs(UnmanagedType.Bool)]
        public bool AutoConnect;

        public override string ToString()
        {
            return $"{DisplayName} ({Bssid}), AutoConnect: {AutoConnect}";
        }
    }
}
