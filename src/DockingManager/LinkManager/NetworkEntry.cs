using System;

namespace DockingManager.LinkManager
{
    /// <summary>
    ///     A dock's network as one adapter sees it.
    /// </summary>
    public class NetworkEntry
    {
        /// <summary>
        ///     The SSID.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Entries with equal DockId are grouped into one DockStation.
        /// </summary>
        public string DockId { get; set; }

        public string DockName { get; set; }

        /// <summary>
        ///     The id of the adapter that sees the network.
        /// </summary>
        public Guid InterfaceId { get; set; }

        public string AdapterName { get; set; }

        /// <summary>
        /// Taken from the adapter, not the network: true for every network an 11ad adapter sees.
        /// </summary>
        public bool Is11ad { get; set; }

        /// <summary>
        /// The state at scan time; it is not updated afterwards.
        /// </summary>
        public bool IsConnected { get; set; }

        public bool IsSecured { get; set; }
    }
}
