using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace DockingManager
{
    /// <summary>
    ///     The docking engine: finds docks, pairs them, keeps their profiles, docks and undocks them.
    /// </summary>
    /// <remarks>
    ///     Profiles are kept in one XML file under the common application data folder, read anew on every call,
    ///     so that the service and the docking provider share them.
    /// </remarks>
    public class DockingManager
    {
        #region Fields

        /// <summary>
        /// A secured dock that needs pairing allows only these; PushButton is in neither set and is
        /// always refused.
        /// </summary>
        private const PairingMethods MethodsNeedingInput = PairingMethods.PinEntry | PairingMethods.Passphrase;
        private const PairingMethods MethodsWithoutInput = PairingMethods.AutoPushButton | PairingMethods.NoAuthentication;
        private static readonly string ProfilesPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Brabevik", "DockProfiles.xml");
        private static readonly XmlSerializer ProfilesSerializer = new XmlSerializer(typeof(Profile[]));
        /// <summary>
        /// Static, so all instances in this process take turns on the file. Other processes are not
        /// held off by it.
        /// </summary>
        private static readonly object ProfilesLocker = new object();
        /// <summary>
        /// Static and incremented atomically, so ids are unique across instances; the first one is
        /// 1.
        /// </summary>
        private static long _lastPairingId;
        private readonly LinkManager.LinkManager _linkManager = new LinkManager.LinkManager();
        /// <summary>
        /// Per instance: EndPairing finds only sessions begun on the same DockingManager.
        /// </summary>
        private readonly Dictionary<ulong, DockStation> _pairingSessions = new Dictionary<ulong, DockStation>();
        private readonly Tracer _tracer = new Tracer("DockingManager");

        #endregion

        #region Docks

        /// <summary>
        ///     The docks in range, with their current docked state.
        /// </summary>
        public Task<DockStation[]> GetDockStatus()
        {
            return _linkManager.ScanAsync(true);
        }

        /// <summary>
        ///     Scans anew for the docks in range.
        /// </summary>
        public Task<DockStation[]> DiscoverDocksAsync()
        {
            return _linkManager.ScanAsync(true);
        }

        /// <summary>
        ///     Connects the dock's chosen network with the key of its profile.
        /// </summary>
        public async Task<DockResult> DockAllAsync(DockStation dock)
        {
            var entry = dock.ChosenNetworkEntry;
            var profile = GetDockProfile(dock);
            // An open dock with no profile still connects, with a null key. A secured one with no
            // profile is refused before the radio is asked.
            if (entry.IsSecured && profile == null)
            {
                _tracer.WriteDebugLog("DockAllAsync - {0} is secured and not paired", dock);
                return new DockResult { Result = DockError.NotPaired };
            }

            var connected = await _linkManager.ConnectAsync(entry, profile?.Key);
            _tracer.WriteDebugLog("DockAllAsync - {0} through {1}: {2}", dock, entry.Name, connected);
            return new DockResult { Result = connected ? DockError.Succeeded : DockError.ConnectionFailed };
        }

        /// <summary>
        ///     Disconnects every connected network of the dock.
        /// </summary>
        public Task UnDockAllAsync(DockStation dock, bool isUserRequest)
        {
            _tracer.WriteDebugLog("UnDockAllAsync - {0}, user request: {1}", dock, isUserRequest);
            // The disconnects run together. With no connected network the returned task is already
            // complete.
            return Task.WhenAll(dock.NetworkEntries.Where(e => e.IsConnected)
                .Select(e => _linkManager.DisconnectAsync(e.InterfaceId)));
        }

        #endregion

        #region Pairing

        /// <summary>
        ///     True when the dock's chosen network is secured and no profile of the dock holds its key.
        /// </summary>
        public bool IsPairingNeeded(DockStation dock)
        {
            var entry = dock.ChosenNetworkEntry;
            var profile = GetDockProfile(dock);
            // An open dock never needs pairing. For a secured one, a saved key is checked again
            // against the radio, so a stale key means pairing is needed.
            return entry.IsSecured && (profile == null || !_linkManager.CheckKey(entry, profile.Key));
        }

        /// <summary>
        ///     Opens a pairing session with the dock, by a method the dock allows.
        /// </summary>
        public PairingResult BeginPairing(DockStation dock, PairingMethods method)
        {
            var pairingNeeded = IsPairingNeeded(dock);
            // Drawn before the checks, so refused requests use up ids too. An AlreadyPaired result
            // carries an id that has no session.
            var pairingId = (ulong)Interlocked.Increment(ref _lastPairingId);
            if (!pairingNeeded && GetDockProfile(dock) != null)
            {
                _tracer.WriteDebugLog("BeginPairing - {0} is already paired", dock);
                return new PairingResult { Result = PairingError.AlreadyPaired, PairingId = pairingId };
            }

            // For a secured unpaired dock, PinEntry or PinEntry|Passphrase passes, but
            // PinEntry|AutoPushButton fails because (allowed & method) != method.
            var allowed = pairingNeeded ? MethodsNeedingInput : MethodsWithoutInput;
            if (method == PairingMethods.UndefinedPairingMethods || (allowed & method) != method)
            {
                _tracer.WriteDebugLog("BeginPairing - {0} does not allow {1}", dock, method);
                return new PairingResult { Result = PairingError.UnsupportedPairingMethod };
            }

            lock (_pairingSessions)
            {
                // Sessions leave the table only through a successful EndPairing.
                _pairingSessions[pairingId] = dock;
            }

            _tracer.WriteDebugLog("BeginPairing - {0} by {1}, pairing id {2}", dock, method, pairingId);
            return new PairingResult
            {
                Result = PairingError.Succeeded,
                PairingId = pairingId,
                InputNeeded = (method & MethodsNeedingInput) != 0
            };
        }

        /// <summary>
        ///     Ends a pairing session: the radio checks the PIN or passphrase against the dock; a right one saves the
        ///     dock's profile and ends the session, a wrong one keeps the session for another try.
        /// </summary>
        public PairingError EndPairing(ulong pairingId, string pin)
        {
            DockStation dock;
            lock (_pairingSessions)
            {
                if (!_pairingSessions.TryGetValue(pairingId, out dock))
                {
                    return PairingError.NotFound;
                }
            }

            // Called without holding the session lock. A wrong key leaves the session open for
            // another try.
            if (!_linkManager.CheckKey(dock.ChosenNetworkEntry, pin))
            {
                _tracer.WriteDebugLog("EndPairing - wrong key for {0}, pairing id {1}", dock, pairingId);
                return PairingError.InvalidKey;
            }

            // A whole new profile replaces the saved one, so pairing again turns auto-dock off.
            UpdateDockProfile(new Profile
            {
                DockId = dock.DockId,
                ProfileName = dock.Name,
                Key = dock.ChosenNetworkEntry.IsSecured ? pin : null
            });
            lock (_pairingSessions)
            {
                // Removed only after the profile is saved; if saving throws, the session stays
                // open.
                _pairingSessions.Remove(pairingId);
            }

            _tracer.WriteDebugLog("EndPairing - {0} paired, pairing id {1}", dock, pairingId);
            return PairingError.Succeeded;
        }

        #endregion

        #region Profiles

        /// <summary>
        ///     The dock's saved profile, or null.
        /// </summary>
        public Profile GetDockProfile(DockStation dock)
        {
            // Reads the file on each call; the first profile with the dock id wins.
            return GetAllDockProfiles().FirstOrDefault(p => p.DockId == dock.DockId);
        }

        public Profile[] GetAllDockProfiles()
        {
            lock (ProfilesLocker)
            {
                // With no file yet there are no profiles. Nothing is written until the first save.
                if (!File.Exists(ProfilesPath))
                {
                    return new Profile[0];
                }

                using (var stream = File.OpenRead(ProfilesPath))
                {
                    return (Profile[])ProfilesSerializer.Deserialize(stream);
                }
            }
        }

        /// <summary>
        ///     Saves the profile in place of the dock's saved one, or as a new one.
        /// </summary>
        public void UpdateDockProfile(Profile profile)
        {
            lock (ProfilesLocker)
            {
                // The lock is re-entrant, so the read inside it is allowed. A replaced profile
                // moves to the end of the file.
                SaveProfiles(GetAllDockProfiles().Where(p => p.DockId != profile.DockId).Concat(new[] { profile }));
            }
        }

        public void RemoveDockProfile(Profile profile)
        {
            lock (ProfilesLocker)
            {
                // Matches on DockId only; nothing changes when no profile has it.
                SaveProfiles(GetAllDockProfiles().Where(p => p.DockId != profile.DockId));
            }
        }

        public void UpdateDockProfileEnableAutoConnect(DockStation dock, bool isEnabled)
        {
            // Held across the read, the change and the write, so a concurrent update in this
            // process cannot slip between them.
            lock (ProfilesLocker)
            {
                var profile = GetDockProfile(dock);
                if (profile == null)
                {
                    _tracer.WriteDebugLog("UpdateDockProfileEnableAutoConnect - {0} has no profile", dock);
                    return;
                }

                profile.IsEnabledAutoDock = isEnabled;
                UpdateDockProfile(profile);
            }
        }

        private static void SaveProfiles(IEnumerable<Profile> profiles)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ProfilesPath));
            // File.Create truncates, so the file is always rewritten whole.
            using (var stream = File.Create(ProfilesPath))
            {
                ProfilesSerializer.Serialize(stream, profiles.ToArray());
            }
        }

        #endregion
    }
}
