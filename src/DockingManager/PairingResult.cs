namespace DockingManager
{
    public class PairingResult
    {
        public PairingError Result { get; set; }

        /// <summary>
        /// Zero when the method is refused. It is set for AlreadyPaired though no session exists.
        /// </summary>
        public ulong PairingId { get; set; }

        /// <summary>
        ///     True when the pairing needs a PIN or a passphrase to end.
        /// </summary>
        public bool InputNeeded { get; set; }
    }
}
