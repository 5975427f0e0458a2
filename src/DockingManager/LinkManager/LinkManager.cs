using System;
using System.Linq;
using System.Threading.Tasks;
using WirelessRadio;

namespace DockingManager.LinkManager
{
    /// <summary>
    ///     The link layer of the docking engine: scans the wireless adapters for docks, connects and
    ///     disconnects their networks, and reports the adapters.
    /// </summary>
    public class LinkManager : IDisposable
    {
        #region Fields

        private readonly Radio _radio = new Radio();
        private readonly Tracer _tracer = new Tracer("LinkManager");
        /// <summary>
        /// Replaced whole by each scan and never changed in place, so readers always get one scan's
        /// complete array.
        /// </summary>
        private DockStation[] _cachedScanResults = new DockStation[0];

        #endregion

        #region Constructors

        public LinkManager()
        {
            // Stays subscribed until Dispose.
            _radio.Connected += RadioConnected;
        }

        #endregion

        #region Events

        /// <summary>
        ///     Raised with the network entry when an adapter has connected and got its address.
        /// </summary>
        public event EventHandler<NetworkEntry> L3Connected;

        #endregion

        #region Public Methods

        /// <summary>
        ///     Scans every adapter and groups what they see into one dock a dock id.
        /// </summary>
        /// <param name="isFreshScan">True for a fresh scan, which is what the radio always makes.</param>
        public Task<DockStation[]> ScanAsync(bool isFreshScan)
        {
            return Task.Run(() =>
            {
                // Adapters are scanned one after another. A dock seen by two adapters yields two
                // entries with the same dock id.
                var entries = _radio.GetAdapters().SelectMany(adapter => _radio.Scan(adapter.Id)
                    .Select(network => ToNetworkEntry(adapter, network)));
                // Two adapters seeing dock "D1", one of them 11ad, give one DockStation with two
                // entries, and the 11ad entry is chosen. The name comes from the first entry.
                var docks = entries.GroupBy(e => e.DockId).Select(g => new DockStation
                {
                    DockId = g.Key,
                    Name = g.First().DockName,
                    NetworkEntries = g.ToArray(),
                    ChosenNetworkEntry = g.FirstOrDefault(e => e.Is11ad) ?? g.First(),
                    IsDocked = g.Any(e => e.IsConnected)
                }).ToArray();

                _tracer.WriteDebugLog("ScanAsync - {0} docks: {1}", docks.Length, string.Join(", ", docks.Select(d => d.ToString())));
                // Written from a pool thread. GetCachedScanResults returns whichever array was
                // assigned last.
                _cachedScanResults = docks;
                return docks;
            });
        }

        /// <summary>
        ///     The docks of the last scan (none before the first).
        /// </summary>
        public DockStation[] GetCachedScanResults()
        {
            return _cachedScanResults;
        }

        /// <summary>
        ///     Connects the entry's adapter to its network with the key.
        /// </summary>
        /// <returns>True when the radio accepted the connection.</returns>
        public Task<bool> ConnectAsync(NetworkEntry entry, string key)
        {
            return Task.Run(() =>
            {
                // Connects through the entry's own adapter, to the network named by its SSID.
                var connected = _radio.Connect(entry.InterfaceId, entry.Name, key);
                _tracer.WriteDebugLog("ConnectAsync - {0} on {1}: {2}", entry.Name, entry.AdapterName, connected);
                return connected;
            });
        }

        /// <summary>
        ///     Checks a key (PIN or passphrase) against the dock of the entry.
        /// </summary>
        public bool CheckKey(NetworkEntry entry, string key)
        {
            // Only the SSID is passed, not the adapter.
            return _radio.CheckKey(entry.Name, key);
        }

        public Task DisconnectAsync(Guid interfaceId)
        {
            return Task.Run(() =>
            {
                _tracer.WriteDebugLog("DisconnectAsync - interface {0}", interfaceId);
                // Disconnects the whole adapter, not one network.
                _radio.Disconnect(interfaceId);
            });
        }

        public NetworkAdapterInfo[] GetNetworkAdaptersInfo()
        {
            return _radio.GetAdapters().Select(adapter => new NetworkAdapterInfo
            {
                Id = adapter.Id,
                Index = adapter.Index,
                Metric = adapter.Metric,
                Address = adapter.Address,
                FriendlyName = adapter.Name,
                Description = adapter.Description
            }).ToArray();
        }

        public void Dispose()
        {
            _radio.Connected -= RadioConnected;
        }

        #endregion

        #region Private Methods

        private static NetworkEntry ToNetworkEntry(RadioAdapter adapter, RadioNetwork network)
        {
            return new NetworkEntry
            {
                Name = network.Ssid,
                DockId = network.DockId,
                DockName = network.DockName,
                InterfaceId = adapter.Id,
                AdapterName = adapter.Name,
                Is11ad = adapter.Is11ad,
                IsConnected = network.IsConnected,
                IsSecured = network.IsSecured
            };
        }

        private void RadioConnected(object sender, RadioAdapter adapter)
        {
            // The adapter's network is found by scanning that adapter again and matching the
            // connected SSID. No match raises no event.
            var network = _radio.Scan(adapter.Id).FirstOrDefault(n => n.Ssid == adapter.ConnectedSsid);
            if (network == null)
            {
                return;
            }

            _tracer.WriteDebugLog("L3Connected - {0} on {1}, address {2}", network.Ssid, adapter.Name, adapter.Address);
            L3Connected?.Invoke(this, ToNetworkEntry(adapter, network));
        }

        #endregion
    }
}
