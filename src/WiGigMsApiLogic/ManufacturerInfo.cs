/*
 * Holds a dock's manufacturer, firmware version and dock type as Unicode strings laid out in
 * sequence for native interop.
 */
using System.Runtime.InteropServices;

namespace WiGigMsApiLogic
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ManufacturerInfo
    {
        /// <summary>
        /// Each string is stored inline in a fixed buffer of Constants.MaxInfoString (100)
        /// characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MaxInfoString)]
        public string manufacturer;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MaxInfoString)]
        public string firmwareVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Constants.MaxInfoString)]
        public string dockType;
    }
}
