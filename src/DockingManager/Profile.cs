namespace DockingManager
{
    /// <summary>
    ///     A paired dock, as saved in the profiles file.
    /// </summary>
    public class Profile
    {
        public string DockId { get; set; }

        public string ProfileName { get; set; }

        /// <summary>
        /// False on a newly paired profile. The auto-dock manager docks only profiles where this is
        /// true.
        /// </summary>
        public bool IsEnabledAutoDock { get; set; }

        /// <summary>
        ///     The PIN or passphrase that docking a secured dock needs; null for an open dock.
        /// </summary>
        public string Key { get; set; }
    }
}
