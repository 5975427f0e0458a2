/*
 * Keeps Windows routing in line with dock wireless links. It lowers the priority of dock adapters
 * that lack internet access, trims duplicate links to one dock, and adds a missing subnet route
 * for the connected dock adapter. Start runs a worker that applies adapter metrics once and then
 * again on each connectivity change event. The link manager's L3Connected event drives dock link
 * cleanup and an immediate route check, while an optional one-shot timer repeats the route check
 * every five seconds and rearms itself after each run. Each entry point takes its own lock, and
 * Stop and Dispose turn off timer rearming and detach the event handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using DockingManager.LinkManager;
using RoutingHelper;

namespace DockingService.RoutingManager
{
    public class RoutingManager : IDisposable
    {
        private const uint IPv4 = 2; // AF_INET = IPv4;
        /// <summary>
        /// When true, Start arms the route check timer and each L3Connected event triggers a route
        /// check; Stop clears it, which also keeps the timer from rearming.
        /// </summary>
        public bool IsCheckRoutingTableEnabled { get; set; }
        /// <summary>
        /// When true, each L3Connected event runs CheckDockWlanConnections before any route check.
        /// </summary>
        public bool IsDisconnect11acEnabled { get; set; }

        /// <summary>
        /// Worker task created by Start; while it exists and has not completed, a second Start call
        /// returns without doing anything.
        /// </summary>
        private Task _worker;
        /// <summary>
        /// Recreated on every Start; Stop cancels it, which only keeps the worker from running if
        /// the cancel happens before the task begins.
        /// </summary>
        private CancellationTokenSource _cancellationSource;
        private NetworkEventsManager _networkEventsManager = new NetworkEventsManager();
        private DockingManager.LinkManager.LinkManager _wlanManager = new DockingManager.LinkManager.LinkManager();
        private Tracer _tracer = new Tracer("RoutingManager");
        /// <summary>
        /// One-shot timer (AutoReset is false), so a slow route check cannot overlap the next tick;
        /// CheckRoutingTableElapsed restarts it in its finally block.
        /// </summary>
        private System.Timers.Timer _checkRoutingTableTimer = new System.Timers.Timer();
        /// <summary>
        /// Metric given to dock adapters that are connected but have no internet access; a higher
        /// interface metric makes Windows prefer other interfaces. Defaults to 255 unless the
        /// constructor overrides it.
        /// </summary>
        private uint _highMetric = 255;
        /// <summary>
        /// Each lock guards one entry point: this one the connectivity handler, the next the
        /// L3Connected handler, and the last the route check, which both the timer and the
        /// L3Connected handler call.
        /// </summary>
        private object _locker = new object();
        private object _lockerL3Connected = new object();
        private object _checkRoutingLocker = new object();

        /// <summary>
        /// Constructor with default parameters
        /// </summary>
        public RoutingManager()
        {
            IsCheckRoutingTableEnabled = false;
            _checkRoutingTableTimer.Elapsed += CheckRoutingTableElapsed;
            _checkRoutingTableTimer.AutoReset = false;
            _checkRoutingTableTimer.Interval = 5000; // 5 second
            // Subscribing here rather than in Start means dock cleanup and route checks can run on
            // L3Connected even before Start is called, as long as their flags are set.
            _wlanManager.L3Connected += WlanManagerL3Connected;
        }

        /// <summary>
        /// Runs dock link cleanup first, then the route check, each only when its flag is set; any
        /// exception is logged and swallowed.
        /// </summary>
        private void WlanManagerL3Connected(object sender, NetworkEntry e)
        {
            lock (_lockerL3Connected)
            {
                try
                {
                    _tracer.WriteDebugLog("WlanManagerL3Connected - IsCheckRoutingTableEnabled: {0}, IsDisconnect11acEnabled: {1}", IsCheckRoutingTableEnabled, IsDisconnect11acEnabled);
                    
                    if (IsDisconnect11acEnabled)
                    {
                        _tracer.WriteDebugLog("WlanManagerL3Connected - Connected to {0} network, try to check if we are connected to one dock with several interfaces and disconnect all of them except 11ad", e.Name);
                        this.CheckDockWlanConnections();
                    }

                    if (IsCheckRoutingTableEnabled)
                    {
                        _tracer.WriteDebugLog("WlanManagerL3Connected - Connected to {0} network, try to check if route update is needed", e.Name);
                        // A null sender runs the check without rearming the timer, because the
                        // finally block restarts the timer only for timer-driven calls.
                        this.CheckRoutingTableElapsed(null, null);
                    }
                }
                catch (Exception ex)
                {
                    _tracer.WriteDebugLog("WlanManagerL3Connected - exception occured: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Leaves at most one connected entry per dock and prefers 11ad. Example: a dock connected
        /// over 11ad A, 11ad B and non-11ad C ends with only A, and a dock connected over non-11ad
        /// C and D ends with only C. Docks with zero or one connected entry are left alone.
        /// </summary>
        private void CheckDockWlanConnections()
        {
            try
            {
                _tracer.WriteDebugLog("CheckDockWlanConnections - BEGIN");

                // Blocks until the scan completes, so the per-dock connection state used below
                // comes from this scan.
                var scanResult = this._wlanManager.ScanAsync(true);
                scanResult.Wait();

                var docks = scanResult.Result.ToArray();
                foreach (var dock in docks)
                {
                    _tracer.WriteDebugLog("CheckDockWlanConnections - Checking dock: {0}", dock.Name);

                    var connectedEntries = dock.NetworkEntries.Where(ne => ne.IsConnected).ToArray();
                    _tracer.WriteDebugLog("CheckDockWlanConnections - Connected to {0} over {1} entries.", dock.Name, connectedEntries.Length);

                    if (connectedEntries.Length > 1) // If there are more then 1 connected entry
                    {
                        var connected11adEntries = connectedEntries.Where(ne => ne.Is11ad).ToArray();
                        _tracer.WriteDebugLog("CheckDockWlanConnections - Connected to {0} over {1} 11ad entries.", dock.Name, connected11adEntries.Length);

                        if (connected11adEntries.Length > 1)
                        {
                            _tracer.WriteDebugLog("CheckDockWlanConnections - Disconnect all 11ad entries except the first one...");

                            // Starts at index 1 so that the first connected 11ad entry, in scan
                            // order, is kept.
                            for (int i = 1; i < connected11adEntries.Length; i++)
                            {
                                var networkEntry = connected11adEntries[i];
                                _tracer.WriteDebugLog("CheckDockWlanConnections - Disconnecting from {0} on interface {1}", networkEntry.Name, networkEntry.AdapterName);

                                var task = _wlanManager.DisconnectAsync(networkEntry.InterfaceId);
                                // Each disconnect is waited on for at most five seconds; a timeout
                                // is not treated as an error and the loop moves on.
                                task.Wait(5000);
                            }
                        }

                        // Runs even after the loop above, so once any 11ad link exists, every
                        // non-11ad link to the same dock is dropped.
                        if (connected11adEntries.Length > 0)
                        {
                            _tracer.WriteDebugLog("CheckDockWlanConnections - Connected to the dock {0} over 11ad interface. Disconnect all other interfaces from the dock...", dock.Name);

                            var connectedNon11adEntries = connectedEntries.Where(ne => !ne.Is11ad).ToArray();
                            foreach (var networkEntry in connectedNon11adEntries)
                            {
                                _tracer.WriteDebugLog("CheckDockWlanConnections - Disconnecting from {0} on interface {1}", networkEntry.Name, networkEntry.AdapterName);

                                var task = _wlanManager.DisconnectAsync(networkEntry.InterfaceId);
                                task.Wait(5000);
                            }
                        }
                        else
                        {
                            _tracer.WriteDebugLog("CheckDockWlanConnections - Not connected over 11ad interface. Disconnect all interfaces except the first one...");

                            // With no 11ad link, the first connected entry is kept and the rest
                            // are dropped.
                            for (int i = 1; i < connectedEntries.Length; i++)
                            {
                                var networkEntry = connectedEntries[i];
                                _tracer.WriteDebugLog("CheckDockWlanConnections - Disconnecting from {0} on interface {1}", networkEntry.Name, networkEntry.AdapterName);

                                var task = _wlanManager.DisconnectAsync(networkEntry.InterfaceId);
                                task.Wait(5000);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a failed scan, ends the whole pass, and docks not yet
                // visited are not checked.
                _tracer.WriteDebugLog("CheckDockWlanConnections - exception occured: {0}", ex);
            }
            finally
            {
                _tracer.WriteDebugLog("CheckDockWlanConnections - END");
            }
        }


        /// <summary>
        /// Constructor with parameters
        /// </summary>
        /// <param name="highMetric"></param>
        /// <param name="isCheckRoutingTableEnabled"></param>
        /// <param name="isDisconnect11acEnabled"></param>
        public RoutingManager(uint highMetric, bool isCheckRoutingTableEnabled = false, bool isDisconnect11acEnabled = true) : this()
        {
            // Chains to the default constructor for the timer and event setup, then overrides the
            // metric and flags. By default dock cleanup is on and route checks are off.
            _highMetric = highMetric;
            IsCheckRoutingTableEnabled = isCheckRoutingTableEnabled;
            IsDisconnect11acEnabled = isDisconnect11acEnabled;
        }

        /// <summary>
        /// Returns early while an earlier worker is still running. The token only prevents the
        /// worker from starting if Stop cancels it before the task is scheduled; once running, the
        /// body does not check it.
        /// </summary>
        public void Start()
        {
            if (_worker != null && !_worker.IsCompleted) return;

            _cancellationSource = new CancellationTokenSource();
            _worker = Task.Factory.StartNew(() =>
            {
                if (IsCheckRoutingTableEnabled)
                {
                    // The timer starts only if route checks were enabled at the moment the worker
                    // runs; enabling them later does not arm it, though L3Connected events still
                    // run checks.
                    _checkRoutingTableTimer.Start();
                }

                // Start NetworkEventsManagerNetworkConnectivityChanged at worker thread to avoid SocketException: An operation was attempted on something that is not a socket at Socket.DoIoctl(IOControlCode ioControlCode, IOControlBuffer* ioBuffer)
                NetworkEventsManagerNetworkConnectivityChanged(this, null); //// re-set metric at startup of the service
                // Removing the handler before adding it keeps a single subscription when Start is
                // called again after an earlier worker has completed.
                _networkEventsManager.NetworkConnectivityChanged -= NetworkEventsManagerNetworkConnectivityChanged;
                _networkEventsManager.NetworkConnectivityChanged += NetworkEventsManagerNetworkConnectivityChanged;

            }, _cancellationSource.Token);
        }

        /// <summary>
        /// Makes sure the connected dock adapter's /24 subnet has a direct route on that adapter,
        /// and adds one if not. Every return inside the try still reaches the finally block, so a
        /// timer-driven call rearms the timer even when it exits early.
        /// </summary>
        private void CheckRoutingTableElapsed(object sender, ElapsedEventArgs e)
        {
            lock (_checkRoutingLocker)
            {
                _tracer.WriteDebugLog("CheckRoutingTableElapsed - Begin");
                try
                {
                    // Uses cached scan results rather than scanning. Only the first dock with any
                    // connected entry is checked, so no route is added for other docks.
                    var firstConnectedDock = _wlanManager.GetCachedScanResults().FirstOrDefault(d => d.NetworkEntries.Any(ne => ne.IsConnected));
                    if (firstConnectedDock != null)
                    {
                        _tracer.WriteDebugLog("CheckRoutingTableElapsed - Currently connected to dock: {0}", firstConnectedDock.Name);

                        //// Take list of all adapters with all details
                        var adaptersInfo = _wlanManager.GetNetworkAdaptersInfo();
                        // Prefers the dock's chosen entry if it is connected; otherwise First
                        // cannot fail, because the dock was selected for having a connected entry.
                        var connectedEntry = firstConnectedDock.ChosenNetworkEntry.IsConnected ? firstConnectedDock.ChosenNetworkEntry : firstConnectedDock.NetworkEntries.First(ne => ne.IsConnected);
                        var connectedEntryAdapterInfo = adaptersInfo.FirstOrDefault(a => a.Id == connectedEntry.InterfaceId);

                        //// Sanity return
                        if (connectedEntryAdapterInfo == null)
                        {
                            _tracer.WriteDebugLog("CheckRoutingTableElapsed - Can't find adapter info for: {0}", firstConnectedDock.Name);
                            return;
                        }

                        //// Take routing table
                        _tracer.WriteDebugLog("CheckRoutingTableElapsed - Trying to get routing table...");
                        var rows = IpRoutingHelper.GetIpForwardTable();
                        if (rows == null)
                        {
                            _tracer.WriteDebugLog("CheckRoutingTableElapsed - Failed to get routing table");
                            return; //// Sanity return
                        }

                        if (connectedEntryAdapterInfo.Address == null)
                        {
                            _tracer.WriteDebugLog("CheckRoutingTableElapsed - Connected IP is not assigned");
                            return; //// Sanity return
                        }

                        //// Check if we can find specific route for his network
                        var bytes = connectedEntryAdapterInfo.Address.ToString().Split('.');
                        bytes[3] = "0"; //// replace last segment with '0' to get expected route: "X.Y.Z.0"
                        var destIp = string.Join(".", bytes); //// get destination address for network

                        var specificRoute = rows.FirstOrDefault(row => row.Destination.ToString().Equals(destIp) && row.InterfaceIndex == connectedEntryAdapterInfo.Index);
                        if (specificRoute == null)
                        {
                            _tracer.WriteDebugLog("CheckRoutingTableElapsed - Specific route for {0} on interface {1} with index {2} is missing. Trying to add one...", destIp, connectedEntryAdapterInfo.FriendlyName, connectedEntryAdapterInfo.Index);
                            // Adds a direct /24 route whose gateway is the adapter's own address
                            // and whose metric is one above the adapter metric, so an adapter
                            // metric of 25 gives 26.
                            var bResult = IpRoutingHelper.CreateIpForwardEntry(new IpForwardEntry
                            {
                                Destination = IPAddress.Parse(destIp),
                                Gateway = connectedEntryAdapterInfo.Address,
                                Mask = IPAddress.Parse("255.255.255.0"),
                                Metric = (int)connectedEntryAdapterInfo.Metric + 1, //// Keep metric +1 over the default one
                                InterfaceIndex = (int)connectedEntryAdapterInfo.Index,
                                ForwardType = ForwardType.Direct,
                                ForwardProtocol = ForwardProtocol.NETMGMT
                            });

                            // A true result alone is not trusted: the table is read again and the
                            // route looked up, and any outcome other than finding it falls through
                            // to the failure log.
                            if (bResult)
                            {
                                //// Check if it was added successfully
                                rows = IpRoutingHelper.GetIpForwardTable();
                                specificRoute = rows == null ? null : rows.FirstOrDefault(row => row.Destination.ToString().Equals(destIp) && row.InterfaceIndex == connectedEntryAdapterInfo.Index);

                                /// Log
                                if (specificRoute != null)
                                {
                                    _tracer.WriteDebugLog("CheckRoutingTableElapsed - Specific route for {0} on interface {1} with index {2} was added successfully", destIp, connectedEntryAdapterInfo.FriendlyName, connectedEntryAdapterInfo.Index);
                                    return; //// Everything is fine, specific route found, do not do anything
                                }

                            }

                            /// Log
                            _tracer.WriteDebugLog("CheckRoutingTableElapsed - Failed to add specific route for {0} on interface {1} with index {2}", destIp, connectedEntryAdapterInfo.FriendlyName, connectedEntryAdapterInfo.Index);
                        }
                        else
                        {
                            _tracer.WriteDebugLog("CheckRoutingTableElapsed - Specific route for {0} on interface {1} with index {2} exists. No need to do anything.", destIp, connectedEntryAdapterInfo.FriendlyName, connectedEntryAdapterInfo.Index);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _tracer.WriteErrorLog("CheckRoutingTableElapsed - Exception: " + ex.ToString());
                }
                finally
                {
                    _tracer.WriteDebugLog("CheckRoutingTableElapsed - Request new auto scan");
                    
                    //// Restart timer after processing is completed to avoid potential duplication of processing
                    if (IsCheckRoutingTableEnabled && sender != null)
                    {
                        // Only timer-driven calls rearm, since those pass the timer as sender;
                        // Stop clears the flag so that a running check does not restart the timer
                        // after stopping.
                        _checkRoutingTableTimer.Start();
                    }

                    _tracer.WriteDebugLog("CheckRoutingTableElapsed - End");
                }
            }
        }

        /// <summary>
        /// Treats entries as equal when their InterfaceId matches, so one adapter seen under
        /// several docks is handled once in the connectivity handler.
        /// </summary>
        public class NetworkEntryEqualityComparer : IEqualityComparer<NetworkEntry>
        {
            public bool Equals(NetworkEntry x, NetworkEntry y)
            {
                return x.InterfaceId.Equals(y.InterfaceId);
            }

            public int GetHashCode(NetworkEntry obj)
            {
                return obj.InterfaceId.GetHashCode();
            }
        }

        /// <summary>
        /// Sets interface metrics for adapters that belong to docks. Adapters that are disconnected
        /// or reach the internet go back to the automatic metric (metric 0), and connected adapters
        /// without internet get _highMetric. Only connections whose AdapterId matches a dock
        /// entry's InterfaceId are touched, and other adapters keep their metric. Start also calls
        /// it once with null arguments, which the body does not read.
        /// </summary>
        private void NetworkEventsManagerNetworkConnectivityChanged(object sender, NetworkConnectivityChangedEventArgs e)
        {
            lock (_locker)
            {
                try
                {
                    // Blocks until the scan finishes; its result supplies the dock entries to
                    // match against the current connections.
                    var scanResult = _wlanManager.ScanAsync(true);
                    scanResult.Wait();
                    var dockStations = scanResult.Result.ToArray();

                    var adaptersInfo = _wlanManager.GetNetworkAdaptersInfo();
                    var dockEntries = dockStations.SelectMany(dock => dock.NetworkEntries).Distinct(new NetworkEntryEqualityComparer()).ToArray();

                    var connections = _networkEventsManager.GetNetworkConnections();

                    // Inner join, so a connection with no matching dock entry is dropped; the
                    // Distinct step above keeps one connection from pairing with the same
                    // interface twice.
                    var connectionsToUpdate = connections.Join(
                        dockEntries,
                        connection => connection.AdapterId,
                        dockEntry => dockEntry.InterfaceId,
                        (connection, dockEntry) => new
                            {
                                connection = connection,
                                dockEntry = dockEntry,
                            }).ToArray();

                    foreach (var connectionToUpdate in connectionsToUpdate)
                    {
                        var adapterInfo = adaptersInfo.FirstOrDefault(a => a.Id == connectionToUpdate.connection.AdapterId);
                        if (connectionToUpdate != null && adapterInfo != null)
                        {
                            if (!connectionToUpdate.connection.IsConnected)
                            {
                                _tracer.WriteDebugLog("NetworkEventsManagerNetworkConnectivityChanged - Adapter {0} disconnected. Setting metric {1} adapter: {2} -> {3}", adapterInfo.Description, adapterInfo.Id, adapterInfo.Metric, 0);
                                SetAdapterMetric(adapterInfo.Index, 0);
                            }
                            else if (connectionToUpdate.connection.IsConnectedToInternet)
                            {
                                _tracer.WriteDebugLog("NetworkEventsManagerNetworkConnectivityChanged - Adapter {0} conencted to internet. Setting metric {1} adapter: {2} -> {3}", adapterInfo.Description, adapterInfo.Id, adapterInfo.Metric, 0);
                                SetAdapterMetric(adapterInfo.Index, 0);
                            }
                            else
                            {
                                // This condition only decides whether the change is logged; the
                                // high metric is set for every connected dock adapter without
                                // internet either way.
                                if (connectionToUpdate.dockEntry.Is11ad || (!connectionToUpdate.dockEntry.Is11ad && connectionToUpdate.dockEntry.IsConnected))
                                {
                                    _tracer.WriteDebugLog("NetworkEventsManagerNetworkConnectivityChanged - Adapter {0} not conencted to internet. Setting metric {1} adapter: {2} -> {3}", adapterInfo.Description, adapterInfo.Id, adapterInfo.Metric, _highMetric);
                                }

                                SetAdapterMetric(adapterInfo.Index, _highMetric);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _tracer.WriteDebugLog("NetworkEventsManagerNetworkConnectivityChanged - Exception occured: {0}", ex);
                }
            }

        }

        /// <summary>
        /// Returns true when the interface already has the requested setting or the write succeeds,
        /// and false on a failed read, a failed write or any exception. A metric of 0 means
        /// switching to the automatic metric; any other value turns automatic metric off and fixes
        /// the metric. Example: asking for 255 when automatic metric is already off and the metric
        /// is 255 returns true without writing.
        /// </summary>
        private bool SetAdapterMetric(uint ifIndex, uint metric)
        {
            try
            {
                _tracer.WriteDebugLog("SetAdapterMetric - Interface index {0}, metric {1}", ifIndex, metric);
                InterfaceRow Row = new InterfaceRow();
                
                //// get default params
                InitializeIpInterfaceEntry(ref Row);
                Row.Family = IPv4;
                Row.InterfaceIndex = ifIndex;
                //// Read data and check result
                var uiRes = GetIpInterfaceEntry(ref Row);
                if (uiRes != 0)
                {
                    _tracer.WriteDebugLog("SetAdapterMetric - Cannot get current IP configuration. GetIpInterfaceEntry returned {0}", uiRes);
                    return false;
                }

                // Automatic metric already being on satisfies a request for 0, whatever the
                // current metric value is.
                if (metric == 0 && Row.UseAutomaticMetric > 0) //// auto metric by default
                {
                    _tracer.WriteDebugLog("SetAdapterMetric - In current IP configuration UseAutomaticMetric is already true. Do not do anything. Return true.");
                    return true;
                }

                if (Row.UseAutomaticMetric == 0 && Row.Metric == metric)
                {
                    _tracer.WriteDebugLog("SetAdapterMetric - In current IP configuration UseAutomaticMetric is already false and Metris is {0} as requested. Do not do anything. Return true.", Row.Metric);
                    return true;
                }

                //// get default params - makes sure that no other members of the structure affect behavior
                Row = new InterfaceRow();
                InitializeIpInterfaceEntry(ref Row);
                Row.Family = IPv4;
                Row.InterfaceIndex = ifIndex;

                if (metric > 0)
                {
                    //// set data
                    Row.UseAutomaticMetric = 0;
                    Row.Metric = metric;
                }
                else
                {
                    Row.UseAutomaticMetric = 1;
                }

                //// send command
                uiRes = SetIpInterfaceEntry(ref Row);

                //// Log The output
                _tracer.WriteDebugLog("SetAdapterMetric - SetIpInterfaceEntry returned {0} for interface index {1} and metric {2}", uiRes, ifIndex, metric);

                // Zero from SetIpInterfaceEntry means success; any other value is an error code
                // that is only logged.
                return uiRes == 0;
            }
            catch (Exception e)
            {
                _tracer.WriteErrorLog("SetAdapterMetric - Exception occured: {0}", e);
                return false;
            }
        }

        /// <summary>
        /// Native IP Helper calls that fill or apply the InterfaceRow in place; each returns 0 on
        /// success.
        /// </summary>
        [DllImport("Iphlpapi.dll")]
        private static extern uint GetIpInterfaceEntry([In, Out] ref InterfaceRow row);

        [DllImport("Iphlpapi.dll")]
        private static extern uint SetIpInterfaceEntry([In, Out] ref InterfaceRow row);

        [DllImport("Iphlpapi.dll")]
        private static extern uint InitializeIpInterfaceEntry([In, Out] ref InterfaceRow row);

        /// <summary>
        /// Clears the check flag and detaches the connectivity handler before cancelling, so events
        /// start no new metric pass. A timer that is already armed still fires once and runs a
        /// check, but that check does not rearm it.
        /// </summary>
        public void Stop()
        {
            IsCheckRoutingTableEnabled = false;
            _networkEventsManager.NetworkConnectivityChanged -= NetworkEventsManagerNetworkConnectivityChanged;

            if (_worker == null || _cancellationSource == null || _worker.IsCompleted) return;

            _cancellationSource.Cancel();
        }

        /// <summary>
        /// Stops first so flags and subscriptions are cleared, then disposes the timer and detaches
        /// L3Connected before disposing the managers that raise the events.
        /// </summary>
        public void Dispose()
        {
            this.Stop();
            this._checkRoutingTableTimer.Dispose();
            this._wlanManager.L3Connected -= WlanManagerL3Connected;
            this._networkEventsManager.Dispose();
            this._wlanManager.Dispose();
        }
    }
}
