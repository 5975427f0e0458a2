/*
 * Mirrors the native row field by field so it can be passed directly to the IP helper calls.
 * Sequential layout reproduces the native padding, so field order and widths must match exactly.
 * Adding, dropping or resizing any field shifts every later offset.
 */
using System.Runtime.InteropServices;

namespace DockingService.RoutingManager
{
    /// <summary>
    /// MIB_IPINTERFACE_ROW: the IP settings of an interface, as GetIpInterfaceEntry and SetIpInterfaceEntry take them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct InterfaceRow
    {
        public uint Family;                      // ADDRESS_FAMILY, AF_INET for IPv4
        /// <summary>
        /// A 64-bit LUID, so sequential layout aligns it to 8 bytes and leaves padding after
        /// Family, as the native struct does.
        /// </summary>
        public ulong InterfaceLuid;
        public uint InterfaceIndex;
        public uint MaxReassemblySize;
        public ulong InterfaceIdentifier;
        public uint MinRouterAdvertisementInterval;
        public uint MaxRouterAdvertisementInterval;
        /// <summary>
        /// Native BOOLEAN fields are one byte. They are declared as byte because a bool field would
        /// marshal as four bytes and misalign the row.
        /// </summary>
        public byte AdvertisingEnabled;
        public byte ForwardingEnabled;
        public byte WeakHostSend;
        public byte WeakHostReceive;
        public byte UseAutomaticMetric;          // 1 when Windows chooses the metric
        public byte UseNeighborUnreachabilityDetection;
        public byte ManagedAddressConfigurationSupported;
        public byte OtherStatefulConfigurationSupported;
        public byte AdvertiseDefaultRoute;
        public int RouterDiscoveryBehavior;
        public uint DadTransmits;
        public uint BaseReachableTime;
        public uint RetransmitTime;
        public uint PathMtuDiscoveryTimeout;
        public int LinkLocalAddressBehavior;
        public uint LinkLocalAddressTimeout;
        /// <summary>
        /// Inlined as exactly 16 uints in the native row. The array must have that length when the
        /// row is marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public uint[] ZoneIndices;
        public uint SitePrefixLength;
        /// <summary>
        /// Setting the metric through SetIpInterfaceEntry only takes effect with UseAutomaticMetric
        /// at 0.
        /// </summary>
        public uint Metric;
        public uint NlMtu;
        /// <summary>
        /// This and the fields below report interface state.
        /// </summary>
        public byte Connected;
        public byte SupportsWakeUpPatterns;
        public byte SupportsNeighborDiscovery;
        public byte SupportsRouterDiscovery;
        public uint ReachableTime;
        public byte TransmitOffload;
        public byte ReceiveOffload;
        public byte DisableDefaultRoutes;
    }
}
