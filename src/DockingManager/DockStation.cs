using DockingManager.LinkManager;

namespace DockingManager
{
    /// <summary>
    ///     A dock in range: the networks that carry its dock id, each through the adapter that sees it.
    /// </summary>
    public class DockStation
    {
        /// <summary>
        /// The key that groups scanned networks into one dock and matches a dock to its saved
        /// profile.
        /// </summary>
        public string DockId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Never empty when built by a scan, since each group holds at least one entry.
        /// </summary>
        public NetworkEntry[] NetworkEntries { get; set; }

        /// <summary>
        ///     The network to dock through: the 11ad one where the dock has one, else its first.
        /// </summary>
        public NetworkEntry ChosenNetworkEntry { get; set; }

        /// <summary>
        ///     True while one of the dock's networks is connected.
        /// </summary>
        public bool IsDocked { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1}){2}", Name, DockId, IsDocked ? " docked" : string.Empty);
        }
    }
}
