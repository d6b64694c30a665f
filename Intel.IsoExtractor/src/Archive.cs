/*
 * Opens an ISO 9660 image with DiscUtils and walks its directory tree to build a flat list of
 * content items and a total uncompressed size. It then validates and creates an extraction folder,
 * checks free space, and passes the work to an ArchiveExtractor whose events it relays to its own
 * subscribers. OpenAndVerifyArchive must run first, because it fills the content list and size
 * that CheckForRequiredDiskSpace, Extract and RemoveExtractedFile read. ValidateExtractFolder
 * records which folders it had to create, so a failed extraction or a later cleanup can remove
 * exactly those. Failures are reported through ErrorCode and ErrorMessage rather than exceptions,
 * and each public check resets both when it starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Intel.IsoExtractor.Properties;

namespace Intel.IsoExtractor
{
    public class Archive
    {
        /// <summary>
        /// Total bytes of every file found by the last OpenAndVerifyArchive; directories add zero.
        /// CheckForRequiredDiskSpace compares it with free space, so it stays 0 until an archive is
        /// opened.
        /// </summary>
        private ulong _sizeOfArchiveContent;
        /// <summary>
        /// Depth-first list in which each directory appears before its own contents and, at each
        /// level, subdirectories come before files. RemoveExtractedFile walks it backwards so that
        /// children are deleted before their parent.
        /// </summary>
        List<ArchiveExtractor.ArchiveContentItem> _archiveContentList;
        /// <summary>
        /// Folders that did not exist before CreateExtractFolder ran, deepest first. They are
        /// removed when extraction fails and after cleanup.
        /// </summary>
        List<string> _extractPathList;
        /// <summary>
        /// Longest item path seen; it is only logged. It is only ever raised, never reset, so it
        /// keeps the largest value across repeated opens.
        /// </summary>
        int _maxPathLengthOfArchiveContent;
            
        #region delegates functions
        public delegate void ExtractingProgress(ArchiveExtractor.ProgressData data);
        public event ExtractingProgress OnExtractingProgress;
        /// <summary>
        /// Raises the event only when a handler is subscribed; the extractor relays below call
        /// these Invoke methods.
        /// </summary>
        public void InvokeOnExtractingProgress(ArchiveExtractor.ProgressData data)
        {
            if (OnExtractingProgress != null)
                OnExtractingProgress(data);
        }

        public delegate void ExtractingFinished(ArchiveExtractor.ExtractingFinishStatus status, string errorMessage);
        public event ExtractingFinished OnExtractingFinished;
        public void InvokeOnExtractingFinished(ArchiveExtractor.ExtractingFinishStatus status, string errorMessage)
        {
            if (OnExtractingFinished != null)
                OnExtractingFinished(status, errorMessage);
        }

        public delegate void DisableCancel();
        public event DisableCancel OnDisableCancel;
        public void InvokeOnDisableCancel()
        {
            if (OnDisableCancel != null)
                OnDisableCancel();
        }

        public delegate bool AskUser(ArchiveExtractor.AskUserType type, object param);
        public event AskUser OnAskUser;
        /// <summary>
        /// With no subscriber the answer defaults to false. With several handlers, a multicast
        /// delegate returns the result of the last one invoked.
        /// </summary>
        public bool InvokeOnAskUser(ArchiveExtractor.AskUserType type, object param)
        {
            if (OnAskUser == null) return false;
            return OnAskUser(type, param);
        }
        #endregion delegates functions

        /// <summary>
        /// Constructor
        /// </summary>
        public Archive()
        {
            _sizeOfArchiveContent = 0;
            _maxPathLengthOfArchiveContent = 0;
            _archiveContentList = new List<ArchiveExtractor.ArchiveContentItem>(0);
            _extractPathList = new List<string>(0);

            ErrorMessage = "";
            ErrorCode = ExtractErrors.None;
        }

        /// <summary>
        /// Error message
        /// </summary>
        public string ErrorMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Error code
        /// </summary>
        public ExtractErrors ErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// Errors codes
        /// </summary>
        public enum ExtractErrors
        {
            /// <summary>
            /// No error
            /// </summary>
            None,
            ArchiveFileNotFound,
            ArchiveIsCorrupted,
            WarningExtractFolderIsNotPresent,
            WarningExtractFolderIsNotDir,
            ErrorInvalidCharsInPath,
            ErrorCanNotCreateFolder,
            WarningInadequateDiskSpace
        };

        /// <summary>
        /// Get errore message by code
        /// </summary>
        /// <param name="er"></param>
        /// <returns></returns>
        public string GetErrorMessageByCode(ExtractErrors er)
        {
            string str = "";

            // None and WarningInadequateDiskSpace have no case and give an empty string; for the
            // disk-space warning, CheckForRequiredDiskSpace writes its formatted text straight
            // into ErrorMessage.
            switch (er)
            {
                case ExtractErrors.ArchiveFileNotFound:
                    str = Resources.ExtractErrorsArchiveFileNotFound;
                    break;

                case ExtractErrors.ArchiveIsCorrupted:
                    str = Resources.ExtractErrorsArchiveIsCorrupted;
                    break;

                case ExtractErrors.WarningExtractFolderIsNotPresent:
                    str = Resources.WarningExtractFolderIsNotPresent;
                    break;

                case ExtractErrors.WarningExtractFolderIsNotDir:
                    str = Resources.WarningExtractFolderIsNotDir;
                    break;

                case ExtractErrors.ErrorInvalidCharsInPath:
                    str = Resources.ErrorInvalidCharsInPath;
                    break;

                case ExtractErrors.ErrorCanNotCreateFolder:
                    str = Resources.ErrorCanNotCreateFolder;
                    break;
            }

            return str;
        }

        /// <summary>
        /// Open and verify archive
        /// The "Opening" means a getting full content of archive
        /// "Verification" means the verification of required files in cdrom file system. 
        /// </summary>
        /// <param name="isoFile"></param>
        /// <returns></returns>
        public bool OpenAndVerifyArchive(string isoFile)
        {
            bool result = false;
            ErrorMessage = "";
            ErrorCode = ExtractErrors.None;
            Log.LogMessage(" === Open and Verify Archive ===");

            try
            {
                // A missing file sets ArchiveFileNotFound and returns false without opening
                // anything.
                if (File.Exists(isoFile))
                {
                    using (FileStream isoFileStream = File.Open(isoFile, FileMode.Open, FileAccess.Read))
                    {
                        // Detect checks whether the stream holds an ISO 9660 file system; a stream
                        // that is not recognised is reported as ArchiveIsCorrupted.
                        if (DiscUtils.Iso9660.CDReader.Detect(isoFileStream))
                        {
                            // The two flags ask DiscUtils to read Joliet names and to hide file
                            // version suffixes, so the enumerated paths come without ";1"-style
                            // endings.
                            DiscUtils.Iso9660.CDReader cdReader = new DiscUtils.Iso9660.CDReader(isoFileStream, true, true);

                            Log.LogMessage("ISO ActiveVariant = " + cdReader.ActiveVariant);
                            Log.LogMessage("ISO HasBootImage = " + cdReader.HasBootImage);
                            Log.LogMessage("ISO ClusterSize = " + cdReader.ClusterSize);
                            // Cleared first so that opening again rebuilds the list instead of
                            // appending duplicates. The empty directory string passed next denotes
                            // the image root.
                            _archiveContentList.Clear();
                            _sizeOfArchiveContent = GetSizeOfArchiveContent(ref cdReader, ref _archiveContentList, "");
                            foreach (ArchiveExtractor.ArchiveContentItem item in _archiveContentList)
                            {
                                if (item.Path.Length > _maxPathLengthOfArchiveContent)
                                    _maxPathLengthOfArchiveContent = item.Path.Length;
                            }

                            Log.LogMessage(string.Format("Uncompressed size of archive content is {0} ({1})", _sizeOfArchiveContent, Tools.ConvertBytesToGMKstring(_sizeOfArchiveContent)));
                            Log.LogMessage(string.Format("Max path length of archive content is {0}", _maxPathLengthOfArchiveContent));

                            isoFileStream.Close();
                            result = true;
                        }
                        else
                        {
                            ErrorCode = ExtractErrors.ArchiveIsCorrupted;
                        }
                    }
                }
                else
                {
                    ErrorCode = ExtractErrors.ArchiveFileNotFound;
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading, such as an I/O or access error, is also reported as
                // ArchiveIsCorrupted, with the exception text kept in ErrorMessage.
                ErrorMessage = ex.Message;
                ErrorCode = ExtractErrors.ArchiveIsCorrupted;
            }
            
            return result;
        }

        /// <summary>
        /// Get a size of archive content
        /// </summary>
        /// <param name="iso"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        ulong GetSizeOfArchiveContent(ref DiscUtils.Iso9660.CDReader iso, ref List<ArchiveExtractor.ArchiveContentItem> contentList, string dir)
        {
            ulong size = 0;
            long len = 0;

            string[] dirList = iso.GetDirectories(dir);
            foreach (string d in dirList)
            {
                contentList.Add(new ArchiveExtractor.ArchiveContentItem() { Path = d, IsDirectory = true, Size = 0 });
                size = size + GetSizeOfArchiveContent(ref iso, ref contentList, d);
            }

            string[] list = iso.GetFiles(dir);
            foreach (string file in list)
            {
                len = iso.GetFileLength(file);
                contentList.Add(new ArchiveExtractor.ArchiveContentItem() { Path = file, IsDirectory = false, Size = Convert.ToUInt64(len) });
                size = size + Convert.ToUInt64(len);
            }

            return size;
        }

        /// <summary>
        /// Validate Extract folder
        /// </summary>
        /// <returns></returns>
        public bool ValidateExtractFolder(ref string path)
        {
            ErrorCode = ExtractErrors.None;
            ErrorMessage = "";

            Log.LogMessage("Verify Extract folder: " + path);
            path = path.Replace('/', '\\');
            path = path.Trim();
            // Loops because one Replace pass shortens only one space per run: "C:\  a" becomes
            // "C:\ a" after the first pass and "C:\a" after the second. Spaces before a separator
            // are left in place.
            while (path.IndexOf("\\ ") != -1)
                path = path.Replace("\\ ", "\\");

            // Verify on NULL
            if (string.IsNullOrEmpty(path))
            {
                ErrorCode = ExtractErrors.WarningExtractFolderIsNotPresent;
                return false;
            }

            // validate Path
            if (!ValidatePathForInvalidCharacters(path))
            {
                ErrorCode = ExtractErrors.ErrorInvalidCharsInPath;
                return false;
            }

            // verify - expand relative path to full path
            try
            {
                // A relative path is resolved against the current working directory. Any exception
                // from GetFullPath on a malformed path is reported as ErrorCanNotCreateFolder.
                if (!Path.IsPathRooted(path))
                {
                    Log.LogMessage("Expand relative path to full path for : " + path);
                    path = System.IO.Path.GetFullPath(path);
                }
            }
            catch (Exception ex)
            {
                Log.LogError("Exception: " + ex.Message);
                ErrorCode = ExtractErrors.ErrorCanNotCreateFolder;
                return false;
            }

            // Path to the file
            if (System.IO.File.Exists(path) && !System.IO.Directory.Exists(path))
            {
                ErrorCode = ExtractErrors.WarningExtractFolderIsNotDir;
                return false;
            }

            // Create the folder
            if (!CreateExtractFolder(path))
            {
                return false;
            }

            Log.LogMessage("Extract folder is correct");
            return true;
        }

        /// <summary>
        /// Create a new extract path
        /// </summary>
        /// <returns></returns>
        bool CreateExtractFolder(string path)
        {
            // An existing folder returns early and leaves _extractPathList as the previous call
            // left it.
            if (Directory.Exists(path)) return true;

            try
            {
                _extractPathList.Clear();
                DirectoryInfo dir = new DirectoryInfo(path);
                // Walks up from the target to its first existing ancestor, recording each missing
                // level. For a target C:\a\b\c where only C:\a exists, the list becomes [C:\a\b\c,
                // C:\a\b], which is deepest first so RemoveExtractPath can delete children before
                // their parents.
                do
                {
                    if (dir.Exists) break;
                    _extractPathList.Add(dir.FullName);
                    dir = dir.Parent;
                } while (dir != null);

                // Creates every missing level in one call. The list is filled before this call, so
                // a partial failure still leaves it naming the intended folders.
                Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                Log.LogError("Exception: " + ex.Message);
                ErrorCode = ExtractErrors.ErrorCanNotCreateFolder;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validate Path For Invalid Characters
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        bool ValidatePathForInvalidCharacters(string path)
        {
            // Find unvalid symbols
            if (path.IndexOfAny(Path.GetInvalidPathChars()) != -1) return false;
            // Also rejects wildcard and other characters that GetInvalidPathChars allows.
            if (path.IndexOf('*') != -1) return false;
            // A '?' is accepted only when the first one sits at index 2, as in a "\\?\" path
            // prefix.
            if (path.IndexOf('?') != -1 && path.IndexOf('?') != 2) return false;
            if (path.IndexOf(';') != -1) return false;
            if (path.IndexOf('[') != -1) return false;
            if (path.IndexOf(']') != -1) return false;

            return true;
        }

        /// <summary>
        /// Verify - Check for required disk space
        /// </summary>
        /// <returns></returns>
        public bool CheckForRequiredDiskSpace(string path)
        {
            ErrorCode = ExtractErrors.None;
            ErrorMessage = "";

            ulong deviceFreeSpace = Tools.GetDeviceFreeSpace(path);
            Log.LogMessage(string.Format("Free Disk space: {0} ({1})", deviceFreeSpace, Tools.ConvertBytesToGMKstring(deviceFreeSpace)));

            // The subtraction is done in double so a shortfall goes negative instead of wrapping
            // around as ulong subtraction would. For example, 5 GB free minus 6 GB of content
            // gives -1 GB and the warning; equal sizes pass.
            double freeSpaceLeft = deviceFreeSpace;
            freeSpaceLeft = freeSpaceLeft - _sizeOfArchiveContent;
            if (freeSpaceLeft < 0)
            {
                ErrorCode = ExtractErrors.WarningInadequateDiskSpace;
                ErrorMessage = string.Format(
                                        Resources.WarningInadequateDiskSpace,
                                        path,
                                        Tools.ConvertBytesToGMKstring(_sizeOfArchiveContent),
                                        Tools.ConvertBytesToGMKstring(deviceFreeSpace)
                );

                return false;
            }

            return true;
        }

        /// <summary>
        /// Extract
        /// </summary>
        /// <param name="extractFolder"></param>
        /// <param name="isoFile"></param>
        /// <param name="isSilent">Is it a silent mode?</param>
        public void Extract(string extractFolder, string isoFile, bool isSilent)
        {
            // Each call builds a new extractor from the list and size that OpenAndVerifyArchive
            // gathered, subscribes the relays below, and only then starts it, so no early event is
            // missed.
            _extractor = new ArchiveExtractor(isoFile, extractFolder, _archiveContentList, _sizeOfArchiveContent);

            //subscribe to OnExtractingFinished event 
            _extractor.OnExtractingFinished += new ArchiveExtractor.ExtractingFinished(_extractor_OnExtractingFinished);
            _extractor.OnExtractingProgress += new ArchiveExtractor.ExtractingProgress(_extractor_OnExtractingProgress);
            _extractor.OnDisableCancel += new ArchiveExtractor.DisableCancel(_extractor_OnDisableCancel);
            _extractor.OnAskUser += new ArchiveExtractor.AskUser(_extractor_OnAskUser);

            _extractor.StartExtracting(isSilent);
        }

        /// <summary>
        /// Kept so RequestCancel can reach the running extraction; before Extract it is null and
        /// cancelling does nothing.
        /// </summary>
        ArchiveExtractor _extractor = null;

        /// <summary>
        /// Request cancel
        /// </summary>
        public void RequestCancel()
        {
            if (_extractor != null)
            {
                _extractor.RequestCancel();
            }
        }

        /// <summary>
        /// On ask user event
        /// </summary>
        /// <param name="type"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        bool _extractor_OnAskUser(ArchiveExtractor.AskUserType type, object param)
        {
            return InvokeOnAskUser(type, param);
        }

        /// <summary>
        /// On disable cancel
        /// </summary>
        void _extractor_OnDisableCancel()
        {
            InvokeOnDisableCancel();
        }

        /// <summary>
        /// On extracting progress
        /// </summary>
        /// <param name="data"></param>
        void _extractor_OnExtractingProgress(ArchiveExtractor.ProgressData data)
        {
            InvokeOnExtractingProgress(data);
        }

        /// <summary>
        /// On extracting finished
        /// </summary>
        /// <param name="status"></param>
        /// <param name="errorMessage"></param>
        void _extractor_OnExtractingFinished(ArchiveExtractor.ExtractingFinishStatus status, string errorMessage)
        {
            // A finish with status None, Error or Cancel sets the process exit code and deletes
            // the folders that ValidateExtractFolder created. Any other status skips cleanup.
            // Subscribers are notified only after the cleanup has run.
            switch (status)
            {
                case ArchiveExtractor.ExtractingFinishStatus.None:
                case ArchiveExtractor.ExtractingFinishStatus.Error:
                case ArchiveExtractor.ExtractingFinishStatus.Cancel:
                    Kernel.ApplicationExitCode = Kernel.ExitCodes.ErrorDuringExtraction;
                    RemoveExtractPath();
                    break;
            }

            InvokeOnExtractingFinished(status, errorMessage);
        }

        /// <summary>
        /// Remove extract path
        /// </summary>
        void RemoveExtractPath()
        {
            // Uses the deepest-first order that CreateExtractFolder recorded, so inner folders go
            // before the folders that contain them.
            foreach (string folder in _extractPathList)
            {
                Tools.RemoveDirectory(folder);
            }
        }

        /// <summary>
        /// Remove Content after installation
        /// The Remove mean 1 - if folder to remove an item in the dir; 2 - if file is to remove
        /// </summary>
        public void RemoveExtractedFile()
        {
            Log.LogMessage(" === Remove extracted content after installation ===");

            // Pauses one second before deleting anything.
            System.Threading.Thread.Sleep(1000);

            try
            {
                String path;
                // Iterating backwards removes each directory's files and subfolders, which follow
                // it in the list, before the directory itself.
                for (int i = _archiveContentList.Count - 1; i >= 0; i--)
                {
                    // Joined by plain concatenation, not Path.Combine, so the separator between
                    // the extract folder and the item path must come from one of the two strings.
                    path = Kernel.Config.ExtractFolder + _archiveContentList[i].Path;
                    if (_archiveContentList[i].IsDirectory)
                        Tools.RemoveDirectory(path);
                    else
                        Tools.RemoveFile(path);
                }
            }
            catch (Exception ex)
            {
                // The first exception stops the loop and leaves the remaining items in place, but
                // the created folders below are still removed.
                Log.LogError("Exception: " + Tools.GetExceptionMessage(ex));
            }

            RemoveExtractPath();
        }
    }
}
