namespace FirmwareApi.Log {
    /// <summary>
    /// Used to configure the minimum level for a log event to be recorded.
    /// </summary>
    public enum LogLevel : byte {
        /// <summary>
        /// Debug messages
        /// </summary>
        Debug,
        /// <summary>
        /// Normal messages.
        /// </summary>
        Normal,
        /// <summary>
        /// Potentially unexpected condition.
        /// </summary>
        Warning,
        /// <summary>
        /// Unexpected condition.
        /// </summary>
        Important,
        /// <summary>
        /// Unrecoverable event.
        /// </summary>
        Error,
        /// <summary>
        /// A recoverable event, though it has failed a critical function for the platform.
        /// </summary>
        Critical,
        /// <summary>
        /// Special channel level for when the log level wants to just use the parent level.
        /// </summary>
        Undefined = 255,
    }
}
