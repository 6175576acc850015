namespace DorbeVex.Common
{
    /// <summary>
    /// State of an uncompress process.
    /// </summary>
    public enum UncompressState
    {
        /// <summary>
        /// Not started.
        /// </summary>
        Uninitialized,

        /// <summary>
        /// Running.
        /// </summary>
        Uncompressing,

        /// <summary>
        /// Ended without an exception.
        /// </summary>
        Finished,

        /// <summary>
        /// Ended with an exception.
        /// </summary>
        Error
    }
}
