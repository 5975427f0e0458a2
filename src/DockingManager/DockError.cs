namespace DockingManager
{
    public enum DockError
    {
        /// <summary>
        /// Zero, so it is also the value of a DockResult whose Result was never set.
        /// </summary>
        Succeeded,

        /// <summary>
        ///     The dock is secured and has no profile holding its key.
        /// </summary>
        NotPaired,

        /// <summary>
        ///     The radio refused the connection.
        /// </summary>
        ConnectionFailed
    }
}
