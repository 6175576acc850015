namespace DorbeVex.Integration.Ace
{
    #region Usings

    using System;

    using DorbeVex.Common;

    #endregion

    /// <summary>
    /// Uncompress in a ace file.
    /// </summary>
    public class UncompressAceProcess : IUncompressable
    {
        #region Fields

        private string _archiveFileName;

        private string _destinationDir;

        private UncompressState _state;

        private String errorMessage;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UncompressAceProcess"/> class.
        /// </summary>
        /// <param name="archiveFile">
        /// The archive file.
        /// </param>
        /// <param name="finalDirectory">
        /// The final directory.
        /// </param>
        public UncompressAceProcess(string archiveFile, string finalDirectory)
        {
            Guard.AgainstNullOrEmpty(archiveFile, "archiveFile");
            Guard.AgainstNullOrEmpty(finalDirectory, "finalDirectory");

            this._archiveFileName = archiveFile;
            this._destinationDir = finalDirectory;
            this._state = UncompressState.Uninitialized;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Sets the archive file name.
        /// </summary>
        /// <value>
        /// The archive file name.
        /// </value>
        public string ArchiveFileName
        {
            // Setting this after construction bypasses the constructor's null or empty guard.
            set
            {
                this._archiveFileName = value;
            }
        }

        /// <summary>
        /// Sets the destination dir.
        /// </summary>
        /// <value>
        /// The destination dir.
        /// </value>
        public string DestinationDir
        {
            // Same as ArchiveFileName: no guard, and the value is read only when Start runs.
            set
            {
                this._destinationDir = value;
            }
        }

        /// <summary>
        /// Occurs when [progress].
        /// </summary>
        public event Action<long, long> Progress;

        /// <summary>
        /// Occurs when [starting].
        /// </summary>
        public event EventHandler Starting;

        /// <summary>
        /// Occurs when [finished].
        /// </summary>
        public event EventHandler Finished;

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public UncompressState State
        {
            get
            {
                return this._state;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            try
            {
                // State becomes Uncompressing before Starting fires, so handlers of Starting
                // observe the running state.
                this._state = UncompressState.Uncompressing;
                this.OnStarting();

                var wrapper = new AceWrapper();
                wrapper.Progress += this.ace_Progress;
                // A failed extraction inside ExtractFile is thrown, so it reaches the catch and ends
                // in Error with the exception's message.
                wrapper.ExtractFile(this._archiveFileName, this._destinationDir);
                // If ExtractFile throws, this unsubscribe is skipped, but the wrapper is local and
                // is dropped with its handler.
                wrapper.Progress -= this.ace_Progress;

                // State and message are set before the finally block so Finished handlers read the
                // final outcome.
                this._state = UncompressState.Finished;
                this.errorMessage = String.Empty;
            }
            catch (Exception ex)
            {
                // Exceptions are swallowed here; callers must inspect State and ErrorMessage after
                // Finished instead of catching.
                SysLog.Error(ex, "Error ace decompressing.");
                // ErrorMessage stays null until Start has run once, then is empty on success or
                // the exception text on failure.
                this.errorMessage = ex.Message;
                this._state = UncompressState.Error;
            }
            finally
            {
                // Finished fires on both success and error, exactly once per Start call, even if a
                // Starting handler throws.
                this.OnFinished();
            }
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when [progress].
        /// </summary>
        /// <param name="progressSize">
        /// Progress.
        /// </param>
        /// <param name="totalSize">
        /// Total size.
        /// </param>
        protected void OnProgress(long progressSize, long totalSize)
        {
            if (this.Progress != null)
            {
                this.Progress(progressSize, totalSize);
            }
        }

        /// <summary>
        /// Called when [starting].
        /// </summary>
        protected void OnStarting()
        {
            if (this.Starting != null)
            {
                this.Starting(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when [finished].
        /// </summary>
        protected void OnFinished()
        {
            if (this.Finished != null)
            {
                this.Finished(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The ace_ progress.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="total">
        /// The total.
        /// </param>
        private void ace_Progress(long value, long total)
        {
            this.OnProgress(value, total);
        }

        #endregion
    }
}
