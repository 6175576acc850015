namespace DorbeVex.Integration.Ace
{
    #region Usings

    using System;
    using System.IO;

    using DorbeVex.Common;

    #endregion

    /// <summary>
    /// Ace api.
    /// </summary>
    public class AceWrapper
    {
        #region Public Events

        /// <summary>
        /// Occurs when [progress].
        /// </summary>
        public event Action<long, long> Progress;

        #endregion

        #region Public Methods

        /// <summary>
        /// Compress files to create an ace archive file.
        /// </summary>
        /// <param name="finalFile">
        /// File that contains the desired data.
        /// </param>
        /// <param name="initialFile">
        /// File to add.
        /// </param>
        public void CompressFile(string initialFile, string finalFile)
        {
            Guard.AgainstNullOrEmpty(initialFile, "initialFile");
            Guard.AgainstNullOrEmpty(finalFile, "finalFile");

            // The archive's folder is handed to the native library at init; a bare file name
            // yields an empty or null directory name.
            var workingDir = new FileInfo(finalFile).DirectoryName;

            var newFile = new FileInfo(finalFile);
            // An existing archive is removed first so the add call writes a fresh archive holding
            // only initialFile.
            if (newFile.Exists)
            {
                newFile.Delete();
            }

            var ace = new AceWrap();
            ace.Progress += this.ace_Progress;

            // A failed init or add is thrown after detaching, so the caller can tell a skipped or
            // failed compression from a finished one.
            bool success = false;
            if (ace.CallAceInitDll(workingDir))
            {
                success = ace.CallAceAdd(finalFile, initialFile, string.Empty, 0, false);
            }

            // Detaching keeps the wrapper from holding this instance after the call; it is skipped
            // if an exception escapes the add.
            ace.Progress -= this.ace_Progress;
            if (!success)
            {
                throw new IOException(string.Format("Error compressing {0} into {1}", initialFile, finalFile));
            }
        }

        /// <summary>
        /// Extract files from ace archive file.
        /// </summary>
        /// <param name="finalDirectory">
        /// Directory that contains the desired data.
        /// </param>
        /// <param name="initialFile">
        /// Archive that contains the file to extract.
        /// </param>
        public void ExtractFile(string initialFile, string finalDirectory)
        {
            var ace = new AceWrap();
            ace.Progress += this.ace_Progress;
            // Unlike compression, init here uses the destination folder, and the arguments are not
            // guarded, so empty values reach the native call.
            bool success = false;
            if (ace.CallAceInitDll(finalDirectory))
            {
                success = ace.CallAceExtract(initialFile, finalDirectory, 0);
                // A failed extraction is logged here, and a failed init or extraction is thrown
                // below, so callers do not see it as a normal return.
                SysLog.Info(success ? "File {0} has been decompressed successfuly" : "Error decompressing {0} file", initialFile);
            }
            ace.Progress -= this.ace_Progress;
            if (!success)
            {
                throw new IOException(string.Format("Error decompressing {0} file", initialFile));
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
            // The null check avoids a NullReferenceException when no one has subscribed.
            if (this.Progress != null)
            {
                this.Progress(progressSize, totalSize);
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
