namespace DordaNex
{
    /// <summary>
    /// Result of a request to a device. NONE, None and NO_ERROR are other names the callers use for
    /// OK: they have the same value.
    /// </summary>
    public enum ErrorCode
    {
        OK = 0,
        NONE = OK,
        None = OK,
        NO_ERROR = OK,
        /// <summary>
        /// The device refused the credentials.
        /// </summary>
        UNAUTHORIZED,
        /// <summary>
        /// The device did not answer.
        /// </summary>
        NOT_REACHABLE,
        /// <summary>
        /// The device family has no code for the operation.
        /// </summary>
        NOT_IMPLEMENTED,
        /// <summary>
        /// The device answered, but not as the operation expects.
        /// </summary>
        INCOMPATIBLE_DEVICE,
        /// <summary>
        /// The device answered that the service is unavailable.
        /// </summary>
        SERVICE_UNAVAILABLE,
        /// <summary>
        /// A local file could not be read or written.
        /// </summary>
        FILE_ERROR,
    }
}
