using System;
using System.IO;
using System.Runtime.InteropServices;
using DorbeVex.Common;

namespace DorbeVex.Integration.Ace
{
	/// <summary>
	/// Wrapper class to manage ACE library
	/// </summary>
	public class AceWrap
	{
		/// <summary>
		/// Initial comment 32Kb
		/// </summary>
		public const int COMMENTBUFSIZE = 32768;

		/// <summary>
		/// .NET structure for InitDll
		/// </summary>
		public UnAceFnc.sACEInitDllStruc DllData;
		/// <summary>
		/// Pointer to .NET structure for InitDll
		/// </summary>
		public IntPtr DllDataPtr;

		/// <summary>
		/// Current archive operation event
		/// </summary>
		public event Action<long, long> Progress;

		/// <summary>
		/// Archive operation event
		/// </summary>
		/// <param name="value"></param>
		/// <param name="total"></param>
		protected void OnProgress(long value, long total)
		{
			if (this.Progress != null)
				this.Progress(value, total);
		}

		/// <summary>
		/// Set comment into the string buffer 
		/// passed in AceInitDll function
		/// </summary>
		/// <param name="CommentStr"></param>
		public void SetCommentBuf(string CommentStr)
		{
			// Writes the whole fixed COMMENTBUFSIZE-character field of CommentStrHelperStruc into the
			// buffer that CallAceInitDll allocates, so that buffer must exist first and must be at
			// least COMMENTBUFSIZE bytes. The final false means nothing already in the buffer is
			// freed before the write.
			Marshal.StructureToPtr(new CommentStrHelperStruc() { Str = CommentStr }, DllData.GlobalData.Comment.Buf, false);

		}

		/// <summary>
		/// Free the buffer and delete a structure from memory
		/// </summary>
		public void AceDone()
		{
			// The comment buffer comes from the AllocHGlobal in CallAceInitDll. Calling this
			// twice, or before that call, frees memory that is not owned.
			Marshal.FreeHGlobal(DllData.GlobalData.Comment.Buf);
			// DestroyStructure releases only the marshaled fields inside the block at DllDataPtr;
			// the block itself, allocated in CallAceInitDll, is released after it.
			Marshal.DestroyStructure(DllDataPtr, typeof (UnAceFnc.sACEInitDllStruc));
			Marshal.FreeHGlobal(DllDataPtr);

		}

		/// <summary>
		/// Code to execute before ACE library function call
		/// </summary>
		/// <param name="Function"></param>
		public void OutFunctionCall(string Function)
		{

		}

		/// <summary>
		/// Check the function call result
		/// </summary>
		/// <param name="Function"></param>
		/// <param name="Result"></param>
		/// <returns></returns>
		public bool OutFunctionResult(string Function, int Result)
		{
			// The ACE library reports success as zero, so any other code becomes false.
			return Result == 0;
		}

		/// <summary>
		/// Reply for request prompt
		/// </summary>
		/// <param name="PromptStr"></param>
		/// <param name="IsRequest"></param>
		/// <returns></returns>
		public int UserPrompt(string PromptStr, bool IsRequest)
		{
			// Every prompt gets the reply 0 without any input. This is the default reply for both
			// errors and requests.
			return 0;
		}

		/// <summary>
		/// Check whether the file exists
		/// </summary>
		/// <param name="FileName"></param>
		/// <returns></returns>
		public bool FileExists(string FileName)
		{
			return new FileInfo(FileName).Exists;
		}

		/// <summary>
		/// Function called by ACE library to inform executable about overwrite 
		/// and rename time 
		/// </summary>
		/// <param name="Info"></param>
		/// <returns></returns>
		public int InfoProc(IntPtr Info)
		{
			sACECallbackGlobalStruc GlobalData;
			sACECallbackArchiveStruc ArchiveData;
			sACECallbackRealFileStruc RealFileData;
			sACECallbackCopyStruc CopyData;

			// The four reads below all start at the same address, each in a different layout. Only
			// one of them matches the real callback, and none of the values is used before
			// returning 0.
			GlobalData = (sACECallbackGlobalStruc)Marshal.PtrToStructure(Info, typeof(sACECallbackGlobalStruc));
			ArchiveData = (sACECallbackArchiveStruc)Marshal.PtrToStructure(Info, typeof(sACECallbackArchiveStruc));
			RealFileData = (sACECallbackRealFileStruc)Marshal.PtrToStructure(Info, typeof(sACECallbackRealFileStruc));
			CopyData = (sACECallbackCopyStruc)Marshal.PtrToStructure(Info, typeof(sACECallbackCopyStruc));

			return 0;
		}

		/// <summary>
		/// Handle global error. 
		/// Is called from AceErrorProc function.
		/// </summary>
		/// <param name="Global"></param>
		/// <returns></returns>
		public int HandleErrorGlobal(sACECallbackGlobalStruc Global)
		{
			string ErrorStr;
			int Result;

			// A known global code gets reply 0 and any other code gets reply 2. The same 0/2 rule
			// holds in every error handler below.
			switch (Global.Code)
			{
				case 512:
					ErrorStr = "Unknown operation was requested by your app. This error code will raise, if";
					Result = 0;
					break;
				case 518:
					ErrorStr = "Internal Ace32.dll error. Currently unknown.";
					Result = 0;
					break;
				default:
					ErrorStr = "Unexpected error in Ace32.dll.";
					Result = 2;
					break;
			}
			SysLog.Info("AceErrorProc: " + ErrorStr);
			return Result;
		}


		/// <summary>
		/// Handle error with Archive.
		/// Is called from AceErrorProc function.
		/// </summary>
		/// <param name="Archive"></param>
		/// <returns></returns>
		public int HandleErrorArchive(sACECallbackArchiveStruc Archive)
		{
			string ErrorStr;
			int Result;
			bool NeedsInput;

			sACEGlobalDataStruc GlobalData = (sACEGlobalDataStruc)Marshal.PtrToStructure(Archive.GlobalData, typeof(sACEGlobalDataStruc));
			sACEArchiveDataStruc ArchiveData = (sACEArchiveDataStruc)Marshal.PtrToStructure(Archive.ArchiveData, typeof(sACEArchiveDataStruc));
			string StrTmp = ArchiveData.ArchiveName;
			// The default is 0. Only codes not listed below change it to 2.
			Result = 0;
			NeedsInput = false;

			switch (Archive.Code)
			{
				case 546:
					ErrorStr = "Archive " + StrTmp + " cannot be accessed.\n"; break;
				case 550:
					ErrorStr = "Archive: " + StrTmp + " was created" +
						"by older version of ACE software and compression format was obsoleted.\n"; break;
				case 552:
					ErrorStr = "Archive error: " + StrTmp; break;
				case 556:
					ErrorStr = "Archive " + StrTmp + " is not ACE archive " + "or its header was damaged.\n"; break;
				case 558:
					ErrorStr = "Archive has unknown format.\n"; break;
				case 559:
					ErrorStr = "It is impossible to finish the action, " +
						 "because archive has been divided into several volumes.\n"; break;
				case 561:
					ErrorStr = "Archive operation cannot finish.\n"; break;
				case 544:
					ErrorStr = "Archive operation was rejected.\n"; break;
				case 545:
					ErrorStr = "Action cannot finish. Temporary file " + StrTmp + " " +
						"has forbidden extension (ACE, C32, DLL, EXE or COM). To solve this problem " +
						"use another directory for temporary files.\n"; break;
				case 547:
					// This is the only archive error that is routed to UserPrompt. Its reply is
					// returned and nothing is logged for it.
					ErrorStr = "This file is not the needed one : \n" + StrTmp + "\n" + "Do you wish to retry // R\n"; NeedsInput = true; break;
				case 548:
					ErrorStr = StrTmp + " cannot be processed.\n"; break;
				case 549:
					ErrorStr = "At least one file of archive: " + StrTmp + " is missing." + "Please insert disk or insert correct directory. // R\n"; break;
				case 551:
					ErrorStr = "Archive: " + StrTmp + " was created" +
						"by newer version of ACE software and uses new unsupported format.\n"; break;
				case 553:
					ErrorStr = "Archive operation failed: " + StrTmp; break;
				case 554:
					ErrorStr = "Archive " + StrTmp + " is listed," +
						"but it is external SFX file."; break;
				case 555:
					ErrorStr = "Archive operation cannot continue.\n"; break;
				case 557:
					ErrorStr = "Archive operation stopped.\n"; break;
				case 560:
					ErrorStr = "Archive operation is not supported.\n"; break;

				default:
					ErrorStr = "Unexpected error in Ace32.dll.";
					Result = 2;
					break;
			}

			// With NeedsInput set, the prompt's reply takes the place of Result and the log line
			// is skipped.
			if (NeedsInput)
				return UserPrompt(ErrorStr, false);

			SysLog.Info("AceErrorProc: " + ErrorStr);
			return Result;
		}

		/// <summary>
		/// Handle error with ArchiveFile.
		/// Called from AceErrorProc function.
		/// </summary>
		/// <param name="ArchivedFile"></param>
		/// <returns></returns>
		public int HandleErrorArchivedFile(sACECallbackArchivedFileStruc ArchivedFile)
		{
			string ErrorStr;
			int Result;

			sACEGlobalDataStruc GlobalData = (sACEGlobalDataStruc)Marshal.PtrToStructure(ArchivedFile.GlobalData, typeof(sACEGlobalDataStruc));
			sACEArchiveDataStruc ArchiveData = (sACEArchiveDataStruc)Marshal.PtrToStructure(ArchivedFile.ArchiveData, typeof(sACEArchiveDataStruc));
			sACEFileDataStruc FileData = (sACEFileDataStruc)Marshal.PtrToStructure(ArchivedFile.FileData, typeof(sACEFileDataStruc));
			// The messages for archived-file errors use the source file name, not the archive
			// name.
			string StrTmp = FileData.SourceFileName;

			Result = 0;

			switch (ArchivedFile.Code)
			{
				case 576:
					ErrorStr = "File " + StrTmp + " in archive is damaged,\n" +
						"its decompression failed.\n"; break;
				case 580:
					ErrorStr = "Archived file error: " + StrTmp; break;
				case 582:
					ErrorStr = "File " + StrTmp + " was created" +
						"by newer version of ACE software and uses new unsupported format.\n"; break;
				case 586:
					ErrorStr = "File operation cannot finish.\n"; break;
				case 587:
					ErrorStr = "File operation failed: " + StrTmp; break;
				case 588:
					ErrorStr = "File " + StrTmp + " in archive is damaged and its size\n" +
							   "is corrupted. " + "Action cannot finish.\n"; break;
				case 578:
					ErrorStr = "File " + StrTmp + " in archive cannot be opened.\n"; break;
				case 579:
					ErrorStr = "File error: " + StrTmp; break;
				case 581:
					ErrorStr = "File " + StrTmp + " was created" +
						"by older version of ACE software and compression format was obsoleted.\n"; break;
				case 583:
					ErrorStr = "Filename was too long: " + StrTmp + " Press any key to continue."; break;
				case 584:
					ErrorStr = "Cannot process file " + StrTmp + ".\n"; break;
				case 585:
					ErrorStr = "File operation cannot continue.\n"; break;

				default:
					ErrorStr = "Unexpected error in Ace32.dll.";
					Result = 2;
					break;
			}

			SysLog.Info("AceErrorProc: " + ErrorStr);
			return Result;
		}


		/// <summary>
		/// Handle error while accessing RealFile
		/// Is called from AceErrorProc function
		/// </summary>
		/// <param name="ErrorRealFile"></param>
		/// <returns></returns>
		public static int HandleErrorRealFile(sACECallbackRealFileStruc ErrorRealFile)
		{
			string ErrorStr;
			int Result;

			// Both structures are read but only the callback's code is examined. The reads still
			// dereference the pointers the library passes in.
			sACEGlobalDataStruc GlobalData = (sACEGlobalDataStruc)Marshal.PtrToStructure(ErrorRealFile.GlobalData,
				typeof(sACEGlobalDataStruc));

			sACEArchiveDataStruc ArchiveData =
				(sACEArchiveDataStruc)Marshal.PtrToStructure(ErrorRealFile.ArchiveData, typeof(sACEArchiveDataStruc));
			switch (ErrorRealFile.Code)
			{
				case 608:
					ErrorStr = "Unexpected error in Ace32.dll.\n";
					Result = 0;
					break;
				default:
					ErrorStr = "Unexpected error in Ace32.dll.";
					Result = 2;
					break;
			}

			SysLog.Info("AceErrorProc: " + ErrorStr);
			return Result;

		}


		/// <summary>
		/// Handle Space error 
		/// Is called from AceErrorProc function
		/// </summary>
		/// <param name="ErrorSpace"></param>
		/// <returns></returns>
		public int HandleErrorSpace(ref sACECallbackSpaceStruc ErrorSpace)
		{
			string ErrorStr;
			int Result;

			switch (ErrorSpace.Code)
			{
				case 624:
					// The change is made through ref. ErrorProc then writes the struct back to the
					// library's memory, so this directory becomes the answer the library sees.
					ErrorSpace.Directory = "@:\\Temp";
					ErrorStr = "Create directory or change temporary directory path by setting option GlobalData.TempDir: " +
								ErrorSpace.Directory + " Press any key to continue."; Result = 0;
					break;

				case 625:
					// This is also written back by ErrorProc together with reply 0.
					ErrorSpace.Directory = "@:\\";
					ErrorStr = "Insert another disk to: " + ErrorSpace.Directory + " Press any key to continue."; Result = 0;
					break;

				default:
					ErrorStr = "Unexpected error in Ace32.dll.";
					Result = 2;
					break;
			}

			SysLog.Info("AceErrorProc: " + ErrorStr);
			return Result;
		}


		/// <summary>
		/// Handle SFXFile 
		/// Is called from AceErrorProc function
		/// </summary>
		/// <param name="ErrorSFXFile"></param>
		/// <returns></returns>
		public int HandleErrorSFXFile(sACECallbackSFXFileStruc ErrorSFXFile)
		{
			string ErrorStr;
			int Result;

			switch (ErrorSFXFile.Code)
			{
				case 640:
					ErrorStr = "This file is not fount in correct .SFX format:" + ErrorSFXFile.SFXFileName; Result = 0;
					break;

				default:
					ErrorStr = "Unexpected error in Ace32.dll.";
					Result = 2;
					break;
			}
			SysLog.Info("AceErrorProc: " + ErrorStr);
			return Result;
		}



		/// <summary>
		///  Function called by ACE library to inform executable about critical error
		/// </summary>
		/// <param name="Error"></param>
		/// <returns>Result</returns>
		public int ErrorProc(IntPtr Error)
		{
			int Result = 0;

			// Every callback struct is read first through the global layout to get StructureType,
			// which decides the full layout to re-read from the same pointer.
			sACECallbackGlobalStruc Global = (sACECallbackGlobalStruc)Marshal.PtrToStructure(Error, typeof(sACECallbackGlobalStruc));

			switch (Global.StructureType)
			{
				case 0:
					Result = HandleErrorGlobal(Global); break;

				// StructureType values 0 to 5 select the matching callback layout. Any other value
				// gets reply 2.
				case 1:
					sACECallbackArchiveStruc Archive = (sACECallbackArchiveStruc)Marshal.PtrToStructure(Error, typeof(sACECallbackArchiveStruc));
					Result = HandleErrorArchive(Archive); break;

				case 2:
					sACECallbackArchivedFileStruc ArchivedFile = (sACECallbackArchivedFileStruc)Marshal.PtrToStructure(Error, typeof(sACECallbackArchivedFileStruc));
					Result = HandleErrorArchivedFile(ArchivedFile);
					break;

				case 3:
					sACECallbackRealFileStruc ErrorRealFile = (sACECallbackRealFileStruc)Marshal.PtrToStructure(Error, typeof(sACECallbackRealFileStruc));
					Result = HandleErrorRealFile(ErrorRealFile); break;

				case 4:
					sACECallbackSpaceStruc ErrorSpace = (sACECallbackSpaceStruc)Marshal.PtrToStructure(Error, typeof(sACECallbackSpaceStruc));
					Result = HandleErrorSpace(ref ErrorSpace);

					// Copies the ref-modified Directory back into the native callback struct.
					// Without this, the changes made in HandleErrorSpace would be lost. The false
					// means the old native contents are not freed first.
					Marshal.StructureToPtr(ErrorSpace, Error, false);

					break;

				case 5:
					sACECallbackSFXFileStruc ErrorSFXFile = (sACECallbackSFXFileStruc)Marshal.PtrToStructure(Error, typeof(sACECallbackSFXFileStruc));
					Result = HandleErrorSFXFile(ErrorSFXFile); break;

				default:
					Result = 2; break;
			}

			return Result;
		}

		/// <summary>
		/// Handle global request code. 
		/// Is called from AceRequestProc function.
		/// </summary>
		/// <param name="Request"></param>
		/// <returns></returns>
		public int HandleRequestGlobal(sACECallbackGlobalStruc Request)
		{
			sACEGlobalDataStruc GlobalData = (sACEGlobalDataStruc)Marshal.PtrToStructure(Request.GlobalData, typeof(sACEGlobalDataStruc));

			SysLog.Info("AceRequestProc: Unexpected request");
			// A global request is never answered with a value. It is always logged and refused
			// with 2.
			return 2;
		}

		/// <summary>
		/// Handle request for Archive. 
		/// Is called from AceRequestProc function.
		/// </summary>
		/// <param name="Request"></param>
		/// <returns></returns>
		public int HandleRequestArchive(sACECallbackArchiveStruc Request)
		{
			string MessageStr = string.Empty;
			sACEGlobalDataStruc GlobalData = (sACEGlobalDataStruc)Marshal.PtrToStructure(Request.GlobalData, typeof(sACEGlobalDataStruc));
			sACEArchiveDataStruc ArchiveData = (sACEArchiveDataStruc)Marshal.PtrToStructure(Request.ArchiveData, typeof(sACEArchiveDataStruc));

			switch (Request.Code)
			{
				case 801:
					MessageStr = "Archive already exists, replace it? " + ArchiveData.ArchiveName; break;
				case 800:
					MessageStr = "You are adding file to an archive" + "divided into several volumes Insert first archive, please.\n"; break;
				case 802:
					MessageStr = "At least one file of archive" + ArchiveData.ArchiveName + "is missing.\n" + "Insert disk or insert correct directory.\n"; break;
				// Unknown request codes are logged and return 2 without prompting. Known codes
				// return whatever UserPrompt replies.
				default:
					SysLog.Info("AceRequestProc: Unexpected request");
					return 2;
			}
			return UserPrompt(MessageStr, true);
		}

		/// <summary>
		/// Handle request for ArchivedFile. 
		/// Is called from AceRequestProc function.
		/// </summary>
		/// <param name="ArchivedFile"></param>
		/// <returns></returns>
		public int HandleRequestArchivedFile(sACECallbackArchivedFileStruc ArchivedFile)
		{

			string MessageStr = string.Empty;
			sACEGlobalDataStruc GlobalData =
				(sACEGlobalDataStruc)Marshal.PtrToStructure(ArchivedFile.GlobalData, typeof(sACEGlobalDataStruc));
			sACEArchiveDataStruc ArchiveData =
				(sACEArchiveDataStruc)Marshal.PtrToStructure(ArchivedFile.ArchiveData, typeof(sACEArchiveDataStruc));
			sACEFileDataStruc FileData =
				(sACEFileDataStruc)Marshal.PtrToStructure(ArchivedFile.FileData, typeof(sACEFileDataStruc));

			switch (ArchivedFile.Code)
			{
				case 832:
					MessageStr = "Do you wish to replace file: " + FileData.SourceFileName; break;
				case 835:
					// The prompt goes into the message; the library's DecryptPassword field gets the
					// extraction's empty password, which the next call copies back to native memory.
					MessageStr = FileData.SourceFileName + " has Password. Enter password to this archive:"; GlobalData.DecryptPassword = string.Empty;
					// The true argument frees the old marshaled contents at the target before the
					// new struct is written.
					Marshal.StructureToPtr(GlobalData, ArchivedFile.GlobalData, true);
					break;
				case 833:
					MessageStr = "File name was invalid. Please rename: " + FileData.SourceFileName; break;
				case 834:
					MessageStr = "Filename already exists, please rename it: " + FileData.SourceFileName; break;
				default:
					SysLog.Info("AceRequestProc: Unexpected request");
					return 2;
			}
			return UserPrompt(MessageStr, true);
		}


		/// <summary>
		/// Handle request for RealFile. 
		/// Is called from AceRequestProc function.
		/// </summary>
		/// <param name="RealFile"></param>
		/// <returns></returns>
		public int HandleRequestRealFile(sACECallbackRealFileStruc RealFile)
		{
			string MessageStr = string.Empty;
			sACEGlobalDataStruc GlobalData =
				(sACEGlobalDataStruc)Marshal.PtrToStructure(RealFile.GlobalData, typeof(sACEGlobalDataStruc));
			sACEArchiveDataStruc ArchiveData =
				(sACEArchiveDataStruc)Marshal.PtrToStructure(RealFile.ArchiveData, typeof(sACEArchiveDataStruc));

			switch (RealFile.Code)
			{
				// The real-file code is the only one that shows the file name taken straight from
				// the callback struct instead of from FileData.
				case 864:
					MessageStr = "Filename conflicts with existing file, rename it: " + RealFile.FileName; break;
				default:
					SysLog.Info("AceRequestProc: Unexpected request");
					return 2;
			}
			return UserPrompt(MessageStr, true);
		}

		/// <summary>
		/// Hook function provided by executable and called by ACE library when input is required
		/// </summary>
		/// <param name="Request"></param>
		/// <returns></returns>
		public int RequestProc(IntPtr Request)
		{
			// Uses the same dispatch as ErrorProc, except that a real-file request has type 3 and
			// there is no space or SFX case.
			sACECallbackGlobalStruc Global = (sACECallbackGlobalStruc)Marshal.PtrToStructure(Request, typeof(sACECallbackGlobalStruc));

			switch (Global.StructureType)
			{
				case 0:
					return HandleRequestGlobal(Global);

				case 1:
					sACECallbackArchiveStruc Archive = (sACECallbackArchiveStruc)Marshal.PtrToStructure(Request, typeof(sACECallbackArchiveStruc));
					return HandleRequestArchive(Archive);

				case 2:
					sACECallbackArchivedFileStruc ArchivedFile = (sACECallbackArchivedFileStruc)Marshal.PtrToStructure(Request, typeof(sACECallbackArchivedFileStruc));
					return HandleRequestArchivedFile(ArchivedFile);

				case 3:
					sACECallbackRealFileStruc RealFile = (sACECallbackRealFileStruc)Marshal.PtrToStructure(Request, typeof(sACECallbackRealFileStruc));
					return HandleRequestRealFile(RealFile);

				default:
					return 2;
			}
		}
		/// <summary>
		/// Handling start archive state message
		/// Is called by StateProc function
		/// </summary>
		/// <param name="Archive"></param>
		/// <returns></returns>
		public int HandleStateStartArchive(sACECallbackArchiveStruc Archive)
		{
			string StateStr;
			sACEGlobalDataStruc GlobalData = (sACEGlobalDataStruc)Marshal.PtrToStructure(Archive.GlobalData
				, typeof(sACEGlobalDataStruc));

			sACEArchiveDataStruc ArchiveData = (sACEArchiveDataStruc)Marshal.PtrToStructure(Archive.ArchiveData,
				typeof(sACEArchiveDataStruc));

			string StrTmp = ArchiveData.ArchiveName;

			// StateStr is built but never logged. The only visible effect is the comment buffer
			// write for operation 8, and the reply is always 0.
			switch (Archive.Operation)
			{
				case 0:
					StateStr = "Listing archive: " + StrTmp + " waiting please...\n"; break;
				case 1:
					StateStr = "Extracting archive: " + StrTmp + " waiting please...\n"; break;
				case 3:
					StateStr = "Testing archive: " + StrTmp + " waiting please...\n"; break;
				case 4:
					StateStr = "Solidifying archive: " + StrTmp + " waiting please...\n"; break;
				case 6:
					StateStr = "Rebuilding archive: " + StrTmp + " waiting please...\n"; break;
				case 9:
					StateStr = "Converting archive: " + StrTmp + " waiting please...\n"; break;
				case 7:
					StateStr = "Preparing archive: " + StrTmp + "\n"; break;
				case 8:
					StateStr = "Setting archive comment: " + StrTmp;
					// Fills the comment buffer when the library starts setting an archive comment,
					// so the library reads this text as the comment.
					SetCommentBuf("SetMainCommentStart archive: " + StrTmp);
					break;
				case 11:
					StateStr = "Setting file comment..."; break;
				case 12:
					StateStr = "Processing archive..."; break;
				case 13:
					StateStr = "Working on archive..."; break;
				case 14:
					StateStr = "Locking archive: " + StrTmp; break;
				case 15:
					StateStr = "Unlocking archive: " + StrTmp; break;
				case 17:
					StateStr = "Deleting file(s) from " + StrTmp; break;
				default:
					StateStr = "Unknown operation will be done with " + StrTmp; break;
			}
			return 0;
		}

		/// <summary>
		/// Handling start file state message
		/// Is called by StateProc function
		/// </summary>
		/// <param name="ArchivedFile"></param>
		/// <returns></returns>
		public int HandleStateStartFile(sACECallbackArchivedFileStruc ArchivedFile)
		{
			sACEGlobalDataStruc GlobalData =
				(sACEGlobalDataStruc)
					Marshal.PtrToStructure(ArchivedFile.GlobalData,
						typeof(sACEGlobalDataStruc));

			sACEArchiveDataStruc ArchiveData =
				(sACEArchiveDataStruc)
					Marshal.PtrToStructure(ArchivedFile.ArchiveData,
						typeof(sACEArchiveDataStruc));

			sACEFileDataStruc FileData =
				(sACEFileDataStruc)
					Marshal.PtrToStructure(ArchivedFile.FileData,
						typeof(sACEFileDataStruc));


			switch (ArchivedFile.Operation)
			{
				// Operation 8 fills the comment buffer for a per-file comment as well.
				case 8:
					SetCommentBuf("SetFileCommentStart file: " + FileData.SourceFileName);
					break;
			}

			// Reports CompressedSize against Size when a file starts. Listeners get (value,
			// total). For example, 40000 of 100000 bytes gives (40000, 100000).
			OnProgress(Convert.ToInt64(FileData.CompressedSize), Convert.ToInt64(FileData.Size));
			return 0;
		}


		/// <summary>
		/// Function called by ACE library to inform executable about library relations and progress
		/// </summary>
		/// <param name="State"></param>
		/// <returns></returns>
		public int StateProc(IntPtr State)
		{
			sACECallbackArchiveStruc Archive;
			sACECallbackArchivedFileStruc ArchivedFile;
			sACECallbackRealFileStruc RealFile;
			sACECallbackProgressStruc ProgressCall;

			Archive = (sACECallbackArchiveStruc)Marshal.PtrToStructure(State, typeof(sACECallbackArchiveStruc));

			// Unlike the other callbacks, the type is read through the archive layout. Codes 1024,
			// 1040, 1056 and 1072 choose the handling; other codes fall through to reply 0.
			switch (Archive.StructureType)
			{
				case 1:
					if (Archive.Code == 1024u)
						return HandleStateStartArchive(Archive); break;

				case 2:
					ArchivedFile = (sACECallbackArchivedFileStruc)Marshal.PtrToStructure(State, typeof(sACECallbackArchivedFileStruc));
					if (ArchivedFile.Code == 1040u)
						return HandleStateStartFile(ArchivedFile); break;

				case 3:
					RealFile = (sACECallbackRealFileStruc)Marshal.PtrToStructure(State, typeof(sACECallbackRealFileStruc));
					break;

				case 7:
					ProgressCall = (sACECallbackProgressStruc)Marshal.PtrToStructure(State, typeof(sACECallbackProgressStruc));
					if (ProgressCall.Code == 1056u)
					{
						var ProgressData = (sACEProgressDataStruc)Marshal.PtrToStructure(
							ProgressCall.ProgressData, typeof(sACEProgressDataStruc));
						// Progress during a file reports processed bytes against file size through
						// the same event as the file start.
						OnProgress(Convert.ToInt64(ProgressData.FileProcessedSize),
							Convert.ToInt64(ProgressData.FileSize));
					}
					break;

				case 8:
					sACECallbackCRCCheckStruc CheckCall = (sACECallbackCRCCheckStruc)Marshal.PtrToStructure(State, typeof(sACECallbackCRCCheckStruc));
					if (CheckCall.Code == 1072u)
						if (!CheckCall.CRCOk)
						{
							SysLog.Info("Archive file invalid..");
						}
					break;
			}

			return 0;
		}

		/// <summary>
		/// DLL functions wrapper
		/// </summary>
		/// <param name="Dir"></param>
		/// <returns></returns>
		public bool CallAceInitDll(string Dir)
		{
			// 4096 * 48 - 1 = 196607 bytes, one below 192 KiB. The same value is used for both
			// limits.
			DllData.GlobalData.MaxArchiveTestBytes = 4096 * 48 - 1;
			DllData.GlobalData.MaxFileBufSize = 4096 * 48 - 1;
			// The buffer is owned by this instance until AceDone frees it. SetCommentBuf writes
			// into it.
			DllData.GlobalData.Comment.Buf = Marshal.AllocHGlobal(AceWrap.COMMENTBUFSIZE);
			DllData.GlobalData.Comment.BufSize = AceWrap.COMMENTBUFSIZE;
			DllData.GlobalData.TempDir = Dir;
			// Each delegate is marshaled to a native function pointer. The delegates are
			// referenced from DllData, a field of this instance, and the instance must stay alive
			// while the library can call back.
			DllData.GlobalData.InfoCallbackProc = InfoProc;
			DllData.GlobalData.ErrorCallbackProc = ErrorProc;
			DllData.GlobalData.RequestCallbackProc = RequestProc;
			DllData.GlobalData.StateCallbackProc = StateProc;
			// The struct is copied to unmanaged memory because ACEInitDll takes a pointer. Changes
			// made to DllData after this line are not seen by the library.
			DllDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(DllData));
			Marshal.StructureToPtr(DllData, DllDataPtr, false);

			OutFunctionCall("ACEInitDll");
			var Result = UnAceFnc.ACEInitDll(DllDataPtr);
			// When initialization fails, both allocations are released at once. On success they
			// must be released later through AceDone.
			if (Result != 0)
				AceDone();

			return OutFunctionResult("ACEInitDll", Result);
		}

		/// <summary>
		/// Unpack files and directories from archive
		/// </summary>
		/// <param name="ArchiveName"></param>
		/// <param name="DestinationDir"></param>
		/// <param name="DoExcludePath"></param>
		/// <returns></returns>
		public bool CallAceExtract(string ArchiveName, string DestinationDir, int DoExcludePath)
		{
			var slExtract = new UnAceFnc.sACEExtractStruc();

			// Empty lists and FullMatch false are passed with only the destination and path mode
			// set. Which files are extracted is therefore left to the library's handling of an
			// empty list.
			slExtract.Files.SourceDir = string.Empty;
			slExtract.Files.FileList = string.Empty;
			slExtract.Files.ExcludeList = string.Empty;
			slExtract.Files.FullMatch = false;

			slExtract.DestinationDir = DestinationDir;
			slExtract.ExcludePath = DoExcludePath;

			slExtract.DecryptPassword = string.Empty;

			// Exceptions from the native call or its marshaling are logged and become false, so
			// callers see a single failure result. CallAceAdd has no such catch.
			try
			{
				return OutFunctionResult("ACEExtract", UnAceFnc.ACEExtract(ArchiveName, ref slExtract));
			}
			catch (Exception ex)
			{
				SysLog.Info(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Add files
		/// </summary>
		/// <param name="ArchiveName"></param>
		/// <param name="FileList"></param>
		/// <param name="DestinationDir"></param>
		/// <param name="AddMode"></param>
		/// <param name="flSFX"></param>
		/// <returns></returns>
		public bool CallAceAdd(string ArchiveName, string FileList, string DestinationDir, int AddMode, bool flSFX)
		{
			var slAdd = new AceFnc.sACEAddStruc();

			slAdd.Files.SourceDir = string.Empty;
			slAdd.Files.FileList = FileList;
			slAdd.Files.ExcludeList = string.Empty;
			// FullMatch is true here, unlike extraction, and RecurseSubDirs is false, so
			// subdirectories are not searched.
			slAdd.Files.FullMatch = true;
			slAdd.Files.RecurseSubDirs = false;

			slAdd.DestinationDir = DestinationDir;
			slAdd.Mode = AddMode;
			// SavePath 1 stores the file paths in the archive. CallAceExtract's ExcludePath
			// decides whether they are restored.
			slAdd.SavePath = 1;

			slAdd.EncryptPassword = string.Empty;
			slAdd.DecryptPassword = string.Empty;

			slAdd.CompressParams.Level = 5u;
			slAdd.CompressParams.Dictionary = 20u;
			slAdd.CompressParams.V20Compression.DoUse = true;
			// VolumeSize is a sentinel negative value rather than a size.
			slAdd.VolumeSize = -2L;

			slAdd.MainComment = true;
			// Must run after CallAceInitDll because it writes into the comment buffer allocated
			// there. MainComment true makes the library use that buffer, so the comment is empty.
			SetCommentBuf(string.Empty);
			slAdd.Solid = true;
			slAdd.Lock = false;
			slAdd.RecoveryRecord = false;

			// When an SFX is requested the name passed is fixed. Otherwise an empty name is
			// passed.
			slAdd.SFXName = flSFX ? "Test.exe" : string.Empty;

			slAdd.TimeSet = 0u;
			OutFunctionCall("ACEAdd");
			return OutFunctionResult("ACEAdd", AceFnc.ACEAdd(ArchiveName, ref slAdd));
		}

		/// <summary>
		/// Helper structure to write a comment into the comment buffer
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct CommentStrHelperStruc
		{
			/// <summary>
			/// SizeConst is counted in characters. With the default ANSI charset, COMMENTBUFSIZE
			/// characters take COMMENTBUFSIZE bytes, which exactly fills the buffer. A longer
			/// string is cut to fit.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = COMMENTBUFSIZE)]
			public string Str;
		}
	}
}
