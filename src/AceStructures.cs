namespace DorbeVex.Integration.Ace
{
    #region Usings

    using System;
    using System.Runtime.InteropServices;

    #endregion

    // The Ace32 library's structures, whole and with fields in the order of the library's
    // interface, so that the same declarations load the real Ace32.dll. ULONG is uint, BOOL is
    // bool, LPSTR is an ANSI string and Reserved[n] is n bytes.

    /// <summary>
    /// Callback that the library calls with a pointer to one of the callback structures.
    /// </summary>
    /// <param name="data">
    /// The callback structure.
    /// </param>
    /// <returns>
    /// 0 ok or yes, 1 no, 2 cancel.
    /// </returns>
    public delegate int ACECallbackProc(IntPtr data);

    /// <summary>
    /// Comment buffer that the caller allocates.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sACECommentStruc
    {
        public IntPtr Buf;
        public uint BufSize;
        public uint State;
    }

    /// <summary>
    /// Global data handed to the library at init.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sACEGlobalDataStruc
    {
        public IntPtr Obj;
        public uint MaxArchiveTestBytes;
        public uint MaxFileBufSize;
        public sACECommentStruc Comment;
        public string DecryptPassword;
        public bool UseVBStructures;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public byte[] Reserved1;
        public string EncryptPassword;
        public string TempDir;
        public string KeyPath;
        public string UserAV;
        public string IsGeneralKey;
        public IntPtr OwnerWindow;
        public uint CompressionLevel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56)]
        public byte[] Reserved2;
        public ACECallbackProc InfoCallbackProc;
        public ACECallbackProc ErrorCallbackProc;
        public ACECallbackProc RequestCallbackProc;
        public ACECallbackProc StateCallbackProc;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Reserved3;
    }

    /// <summary>
    /// Archive data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sACEArchiveDataStruc
    {
        public string ArchiveName;
        public uint VolumeNumber;
        public uint Flags;
        public uint HostCreated;
        public uint TimeCreated;
        public uint VersionCreated;
        public uint VersionExtract;
        public string AV;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Reserved;
    }

    /// <summary>
    /// Data of a file: SourceFileName is the name in the archive, DestinationFileName the real file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sACEFileDataStruc
    {
        public string SourceFileName;
        public string DestinationFileName;
        public uint Flags;
        public uint CRC32;
        public uint Method;
        public uint Dictionary;
        public ulong CompressedSize;
        public ulong Size;
        public uint Time;
        public uint Attributes;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Reserved;
    }

    /// <summary>
    /// Progress data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sACEProgressDataStruc
    {
        public IntPtr Addr;
        public uint Size;
        public ulong TotalProcessedSize;
        public ulong TotalCompressedSize;
        public ulong TotalSize;
        public ulong FileProcessedSize;
        public ulong FileCompressedSize;
        public ulong FileSize;
    }

    /// <summary>
    /// Files to work on: names separated by a carriage return, an empty list means all files.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sACEFilesStruc
    {
        public string SourceDir;
        public string FileList;
        public string ExcludeList;
        public bool FullMatch;
        public bool RecurseSubDirs;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public byte[] Reserved;
    }

    /// <summary>
    /// Version 2.0 compression options.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sACEV20CompressionStruc
    {
        public bool DoUse;
        public bool DoUseDelta;
        public bool DoUseExe;
        public bool DoUsePic;
        public bool DoUseSound;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Reserved;
    }

    /// <summary>
    /// Compression parameters: Level 0 store .. 5 best.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sACECompressParamsStruc
    {
        public uint Level;
        public uint Dictionary;
        public sACEV20CompressionStruc V20Compression;
        public bool TestAfter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] Reserved;
    }

    /// <summary>
    /// Callback structure, type 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sACECallbackGlobalStruc
    {
        public uint StructureType;
        public uint Code;
        public uint Operation;
        public IntPtr GlobalData;
    }

    /// <summary>
    /// Callback structure, type 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sACECallbackArchiveStruc
    {
        public uint StructureType;
        public uint Code;
        public uint Operation;
        public IntPtr GlobalData;
        public IntPtr ArchiveData;
    }

    /// <summary>
    /// Callback structure, type 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sACECallbackArchivedFileStruc
    {
        public uint StructureType;
        public uint Code;
        public uint Operation;
        public IntPtr GlobalData;
        public IntPtr ArchiveData;
        public IntPtr FileData;
    }

    /// <summary>
    /// Callback structure, type 3.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sACECallbackRealFileStruc
    {
        public uint StructureType;
        public uint Code;
        public uint Operation;
        public IntPtr GlobalData;
        public IntPtr ArchiveData;
        public string FileName;
    }

    /// <summary>
    /// Callback structure, type 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sACECallbackSpaceStruc
    {
        public uint StructureType;
        public uint Code;
        public uint Operation;
        public IntPtr GlobalData;
        public IntPtr ArchiveData;
        public string Directory;
        public ulong ArchiveSize;
    }

    /// <summary>
    /// Callback structure, type 5.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sACECallbackSFXFileStruc
    {
        public uint StructureType;
        public uint Code;
        public uint Operation;
        public IntPtr GlobalData;
        public IntPtr ArchiveData;
        public string SFXFileName;
    }

    /// <summary>
    /// Callback structure, type 6.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sACECallbackCopyStruc
    {
        public uint StructureType;
        public uint Code;
        public uint Operation;
        public IntPtr GlobalData;
        public IntPtr ArchiveData;
        public IntPtr CopyData;
    }

    /// <summary>
    /// Callback structure, type 7.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sACECallbackProgressStruc
    {
        public uint StructureType;
        public uint Code;
        public uint Operation;
        public IntPtr GlobalData;
        public IntPtr ArchiveData;
        public IntPtr FileData;
        public IntPtr ProgressData;
    }

    /// <summary>
    /// Callback structure, type 8.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sACECallbackCRCCheckStruc
    {
        public uint StructureType;
        public uint Code;
        public uint Operation;
        public IntPtr GlobalData;
        public IntPtr ArchiveData;
        public IntPtr FileData;
        public bool CRCOk;
    }
}
