using System.Linq;

namespace WiGigMsApiLogic
{
    /// <summary>
    /// A pairing in progress, cached in MsApi.CachedInternalProfiles under its pairing id.
    /// </summary>
    internal class DockProfileWrapper
    {
        public string Bssid { get; set; }

        public PairingMethodsEnum PairingMethod { get; set; }

        /// <summary>
        /// The dock as the docking host asked to pair it.
        /// </summary>
        public VisibleDock PairingDock { get; set; }

        /// <summary>
        /// The cached pairing of the dock, or null.
        /// </summary>
        public static DockProfileWrapper GetProfile(string bssid)
        {
            // Bssid comparison is exact and case-sensitive. When several pairing ids share a
            // Bssid, the first one found wins.
            return MsApi.CachedInternalProfiles.Values.FirstOrDefault(p => p.Bssid.Equals(bssid));
        }

        /// <summary>
        /// Adds or updates the pairing cached under the pairing id.
        /// </summary>
        public static DockProfileWrapper UpdateInternalProfile(ulong pairingId, string bssid, PairingMethodsEnum pairingMethod)
        {
            DockProfileWrapper profile;
            // Reusing a pairing id overwrites Bssid and PairingMethod but keeps the earlier
            // PairingDock.
            if (!MsApi.CachedInternalProfiles.TryGetValue(pairingId, out profile))
            {
                profile = new DockProfileWrapper();
                MsApi.CachedInternalProfiles[pairingId] = profile;
            }

            profile.Bssid = bssid;
            profile.PairingMethod = pairingMethod;
            return profile;
        }

        /// <summary>
        /// Removes every cached pairing of the dock.
        /// </summary>
        public static void CleanupCachedProfiles(string bssid)
        {
            // Keys are copied with ToList first, because removing entries while enumerating the
            // dictionary would throw.
            foreach (var pairingId in MsApi.CachedInternalProfiles.Where(p => p.Value.Bssid.Equals(bssid)).Select(p => p.Key).ToList())
            {
                MsApi.CachedInternalProfiles.Remove(pairingId);
            }
        }
    }
}
