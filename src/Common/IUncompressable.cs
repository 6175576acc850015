namespace DorbeVex.Common
{
    #region Usings

    using System;

    #endregion

    /// <summary>
    /// A process that uncompresses an archive into a folder.
    /// </summary>
    public interface IUncompressable
    {
        #region Public Events

        /// <summary>
        /// Occurs when [progress].
        /// </summary>
        event Action<long, long> Progress;

        /// <summary>
        /// Occurs when [starting].
        /// </summary>
        event EventHandler Starting;

        /// <summary>
        /// Occurs when [finished].
        /// </summary>
        event EventHandler Finished;

        #endregion

        #region Public Properties

        /// <summary>
        /// Sets the archive file name.
        /// </summary>
        string ArchiveFileName { set; }

        /// <summary>
        /// Sets the destination dir.
        /// </summary>
        string DestinationDir { set; }

        /// <summary>
        /// Gets the state.
        /// </summary>
        UncompressState State { get; }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        string ErrorMessage { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts the process.
        /// </summary>
        void Start();

        #endregion
    }
}
