namespace DorbeVex.Integration.Ace
{
    #region Usings

    using System.Runtime.InteropServices;

    #endregion

    /// <summary>
    /// Add call of the Ace32 library.
    /// </summary>
    public static class AceFnc
    {
        #region Public Methods

        /// <summary>
        /// Adds files to an archive.
        /// </summary>
        /// <param name="archiveName">
        /// The archive.
        /// </param>
        /// <param name="add">
        /// What to add and how.
        /// </param>
        /// <returns>
        /// 0 on success.
        /// </returns>
        [DllImport("Ace32")]
        public static extern int ACEAdd(string archiveName, ref sACEAddStruc add);

        #endregion

        /// <summary>
        /// Add parameters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct sACEAddStruc
        {
            public sACEFilesStruc Files;
            public string DestinationDir;
            public int Mode;
            public int SavePath;
            public string EncryptPassword;
            public string DecryptPassword;
            public sACECompressParamsStruc CompressParams;
            public bool MainComment;
            public bool Solid;
            public bool Lock;
            public bool RecoveryRecord;
            public bool AV;
            public long VolumeSize;
            public string SFXName;
            public uint TimeSet;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] Reserved;
        }
    }
}
