using System;
using System.Net;

namespace DockingManager.LinkManager
{
    /// <summary>
    ///     A wireless adapter of this machine.
    /// </summary>
    public class NetworkAdapterInfo
    {
        /// <summary>
        /// The same id as NetworkEntry.InterfaceId for networks this adapter sees.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Index and Metric are copied unchanged from the radio adapter.
        /// </summary>
        public uint Index { get; set; }

        public uint Metric { get; set; }

        /// <summary>
        ///     The adapter's IPv4 address: null while it has none.
        /// </summary>
        public IPAddress Address { get; set; }

        public string FriendlyName { get; set; }

        public string Description { get; set; }
    }
}
