using System.Runtime.InteropServices;

namespace RoutingHelper
{
    /// <summary>
    /// Mirrors the buffer GetIpForwardTable fills: a row count, then that many rows. SizeConst=1
    /// maps only the first row, so the rest are read by pointer arithmetic.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(false)]
    internal struct IpForwardTable
    {
        public uint Size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=1)]
        public IpForwardRow[] Table;
    }

    /// <summary>
    /// Field order and widths must match the native route row exactly, because the struct is
    /// marshalled by sequential layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct IpForwardRow
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint dwForwardDest;   // destination IP address  ( byte-order must be reversed )
        [MarshalAs(UnmanagedType.U4)] 
        public uint dwForwardMask;   // destination IP mask  ( byte-order must be reversed )
        [MarshalAs(UnmanagedType.U4)] 
        public uint dwForwardPolicy;   // IP routing policy, 0 is the default policy which is used
        [MarshalAs(UnmanagedType.U4)] 
        public uint dwForwardNextHop;  // IP address of the gateway ( byte-order must be reversed )
        public int dwForwardIfIndex;    // Index of the interface to be used
        public ForwardType dwForwardType;
        public ForwardProtocol dwForwardProto;
        public int dwForwardAge;      // the age of the route
        public int dwForwardNextHopAS;
        public int dwForwardMetric1;   // cost - routing metric for this route,  -1 = ignore this field when making decisions
        public int dwForwardMetric2;   // metrics 2, 3 and 4 can be used by other routing protocols,  -1 = ignore
        public int dwForwardMetric3;   // as above
        public int dwForwardMetric4;   // as above
        public int dwForwardMetric5;
    }
}
