/*
 * Bridges a callback-style docking API onto one shared DockingManager: each public static method
 * blocks on the manager's tasks and answers with a numeric code from ErrorCodes. Discovery
 * requests are stored by query id and answered when a discovery task completes. Pairing runs as
 * BeginPairWithDock then CompletePairWithDock, which share a pairing flag and internal profiles
 * cached by pairing id. While at least one connection-state listener is registered, a five-second
 * timer compares dock status snapshots and raises connect and disconnect events; ConnectToDock and
 * DisconnectDock also raise these events directly. The static constructor sets up tracing before
 * any method runs.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Timers;
using DockingManager;
using DockingService.Utils;
using WiGigMsApiLogic.Properties;
using Timer = System.Timers.Timer;

namespace WiGigMsApiLogic
{
    /// <summary>
    /// All state is static, so every caller in the process shares one manager, one listener table,
    /// one set of pending queries and one pairing flag.
    /// </summary>
    public class MsApi
    {
        #region Class Members
        private static readonly AutoResetEvent ScanCompletedEvent = new AutoResetEvent(false);
        private static readonly AutoResetEvent DockedEvent = new AutoResetEvent(false);
        /// <summary>
        /// The single manager every method queries; its task-returning methods are waited on
        /// synchronously here, so callers block until the manager answers.
        /// </summary>
        private static readonly DockingManager.DockingManager Manager = new DockingManager.DockingManager();
        /// <summary>
        /// Fixed device id stamped into every DockProfile and VisibleDock this class hands out.
        /// </summary>
        private static readonly Guid DeviceId = Guid.Parse("23BFE557-FA47-4546-B880-E19AA9FC595D");
        /// <summary>
        /// Set once BeginPairWithDock has started a pairing and cleared at the start of
        /// CompletePairWithDock; while set, QueryConnectionState answers Pairing without asking the
        /// manager.
        /// </summary>
        private static bool _isPairing;
        /// <summary>
        /// Polls dock status every 5000 ms. It is started by the first listener registration and
        /// stopped when the last listener is removed.
        /// </summary>
        private static readonly Timer DiscoverDockTimer = new Timer(5000d);
        /// <summary>
        /// Last status snapshot seen by the timer. It is null until the first tick, which only
        /// records a baseline and raises no events.
        /// </summary>
        private static DockStation[] _previousScanResults;
        /// <summary>
        /// Registered listeners keyed by registration id; every connect or disconnect event goes to
        /// each entry.
        /// </summary>
        private static readonly Dictionary<ulong, ConnectionListenerInfo> ConnectionListeners =
            new Dictionary<ulong, ConnectionListenerInfo>();
        /// <summary>
        /// One profile snapshot per open enumeration id, taken by BeginEnumDockProfiles and dropped
        /// by EndEnumDockProfiles.
        /// </summary>
        private static readonly Dictionary<ulong, List<Profile>> ProfileEnumerator =
            new Dictionary<ulong, List<Profile>>();
        /// <summary>
        /// Pending discovery callbacks keyed by query id. Entries stay until EndQueryVisibleDocks
        /// removes them; the Fired flag stops a callback that has already been answered from being
        /// called again.
        /// </summary>
        private static readonly Dictionary<ulong, QueryCallBackInfo> ScanCallbacks =
            new Dictionary<ulong, QueryCallBackInfo>();
        /// <summary>
        /// Internal pairing profiles keyed by pairing id; BeginPairWithDock searches it by Bssid
        /// and CompletePairWithDock looks up entries by pairing id.
        /// </summary>
        internal static readonly Dictionary<ulong, DockProfileWrapper> CachedInternalProfiles =
            new Dictionary<ulong, DockProfileWrapper>();
        /// <summary>
        /// Separate lock objects per operation let different kinds of calls overlap while calls of
        /// the same kind run one at a time. ConnectToDock shares PairingLocker with both pairing
        /// steps, so it cannot run during either of them.
        /// </summary>
        private static readonly object QueryRadioStateLocker = new object();
        private static readonly object QueryConnectionStateLocker = new object();
        private static readonly object PairingLocker = new object();
        private static readonly object ConnectionListenerLocker = new object();
        private static readonly object DiscoverDockTimerElapsedLocker = new object();
        private static readonly object DisconnectLocker = new object();
        private static readonly object AutoConnectLocker = new object();
        private static readonly object DelDockProfileLocker = new object();
        /// <summary>
        /// Assigned only when logging setup in ConfigureLog4NetListener succeeds.
        /// </summary>
        private static Tracer _tracer;
        private static CommonTraceListener _listener;
        #endregion

        #region Disc IHV API
        /// <summary>
        /// Reports the radio as on and enabled through the ref parameters. The catch branch, which
        /// reports it off and disabled by configuration, can only be reached if a trace call
        /// throws.
        /// </summary>
        public static void QueryRadioState(ref int radioOn, ref RadioStatusEnum radioState)
        {
            lock (QueryRadioStateLocker)
            {
                try
                {
                    _tracer.WriteDebugLog("QueryRadioState");
                    _tracer.WriteDebugLog("QueryRadioState - Requesting curent state");
                    radioOn = 1;
                    radioState = RadioStatusEnum.RadioEnabled;
                    _tracer.WriteDebugLog("Requesting curent state timedout");
                }
                catch (Exception)
                {
                    radioOn = 0;
                    radioState = RadioStatusEnum.RadioDisabledByIHVConfiguration;
                }
            }
        }

        /// <summary>
        /// Fills profile from the first docked station in a fresh status scan. When no station is
        /// docked, status is Disconnected and profile is left untouched. Every path that returns
        /// gives SUCCESS.
        /// </summary>
        public static uint QueryConnectionState(ref ConnectionStatusEnum status, DockProfile profile)
        {
            lock (QueryConnectionStateLocker)
            {
                _tracer.WriteDebugLog("QueryConnectionState invoked");

                if (_isPairing) // If we are in a middle of a pairing process, we should return that status
                {
                    status = ConnectionStatusEnum.Pairing;
                    _tracer.WriteDebugLog($"QueryConnectionState - Returning {status} status");
                    return ErrorCodes.SUCCESS;
                }

                status = ConnectionStatusEnum.Disconnected;
                // Wait blocks until the status task finishes; if the task faults, its exception
                // propagates out of this method as an AggregateException.
                var scan = Manager.GetDockStatus();
                scan.Wait();
                var dockStation = scan.Result.FirstOrDefault(d => d.IsDocked);
                if (dockStation != null)
                {
                    profile.DeviceId = DeviceId;
                    status = ConnectionStatusEnum.Connected;
                    var p = Manager.GetDockProfile(dockStation);
                    // The stored profile's name takes precedence. With no stored profile, the
                    // station's name is used and AutoConnect is false.
                    profile.DisplayName = p?.ProfileName ?? dockStation.Name;
                    profile.AutoConnect = p != null && p.IsEnabledAutoDock;
                    // The dock id becomes the profile's Bssid, which ConnectToDock,
                    // DisconnectDock, ConfigureAutoConnect and DeleteDockProfile use as the lookup
                    // key.
                    profile.Bssid = dockStation.DockId;
                }
                _tracer.WriteDebugLog($"QueryConnectionState - got current state, reporting state: {status}");
                return ErrorCodes.SUCCESS;
            }
        }

        /// <summary>
        /// Registers the callback under a new query id, starts an asynchronous discovery and
        /// returns SUCCESS at once; the results arrive later on the task's continuation.
        /// </summary>
        public static uint QueryVisibleDocks(IntPtr callBackContext, QueryTypeEnum type, QueryVisibleResults callback,
            ref ulong queryid)
        {
            lock (ScanCallbacks)
            {
                // The id is a random Guid's 32-bit hash cast to ulong, so a negative hash becomes
                // a value above 2^63. Dictionary.Add throws if that id is already present.
                queryid = (ulong)Guid.NewGuid().GetHashCode();
                ScanCallbacks.Add(queryid, new QueryCallBackInfo(callback, callBackContext));
            }
            var task = Manager.DiscoverDocksAsync();

            // The continuation walks every stored callback, not just this call's. A query still
            // pending from an earlier call is therefore answered by whichever discovery finishes
            // first.
            task.ContinueWith(t =>
            // ReSharper disable PossibleMultipleEnumeration - It will iterate only one time
            {
                if (t.IsFaulted)
                {
                    _tracer.WriteErrorLog($"QueryVisibleDocks - scan failed: {t.Exception}");
                }

                // After a successful scan the end-of-results code is ERROR_NO_MORE_ITEMS; after a
                // faulted one it is ERROR_GEN_FAILURE.
                var endResult = t.IsFaulted ? ErrorCodes.ERROR_GEN_FAILURE : ErrorCodes.ERROR_NO_MORE_ITEMS;
                lock (ScanCallbacks)
                {
                    foreach (var item in ScanCallbacks)
                    {
                        var cb = item.Value.CallBack;
                        var context = item.Value.Context;
                        var queryId = item.Key;
                        // Reading Result on a faulted task would throw, so a faulted scan iterates
                        // an empty array and each callback receives only the end-of-results call.
                        foreach (var dockStationInfo in t.IsFaulted ? new DockStation[0] : t.Result)
                        {
                            var p = Manager.GetDockProfile(dockStationInfo);
                            // PairingMethods takes the first mask only when the chosen network
                            // entry is secured and the manager still needs pairing; otherwise it
                            // takes the second. Paired requires a stored profile and no pending
                            // pairing, and AutoConnectDisabled is true whenever there is no stored
                            // profile.
                            var visibleDock = new VisibleDock
                            {
                                DisplayName = dockStationInfo.Name,
                                DeviceId = DeviceId,
                                PairingMethods = dockStationInfo.ChosenNetworkEntry.IsSecured && Manager.IsPairingNeeded(dockStationInfo) ?
                                (ushort)24 : (ushort)129,
                                Paired = p != null && !Manager.IsPairingNeeded(dockStationInfo),
                                AutoConnectDisabled = p == null || !p.IsEnabledAutoDock,
                                Bssid = dockStationInfo.DockId
                            };

                            try
                            {
                                _tracer.WriteDebugLog(
                                    $"Invoking query callback - queryId: {queryId}, result: SUCCESS, dock: {visibleDock}");
                                // Fired is set only after the end-of-results call, so a callback
                                // already answered by an earlier scan receives no further docks
                                // from later scans.
                                if (!item.Value.Fired)
                                {
                                    cb(queryId, context, ErrorCodes.SUCCESS, visibleDock);
                                }
                            }
                            catch (Exception e)
                            {
                                // An exception from one callback is logged and does not stop
                                // delivery of the remaining docks or the other queries.
                                _tracer.WriteErrorLog(
                                    $"Exception in ScanResultsHandling while invoking query callback ({queryId}): {e}");
                            }
                        }
                        try
                        {
                            _tracer.WriteDebugLog(
                                $"Invoking query callback - queryId: {queryId}, result: {endResult}");
                            if (!item.Value.Fired)
                            {
                                // A null dock together with the end-of-results code marks the end
                                // of the results. If this call throws, Fired stays false and the
                                // next scan calls the callback again.
                                cb(queryId, context, endResult, null);
                                item.Value.Fired = true;
                            }
                        }
                        catch (Exception e)
                        {
                            _tracer.WriteErrorLog(
                                $"Exception in LinkManagerStateChangedForScan while invoking query callback ({queryId}): {e}");
                        }
                    }
                }
            }
            // ReSharper restore PossibleMultipleEnumeration
            );

            // Returning here does not wait for discovery, so the callback can run after this
            // method has returned, on another thread.
            _tracer.WriteDebugLog($"QueryVisibleDocks returns successfully, queryid: {queryid}");
            return ErrorCodes.SUCCESS;
        }

        /// <summary>
        /// Removes the query's callback so later scans no longer call it. An unknown id is ignored,
        /// and SUCCESS is returned either way.
        /// </summary>
        public static uint EndQueryVisibleDocks(ulong queryid)
        {
            lock (ScanCallbacks)
            {
                if (ScanCallbacks.TryGetValue(queryid, out _))
                {
                    ScanCallbacks.Remove(queryid);
                }
            }
            return ErrorCodes.SUCCESS;
        }

        /// <summary>
        /// Starts pairing with the dock whose DockId equals dock.Bssid, found by a blocking
        /// discovery. The pairing id and whether a PIN is needed are returned through the ref
        /// parameters.
        /// </summary>
        public static uint BeginPairWithDock(uint timeout, ushort pairingMethod, VisibleDock dock,
            ref int needInput, ref ulong pairingId)
        {
            lock (PairingLocker)
            {
                _tracer.WriteDebugLog("BeginPairWithDock");
                var task = Manager.DiscoverDocksAsync();
                task.Wait();
                var result = task.Result;
                var dockStation = result.FirstOrDefault(d => d.DockId.Equals(dock.Bssid));
                if (dockStation == null)
                {
                    _tracer.WriteDebugLog($"BeginPairWithDock: Requested dock not found {ErrorCodes.ERROR_NOT_FOUND}");
                    return ErrorCodes.ERROR_NOT_FOUND;
                }

                // If an internal profile already exists for this Bssid, its key in
                // CachedInternalProfiles is returned as the pairing id, no input is requested and
                // the manager is not asked to pair.
                var internalProfile = DockProfileWrapper.GetProfile(dock.Bssid);

                if (internalProfile != null)
                {
                    pairingId = CachedInternalProfiles.First(t => t.Value.Bssid.Equals(dock.Bssid)).Key;
                    needInput = 0;

                    _tracer.WriteDebugLog(
                        $"BeginPairWithDock - already paired - pairingId: {pairingId:X}, dock: {dock}");
                    return ErrorCodes.SUCCESS;
                }

                _tracer.WriteDebugLog($"BeginPairWithDock - pairingId: {pairingId:X}, dock: {dock}");
                // The caller's pairing method value is cast straight to the manager's
                // PairingMethods enum.
                var pairResult = Manager.BeginPairing(dockStation, (PairingMethods)pairingMethod);

                // Only UnsupportedPairingMethod returns early here. Every other result continues
                // on to cache the profile and set the pairing flag.
                if (pairResult.Result == PairingError.UnsupportedPairingMethod)
                {
                    _tracer.WriteDebugLog(
                        $"BeginPairWithDock - unsupported pairing method ({pairingMethod}) for dock with allowed pairing methods: {dock.PairingMethods}");
                    return ErrorCodes.ERROR_NOT_SUPPORTED;
                }

                pairingId = pairResult.PairingId;
                needInput = pairResult.InputNeeded ? 1 : 0;
                // The internal profile is cached under the manager's pairing id and keeps the
                // visible dock, which CompletePairWithDock later copies into the output profile.
                internalProfile = DockProfileWrapper.UpdateInternalProfile(pairingId, dock.Bssid,
                    (PairingMethodsEnum)pairingMethod);
                internalProfile.PairingDock = dock;
                // From here until CompletePairWithDock runs, QueryConnectionState reports Pairing.
                _isPairing = true;
                // Marking the stored dock as paired makes CompletePairWithDock fill in the profile
                // without calling EndPairing.
                if (pairResult.Result == PairingError.AlreadyPaired)
                {
                    internalProfile.PairingDock.Paired = true;
                    _tracer.WriteDebugLog(
                        $"BeginPairWithDock - already paired - pairingId: {pairingId:X}, dock: {dock}");
                    return ErrorCodes.SUCCESS;
                }

                _tracer.WriteDebugLog($"BeginPairWithDock - needInput: {needInput}, method: {pairingMethod}");
                return ErrorCodes.SUCCESS;
            }
        }

        /// <summary>
        /// Finishes a pairing started by BeginPairWithDock. It fills profile from the cached
        /// visible dock and, unless that dock is already paired, passes the PIN to EndPairing and
        /// maps the result to a code.
        /// </summary>
        public static uint CompletePairWithDock(ulong pairingId, ushort inputLen, byte[] input, DockProfile profile)
        {
            lock (PairingLocker)
            {
                try
                {
                    // The pairing flag is cleared first, so it is cleared even when the id is
                    // unknown or an exception follows.
                    _isPairing = false;
                    var found = CachedInternalProfiles.TryGetValue(pairingId, out var internalProfile);
                    if (!found)
                    {
                        _tracer.WriteDebugLog(
                            $"CompletePairWithDock - pairingId: {pairingId:X}, inputLen: {inputLen}, - there is no internal profile cached");
                        _tracer.WriteDebugLog($"CompletePairWithDock: Returning {ErrorCodes.ERROR_NOT_FOUND}");
                        return ErrorCodes.ERROR_NOT_FOUND;
                    }

                    _tracer.WriteDebugLog($"CompletePairWithDock - pairingId: {pairingId:X}, inputLen: {inputLen}");
                    // A freshly completed pairing is reported with auto-connect off; ConnectToDock
                    // enables auto-connect after a successful dock.
                    profile.AutoConnect = false;
                    profile.DeviceId = DeviceId;
                    profile.DisplayName = internalProfile.PairingDock.DisplayName;
                    // Copies into the caller's HardwareAddress array starting at index 0. If that
                    // array is too short, CopyTo throws, and the catch block returns
                    // ERROR_GEN_FAILURE.
                    internalProfile.PairingDock.HardwareAddress.CopyTo(profile.HardwareAddress, 0);
                    if (internalProfile.PairingDock.Paired)
                    {
                        _tracer.WriteDebugLog(
                            "CompletePairWithDock - Dock is already paired - do not create internalProfile, use profile from ProfileManager during ConnectDoDock");
                        _tracer.WriteDebugLog($"CompletePairWithDock: Returning {ErrorCodes.SUCCESS}");
                        return ErrorCodes.SUCCESS;
                    }

                    // Zero bytes are removed anywhere in the input, not only at the end, before
                    // ASCII decoding; for example bytes 49,50,0,0 give "12". A null input passes a
                    // null PIN.
                    string pin = input != null ? Encoding.ASCII.GetString(input.Where(b => b != 0).ToArray()) : null;
                    // Succeeded maps to SUCCESS and NotFound to ERROR_NOT_FOUND; every other
                    // pairing result becomes ERROR_GEN_FAILURE.
                    switch (Manager.EndPairing(pairingId, pin))
                    {
                        case PairingError.Succeeded:
                            _tracer.WriteDebugLog($"CompletePairWithDock: Returning {ErrorCodes.SUCCESS}");
                            return ErrorCodes.SUCCESS;
                        case PairingError.NotFound:
                            _tracer.WriteDebugLog($"CompletePairWithDock: Returning {ErrorCodes.ERROR_NOT_FOUND}");
                            return ErrorCodes.ERROR_NOT_FOUND;
                        default:
                            _tracer.WriteDebugLog($"CompletePairWithDock: Returning {ErrorCodes.ERROR_GEN_FAILURE}");
                            return ErrorCodes.ERROR_GEN_FAILURE;
                    }
                }
                catch (Exception e)
                {
                    _tracer.WriteErrorLog($"CompletePairWithDock: {e}");
                    _tracer.WriteDebugLog($"CompletePairWithDock: Returning {ErrorCodes.ERROR_GEN_FAILURE}");
                    return ErrorCodes.ERROR_GEN_FAILURE;
                }
                finally
                {
                    // Runs on every exit path. Cleanup is keyed on profile.Bssid exactly as the
                    // caller supplied it, because this method never writes that field.
                    if (profile != null)
                    {
                        DockProfileWrapper.CleanupCachedProfiles(profile.Bssid);
                        _tracer.WriteDebugLog($"CompletePairWithDock - Profile generated - profile: {profile}");
                    }
                }
            }
        }

        /// <summary>
        /// Stores the listener under a new registration id, generated as in QueryVisibleDocks, and
        /// starts the status-polling timer when this is the first registration.
        /// </summary>
        public static uint RegisterConnectionStateListener(IntPtr context, ConnectionListener listener,
            ref ulong registration)
        {
            lock (ConnectionListenerLocker)
            {
                _tracer.WriteDebugLog("RegisterConnectionStateListener");
                registration = (ulong)Guid.NewGuid().GetHashCode();

                _tracer.WriteDebugLog($"RegisterConnectionStateListener - registartionId: {registration:X}");
                lock (ConnectionListeners)
                {
                    ConnectionListeners.Add(registration, new ConnectionListenerInfo(listener, context));
                    // The handler is attached only when the count reaches one and detached when it
                    // reaches zero. Because both methods hold ConnectionListenerLocker, it is
                    // attached at most once at any time.
                    if (ConnectionListeners.Count == 1)
                    {
                        DiscoverDockTimer.AutoReset = true;
                        DiscoverDockTimer.Elapsed += DiscoverDockTimerElapsed;
                        DiscoverDockTimer.Enabled = true;
                    }
                }
                return ErrorCodes.SUCCESS;
            }
        }

        /// <summary>
        /// Removes one registration; an unknown id returns ERROR_NOT_FOUND. Removing the last
        /// registration stops the timer and detaches its handler.
        /// </summary>
        public static uint UnregisterConnectionStateListener(ulong registration)
        {
            lock (ConnectionListenerLocker)
            {
                _tracer.WriteDebugLog($"UnregisterConnectionStateListener - registartionId: {registration:X}");

                lock (ConnectionListeners)
                {
                    if (ConnectionListeners.ContainsKey(registration))
                    {
                        ConnectionListeners.Remove(registration);
                        if (ConnectionListeners.Count < 1)
                        {
                            DiscoverDockTimer.AutoReset = false;
                            DiscoverDockTimer.Enabled = false;
                            DiscoverDockTimer.Elapsed -= DiscoverDockTimerElapsed;
                        }
                    }
                    else
                    {
                        _tracer.WriteDebugLog("UnregisterConnectionStateListener - registartionId is not registered");
                        return ErrorCodes.ERROR_NOT_FOUND;
                    }
                }
                return ErrorCodes.SUCCESS;
            }
        }

        /// <summary>
        /// Runs on a pool thread at each timer interval. Each tick takes a status snapshot and
        /// compares it with the previous one by DockId to decide which events to raise.
        /// </summary>
        private static void DiscoverDockTimerElapsed(object sender, ElapsedEventArgs e)
        {
            _tracer.WriteDebugLog("Inside DiscoverDockTimerElapsed");
            // Ticks are serialized, so a slow status call makes later ticks wait instead of
            // comparing against a snapshot that is being replaced.
            lock (DiscoverDockTimerElapsedLocker)
            {
                if (_previousScanResults == null)
                {
                    var task = Manager.GetDockStatus();
                    task.Wait();
                    _previousScanResults = task.Result;
                    return;
                }
                var curTask = Manager.GetDockStatus();
                curTask.Wait();
                var dockStationInfos = curTask.Result;
                // A dock counts as newly docked when it is docked now and was either undocked or
                // absent in the previous snapshot. For example, previous {A undocked} and current
                // {A docked, B docked} yields both A and B.
                var newlyDockedDocks = dockStationInfos
                // Select new dock paired with old dock
                    .Select(newDock => new
                    {
                        newDock,
                        oldDock = _previousScanResults.FirstOrDefault(oldDock => oldDock.DockId.Equals(newDock.DockId))
                    })
                    // Take new dock that is docked and old dock is not docked (or doesn't exist)
                    .Where(b => b.newDock.IsDocked && (b.oldDock == null || !b.oldDock.IsDocked))
                    // Convert to DockProfile
                    .Select(b => new DockProfile
                    {
                        DisplayName = b.newDock.Name,
                        DeviceId = DeviceId,
                        Bssid = b.newDock.DockId
                    });

                // Newly undocked requires the dock to appear in both snapshots, docked before and
                // not docked now; a dock that simply drops out of the scan raises no disconnect.
                var newlyUndockedDocks = dockStationInfos
                    .Select(newDock => new
                    {
                        newDock,
                        oldDock = _previousScanResults.FirstOrDefault(oldDock => oldDock.DockId.Equals(newDock.DockId))
                    })
                    .Where(b => !b.newDock.IsDocked && b.oldDock != null && b.oldDock.IsDocked)
                    .Select(b => new DockProfile
                    {
                        DisplayName = b.newDock.Name,
                        DeviceId = DeviceId,
                        Bssid = b.newDock.DockId
                    });
                // Both queries are lazy and are evaluated here, against the previous snapshot,
                // which is replaced only after all events have been sent.
                foreach (var dockProfile in newlyDockedDocks) // Send docked connected events
                {
                    foreach (var item in GetConnectionListeners())
                    {
                        _tracer.WriteDebugLog(
                            $"Invoking ConnectionStateListener {item.Key}, kind: {ConnectionKindEnum.Connect}, profile: {dockProfile}");
                        // The profile sent to listeners carries only the name, device id and
                        // Bssid; AutoConnect is not filled in.
                        item.Value.Listener(item.Key, item.Value.Context, ConnectionKindEnum.Connect, 0, dockProfile);
                    }
                }

                foreach (var dockProfile in newlyUndockedDocks) // Send docked disconnected events
                {
                    foreach (var item in GetConnectionListeners())
                    {
                        _tracer.WriteDebugLog(
                            $"Invoking ConnectionStateListener {item.Key}, kind: {ConnectionKindEnum.Disconnect}, profile: {dockProfile}");
                        item.Value.Listener(item.Key, item.Value.Context, ConnectionKindEnum.Disconnect, 0,
                            dockProfile);
                    }
                }

                // The new snapshot becomes the baseline for the next tick.
                _previousScanResults = dockStationInfos;
            }
        }

        /// <summary>
        /// Docks the station whose DockId equals profile.Bssid, then notifies listeners and enables
        /// auto-connect. It returns ERROR_NOT_FOUND when the station is absent and
        /// ERROR_DEVICE_ALREADY_ATTACHED when it is already docked.
        /// </summary>
        public static uint ConnectToDock(uint timeout, DockProfile profile)
        {
            lock (PairingLocker)
            {
                try
                {
                    _tracer.WriteDebugLog($"ConnectToDock - profile: {profile}");
                    var scan = Manager.GetDockStatus();
                    scan.Wait();
                    var dockStation = scan.Result.FirstOrDefault(d => d.DockId.Equals(profile.Bssid));
                    if (dockStation == null)
                    {
                        _tracer.WriteDebugLog(
                            $"ConnectToDock: Requested dock not found {ErrorCodes.ERROR_NOT_FOUND}");
                        return ErrorCodes.ERROR_NOT_FOUND;
                    }

                    if (dockStation.IsDocked)
                    {
                        _tracer.WriteDebugLog(
                            $"ConnectToDock: Returning {ErrorCodes.ERROR_DEVICE_ALREADY_ATTACHED}");
                        return ErrorCodes.ERROR_DEVICE_ALREADY_ATTACHED;
                    }

                    // Any dock result other than Succeeded returns ERROR_CONNECTION_INVALID before
                    // listeners are notified or auto-connect is changed.
                    var dockResult = Manager.DockAllAsync(dockStation);
                    dockResult.Wait();
                    if (dockResult.Result.Result != DockError.Succeeded)
                    {
                        _tracer.WriteDebugLog($"DockAllAsync failed: {dockResult.Result.Result}");
                        _tracer.WriteDebugLog($"ConnectToDock: Returning {ErrorCodes.ERROR_CONNECTION_INVALID}");

                        return ErrorCodes.ERROR_CONNECTION_INVALID;

                    }
                    
                    foreach (var item in GetConnectionListeners()) // Send docked connected events
                    {
                        _tracer.WriteDebugLog(
                            $"Invoking ConnectionStateListener {item.Key}, kind: {ConnectionKindEnum.Connect}, profile: {profile}");
                        item.Value.Listener(item.Key, item.Value.Context, ConnectionKindEnum.Connect, 0, profile);
                    }

                    // Auto-connect is enabled only after a successful dock, once listeners have
                    // been told about it.
                    Manager.UpdateDockProfileEnableAutoConnect(dockStation, true);

                    _tracer.WriteDebugLog($"ConnectToDock: Returning {ErrorCodes.SUCCESS}");
                    return ErrorCodes.SUCCESS;
                }
                catch (Exception e)
                {
                    // An exception from waiting on a manager task, or from a listener, becomes
                    // ERROR_GEN_FAILURE.
                    _tracer.WriteErrorLog($"ConnectToDock: Exception {e}");
                    return ErrorCodes.ERROR_GEN_FAILURE;
                }
                finally
                {
                    // Runs on every exit path, so any internal profile cached for this Bssid is
                    // cleaned up whatever the outcome.
                    DockProfileWrapper.CleanupCachedProfiles(profile.Bssid);
                }
            }
        }

        /// <summary>
        /// Acts only on a station that matches profile.Bssid and is currently docked; any other
        /// case returns ERROR_NOT_CONNECTED. Manager exceptions are not caught here and propagate
        /// to the caller.
        /// </summary>
        public static uint DisconnectDock(uint timeout, DockProfile profile)
        {
            lock (DisconnectLocker)
            {
                _tracer.WriteDebugLog($"DisconnectDock - profile: {profile}");
                _tracer.WriteDebugLog("DisconnectDock - requesting current state");
                var task = Manager.GetDockStatus();
                task.Wait();
                var dockStation = task.Result.FirstOrDefault(d => d.DockId.Equals(profile.Bssid) && d.IsDocked);
                if (dockStation != null)
                {
                    // Auto-connect is switched off before the undock starts.
                    Manager.UpdateDockProfileEnableAutoConnect(dockStation, false);
                    var dockTask = Manager.UnDockAllAsync(dockStation, true);
                    dockTask.Wait();
                    // Listeners are notified once the undock task has completed; the task's result
                    // is not inspected.
                    foreach (var item in GetConnectionListeners()) // Send docked disconnected events
                    {
                        _tracer.WriteDebugLog(
                            $"Invoking ConnectionStateListener {item.Key}, kind: {ConnectionKindEnum.Disconnect}, profile: {profile}");
                        item.Value.Listener(item.Key, item.Value.Context, ConnectionKindEnum.Disconnect, 0, profile);
                    }
                    _tracer.WriteDebugLog("DisconnectDock - disconnected successfully");
                    return ErrorCodes.SUCCESS;
                }
                _tracer.WriteDebugLog("DisconnectDock - no need to disconnect");
                return ErrorCodes.ERROR_NOT_CONNECTED;
            }
        }

        /// <summary>
        /// Sets IsEnabledAutoDock on the first stored profile whose DockId matches profile.Bssid
        /// and saves that profile. SUCCESS is returned even when no profile matches.
        /// </summary>
        public static uint ConfigureAutoConnect(DockProfile profile, int autoConnectEnabled)
        {
            lock (AutoConnectLocker)
            {
                _tracer.WriteDebugLog(
                    $"ConfigureAutoConnect - profile: {profile}, autoConnectEnabled: {autoConnectEnabled}");
                var allProfiles = Manager.GetAllDockProfiles();
                var profiles = allProfiles.Where(p => p.DockId.Equals(profile.Bssid)).ToList();
                if (profiles?.Count > 0)
                {
                    _tracer.WriteDebugLog("ConfigureAutoConnect - profile found");
                    // Any nonzero value enables auto-connect. Only the first match is updated,
                    // even when several stored profiles share the dock id.
                    profiles[0].IsEnabledAutoDock = autoConnectEnabled != 0;
                    Manager.UpdateDockProfile(profiles[0]);
                    return ErrorCodes.SUCCESS;
                }
                _tracer.WriteDebugLog("ConfigureAutoConnect - profile not found");
                return ErrorCodes.SUCCESS;
            }
        }

        /// <summary>
        /// Opens an enumeration by storing a snapshot of all stored profiles under a new id, with
        /// the position starting at 0.
        /// </summary>
        public static uint BeginEnumDockProfiles(ref ProfileEnum profileEnum)
        {
            lock (ProfileEnumerator)
            {
                _tracer.WriteDebugLog("BeginEnumDockProfiles");
                // The id is generated like the query ids above, and Add throws if the id is
                // already in use.
                profileEnum.Id = (ulong)Guid.NewGuid().GetHashCode();
                profileEnum.Position = 0;
                // Copying into a list fixes the set being enumerated, so profiles added or removed
                // later do not change an enumeration that is already open.
                ProfileEnumerator.Add(profileEnum.Id, Manager.GetAllDockProfiles().ToList());
                _tracer.WriteDebugLog(
                    $"BeginEnumDockProfiles - enumID: {profileEnum.Id:X}, Position: {profileEnum.Position}");
                return ErrorCodes.SUCCESS;
            }
        }

        /// <summary>
        /// Returns the profile at Position and advances it. With two profiles, the first two calls
        /// succeed; the third sets Position to ulong.MaxValue and returns ERROR_NO_MORE_ITEMS, and
        /// every later call keeps returning that code.
        /// </summary>
        public static uint EnumDockProfiles(ref ProfileEnum profileEnum, ref DockProfile nextProfile)
        {
            lock (ProfileEnumerator)
            {
                _tracer.WriteDebugLog(
                    $"EnumDockProfiles - On start - enumID: {profileEnum.Id:X}, Position: {profileEnum.Position}");
                if (!ProfileEnumerator.ContainsKey(profileEnum.Id))
                {
                    // An id that was never opened, or has already been ended, returns
                    // ERROR_NOT_FOUND without touching Position.
                    return ErrorCodes.ERROR_NOT_FOUND;
                }
                var profiles = ProfileEnumerator[profileEnum.Id].ToArray();
                if (profileEnum.Position >= (ulong)profiles.LongLength)
                {
                    _tracer.WriteDebugLog(
                        $"EnumDockProfiles - On exit - enumID: {profileEnum.Id:X}, Position: {profileEnum.Position}");
                    profileEnum.Position = ulong.MaxValue;
                    return ErrorCodes.ERROR_NO_MORE_ITEMS;
                }
                // Fills the caller's existing DockProfile object in place rather than creating a
                // new one.
                ProfileToDockProfile(profiles[profileEnum.Position], nextProfile);
                profileEnum.Position++;
                _tracer.WriteDebugLog(
                    $"EnumDockProfiles - On exit - enumID: {profileEnum.Id:X}, Position: {profileEnum.Position}, nextProfile: {nextProfile}");
                return ErrorCodes.SUCCESS;
            }
        }

        /// <summary>
        /// Closes an enumeration and drops its snapshot; an unknown id returns ERROR_NOT_FOUND.
        /// </summary>
        public static uint EndEnumDockProfiles(ProfileEnum profileEnum)
        {
            lock (ProfileEnumerator)
            {
                _tracer.WriteDebugLog(
                    $"EndEnumDockProfiles - enumID: {profileEnum.Id:X}, Position: {profileEnum.Position}");
                if (!ProfileEnumerator.ContainsKey(profileEnum.Id))
                {
                    return ErrorCodes.ERROR_NOT_FOUND;
                }
                ProfileEnumerator.Remove(profileEnum.Id);
                return ErrorCodes.SUCCESS;
            }
        }

        /// <summary>
        /// Removes every stored profile whose DockId matches nextProfile.Bssid. SUCCESS is returned
        /// whether or not anything was removed.
        /// </summary>
        public static uint DeleteDockProfile(DockProfile nextProfile)
        {
            lock (DelDockProfileLocker)
            {
                _tracer.WriteDebugLog($"DeleteDockProfile - nextProfile: {nextProfile}");
                var allProfiles = Manager.GetAllDockProfiles();
                var profiles = allProfiles.Where(p => p.DockId.Equals(nextProfile.Bssid)).ToList();
                if (profiles != null && profiles.Count > 0)
                {
                    foreach (var profile in profiles)
                    {
                        Manager.RemoveDockProfile(profile);
                    }
                    return ErrorCodes.SUCCESS;
                }
                _tracer.WriteDebugLog("DeleteDockProfile - Profile not found");
                return ErrorCodes.SUCCESS;
            }
        }

        /// <summary>
        /// Maps a stored profile onto the caller's DockProfile: DockId becomes Bssid, ProfileName
        /// becomes DisplayName, and the fixed device id is stamped in.
        /// </summary>
        private static void ProfileToDockProfile(Profile p, DockProfile profile)
        {
            profile.AutoConnect = p.IsEnabledAutoDock;
            profile.DeviceId = DeviceId;
            profile.DisplayName = p.ProfileName;
            profile.Bssid = p.DockId;
        }

        /// <summary>
        /// The registered listeners, taken under the lock that registration takes, so that events go out while
        /// others register or unregister.
        /// </summary>
        private static KeyValuePair<ulong, ConnectionListenerInfo>[] GetConnectionListeners()
        {
            lock (ConnectionListeners)
            {
                // ToArray returns a copy, so a listener that registers or unregisters during
                // delivery cannot change the array being iterated.
                return ConnectionListeners.ToArray();
            }
        }

        #endregion
        
        /// <summary>
        /// The runtime runs this once, before the first access to any static member, so tracing is
        /// configured before any API call runs.
        /// </summary>
        static MsApi()
        {
            ConfigureLog4NetListener();
        }

        /// <summary>
        /// Builds the trace listener from the executing assembly's .config file when that file
        /// exists, and from the embedded Resources.AppEmbedded text otherwise. Failures are
        /// reported and do not rethrow.
        /// </summary>
        private static void ConfigureLog4NetListener()
        {
            try
            {
                // OpenExeConfiguration with a path reads that path with ".config" appended, so
                // FilePath names the assembly's own config file.
                var config =
                    ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
                Stream fileStream = null;
                if (config != null && File.Exists(config.FilePath))
                {
                    fileStream = File.OpenRead(config.FilePath);
                }
                try
                {
                    fileStream = fileStream ?? GenerateStreamFromString(Resources.AppEmbedded);
                    // A fresh Guid is appended to the second name, so each load of this class gets
                    // a distinct value.
                    _listener = new CommonTraceListener(Assembly.GetExecutingAssembly().GetName().Name,
                        System.Diagnostics.TraceLevel.Info,
                            Assembly.GetExecutingAssembly().GetName().Name + Guid.NewGuid(),
                            3,
                            fileStream);
                    // AutoFlush makes every trace write flush at once, so log lines are not lost
                    // if the process ends abruptly.
                    System.Diagnostics.Trace.AutoFlush = true;

                    System.Diagnostics.Trace.Listeners.Add(_listener);

                    _tracer = new Tracer("MS_API");
                }
                catch (Exception e)
                {
                    // On setup failure the exception is shown in a message box and _tracer stays
                    // unassigned.
                    System.Windows.Forms.MessageBox.Show(e.ToString());
                }
                finally
                {
                    // The stream is disposed as soon as the listener has been built, whether it
                    // came from the file or from the embedded resource.
                    fileStream?.Dispose();
                }
            }
            catch (Exception e)
            {
                // This outer handler catches failures in opening the configuration, which happen
                // before the inner try block.
                System.Diagnostics.Trace.WriteLine(e);
            }
        }

        /// <summary>
        /// Writes the string with StreamWriter's default UTF-8 encoding and rewinds the stream to
        /// the start. The writer is not disposed because disposing it would also close the memory
        /// stream being returned.
        /// </summary>
        private static Stream GenerateStreamFromString(string s)
        {
            var memoryStream = new MemoryStream();
            var writer = new StreamWriter(memoryStream);
            writer.Write(s);
            writer.Flush();
            memoryStream.Position = 0;
            return memoryStream;
        }
    }
}
