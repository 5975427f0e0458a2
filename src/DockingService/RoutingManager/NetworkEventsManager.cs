/*
 * Wraps the Windows Network List Manager COM API to report connected networks and to raise a
 * managed event when a network's connectivity changes. The constructor creates the COM manager,
 * then a nested sink that registers itself on the manager's connection point for network events.
 * On a connectivity callback, the sink looks up the network, takes its first connection and raises
 * NetworkConnectivityChanged with a NetworkConnection snapshot. GetNetworkConnections builds the
 * same kind of snapshot for every connected network on demand. Dispose unregisters the sink with
 * the cookie saved at subscription. Exceptions in subscribing, unsubscribing and the callback are
 * logged through the tracer, not thrown.
 */
using NETWORKLIST;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DockingService.RoutingManager {
    #region objects

    /// <summary>
    /// NewConnectivity holds the value passed to the callback, while Network.Connectivity is read
    /// separately from the first connection, so the two can differ.
    /// </summary>
    class NetworkConnectivityChangedEventArgs {
        internal NetworkConnection Network;
        internal NLM_CONNECTIVITY NewConnectivity;
    }
    /// <summary>
    /// Values are copied once when the object is built and are not refreshed afterwards.
    /// </summary>
    class NetworkConnection {
        internal Guid AdapterId;
        internal Guid NetworkId, ConnectionId;
        internal string NetworkDescription;
        internal string NetworkName;
        internal bool IsConnected, IsConnectedToInternet;
        internal NLM_CONNECTIVITY Connectivity;
    }

    #endregion

    class NetworkEventsManager : IDisposable {
        #region sink object

        /// <summary>
        /// Handed to Advise as the callback object; it keeps the outer manager to reach its COM
        /// object, tracer and event.
        /// </summary>
        private class NetworkEventsSink : INetworkEvents {
            /// <summary>
            /// Cookie returned by Advise, which Unadvise needs to end the subscription.
            /// </summary>
            int _token;
            IConnectionPoint _connectionPoint;
            NetworkEventsManager _manager;

            public NetworkEventsSink(NetworkEventsManager manager) {
                this._manager = manager;
            }
            /// <summary>
            /// A failure is only logged, so the manager still constructs and GetNetworkConnections
            /// works, but no events arrive.
            /// </summary>
            internal void SubscribeForNetworkEvents() {
                try {
                    IConnectionPointContainer CPC = (IConnectionPointContainer)this._manager._manager;
                    var guid = typeof(INetworkEvents).GUID;
                    CPC.FindConnectionPoint(ref guid, out _connectionPoint);
                    _connectionPoint.Advise(this, out _token);
                }
                catch (Exception ex) {
                    this._manager._tracer.WriteErrorLog("SubscribeForNetworkEvents - Exception occured: " + ex);
                }
            }
            /// <summary>
            /// Skips Unadvise when no connection point was found.
            /// </summary>
            internal void UnsubscribeFromNetworkEvents() {
                try {
                    if (_connectionPoint != null) {
                        _connectionPoint.Unadvise(_token);
                    }
                }
                catch (Exception ex) {
                    this._manager._tracer.WriteErrorLog("UnsubscribeFromNetworkEvents - Exception occured: " + ex);
                }
            }
            #region IEvents implementation

            /// <summary>
            /// Added, deleted and property-change notifications are accepted but ignored.
            /// </summary>
            public void NetworkAdded(Guid networkId) {
            }

            public void NetworkConnectivityChanged(Guid networkId, NLM_CONNECTIVITY newConnectivity) {
                try {
                    // With no subscribers, no COM lookups are made.
                    if (this._manager.NetworkConnectivityChanged != null) {
                        var netobj = this._manager._manager.GetNetwork(networkId);
                        if (netobj == null) return;
                        // Only the first connection is used, so a network with no connection
                        // produces no event.
                        var conn = netobj.GetNetworkConnections().Cast<INetworkConnection>().FirstOrDefault();
                        if (conn == null) return;

                        var nconn = new NetworkConnection() {
                            AdapterId = conn.GetAdapterId(),
                            ConnectionId = conn.GetConnectionId(),
                            IsConnected = netobj.IsConnected,
                            IsConnectedToInternet = netobj.IsConnectedToInternet,
                            NetworkDescription = netobj.GetDescription(),
                            NetworkId = networkId,
                            NetworkName = netobj.GetName(),
                            Connectivity = conn.GetConnectivity()
                        };
                        // The sender passed is the sink, not the NetworkEventsManager.
                        this._manager.NetworkConnectivityChanged(this, new NetworkConnectivityChangedEventArgs() {
                            NewConnectivity = newConnectivity,
                            Network = nconn
                        });
                    }
                }
                catch (Exception ex) {
                    this._manager._tracer.WriteErrorLog("NetworkConnectivityChanged - Exception occured: {0}", ex);
                }
            }

            public void NetworkDeleted(Guid networkId) {
            }

            public void NetworkPropertyChanged(Guid networkId, NLM_NETWORK_PROPERTY_CHANGE Flags) {
            }
            #endregion
        }
        #endregion

        internal event EventHandler<NetworkConnectivityChangedEventArgs> NetworkConnectivityChanged;

        NetworkEventsSink _eventsSink;
        INetworkListManager _manager;
        Tracer _tracer = new Tracer("NetworkEventsManager");

        public NetworkEventsManager() {
            // Creates the COM object from its CLSID at runtime, casts it to the NetworkListManager
            // class and keeps it through the INetworkListManager interface.
            this._manager = (NetworkListManager)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));
            this._eventsSink = new NetworkEventsSink(this);
            // Must come after _manager is set, because subscribing casts that object to
            // IConnectionPointContainer.
            this._eventsSink.SubscribeForNetworkEvents();
        }

        internal IEnumerable<NetworkConnection> GetNetworkConnections() {
            // ToArray runs the query at once, so every COM call happens inside this method and the
            // caller gets a fixed array. Connected networks that have no connection are left out.
            return this._manager.GetNetworks(NLM_ENUM_NETWORK.NLM_ENUM_NETWORK_CONNECTED).Cast<INetwork>().
                Select(network => new { network = network, conn = network.GetNetworkConnections().Cast<INetworkConnection>().FirstOrDefault() }).
                Where(a => a.conn != null).
                Select(a => new NetworkConnection {
                    AdapterId = a.conn.GetAdapterId(),
                    ConnectionId = a.conn.GetConnectionId(),
                    IsConnected = a.network.IsConnected,
                    IsConnectedToInternet = a.network.IsConnectedToInternet,
                    NetworkDescription = a.network.GetDescription(),
                    NetworkId = a.network.GetNetworkId(),
                    NetworkName = a.network.GetName(),
                    Connectivity = a.conn.GetConnectivity()
                }).ToArray();
        }
        #region IDisposable Support

        /// <summary>
        /// Stops further callbacks from raising the event; the object is not reused after this.
        /// </summary>
        public void Dispose() {
            this._eventsSink.UnsubscribeFromNetworkEvents();
        }
        #endregion

    }
}
