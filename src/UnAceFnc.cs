namespace DorbeVex.Integration.Ace
{
    #region Usings

    using System;
    using System.Runtime.InteropServices;

    #endregion

    /// <summary>
    /// Init and extract calls of the Ace32 library.
    /// </summary>
    public static class UnAceFnc
    {
        #region Public Methods

        /// <summary>
        /// Hands the global data to the library, which keeps it for the later calls.
        /// </summary>
        /// <param name="initData">
        /// Pointer to a <see cref="sACEInitDllStruc"/>.
        /// </param>
        /// <returns>
        /// 0 on success.
        /// </returns>
        [DllImport("Ace32")]
        public static extern int ACEInitDll(IntPtr initData);

        /// <summary>
        /// Extracts an archive.
        /// </summary>
        /// <param name="archiveName">
        /// The archive.
        /// </param>
        /// <param name="extract">
        /// What to extract and where.
        /// </param>
        /// <returns>
        /// 0 on success.
        /// </returns>
        [DllImport("Ace32")]
        public static extern int ACEExtract(string archiveName, ref sACEExtractStruc extract);

        #endregion

        /// <summary>
        /// Init data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct sACEInitDllStruc
        {
            public sACEGlobalDataStruc GlobalData;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] Reserved;
        }

        /// <summary>
        /// Extract parameters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct sACEExtractStruc
        {
            public sACEFilesStruc Files;
            public string DestinationDir;
            public int ExcludePath;
            public string DecryptPassword;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] Reserved;
        }
    }
}
