/*
 * Copies a caller-supplied list of entries out of an ISO image into a target folder on a
 * background thread, and reports progress and the outcome through events. StartExtracting resets
 * the status and the cancel signal, then starts DoWork. DoWork walks the list in order, creating
 * directories and streaming files in 32 KB chunks, while ReportProgress throttles the updates. A
 * cancel request raised through RequestCancel, or a full disk, is put to the user through the
 * OnAskUser callback; a full disk may lead to a retry of the same entry. Any outcome other than
 * Success rolls back from the last entry reached to the first before OnExtractingFinished fires.
 */
using DiscUtils;
using DiscUtils.Iso9660;
using DiscUtils.Streams;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Intel.IsoExtractor
{
    public class ArchiveExtractor
    {
        private string _extractFolder;
        private string _isoFile;
        /// <summary>
        /// Total byte count of all entries, supplied by the caller. It is the denominator of the
        /// percent, and the basis for the ETA and for the disk space requested on a full disk.
        /// </summary>
        private UInt64 _sizeOfArchiveContent;
        /// <summary>
        /// Entries in extraction order. Each Path is appended to _extractFolder by plain string
        /// concatenation, with no separator inserted.
        /// </summary>
        private List<ArchiveContentItem> _archiveContentList;
        private Thread _workThread;
        /// <summary>
        /// Guards FinishStatus and ErrorMessage, which the worker writes while other threads may
        /// read them.
        /// </summary>
        private readonly object _syncObj = new object();
        /// <summary>
        /// Set by RequestCancel and polled by the worker without waiting. It is reset when the user
        /// declines to cancel, so the same request is not asked again.
        /// </summary>
        private ManualResetEvent _cancelWorkThread;
        private ExtractingFinishStatus _extractingFinishStatus;
        private string _extractingErrorMessage;

        public delegate void ExtractingFinished(ExtractingFinishStatus status, string errorMessage);
        public event ExtractingFinished OnExtractingFinished;
        /// <summary>
        /// Handlers are started with BeginInvoke and run asynchronously, so the worker thread goes
        /// on, and may exit, before they finish.
        /// </summary>
        public void InvokeOnExtractingFinished(ExtractingFinishStatus status, string errorMessage)
        {
            ExtractingFinished evt = OnExtractingFinished;
            if (evt != null)
            {
                evt.BeginInvoke(status, errorMessage, null, null);
            }
        }

        public delegate void ExtractingProgress(ProgressData data);
        public event ExtractingProgress OnExtractingProgress;
        /// <summary>
        /// As with the finish event, handlers run asynchronously, so several updates can be in
        /// flight at once and their order of arrival is not guaranteed.
        /// </summary>
        public void InvokeOnExtractingProgress(ProgressData data)
        {
            ExtractingProgress evt = OnExtractingProgress;
            if (evt != null)
            {
                evt.BeginInvoke(data, null, null);
            }
        }

        public delegate void DisableCancel();
        public event DisableCancel OnDisableCancel;
        /// <summary>
        /// Unlike the other notifications, this one runs synchronously on the worker thread, so its
        /// handlers finish before any file is removed.
        /// </summary>
        public void InvokeOnDisableCancel()
        {
            DisableCancel evt = OnDisableCancel;
            if (evt != null)
            {
                evt.Invoke();
            }
        }

        public enum AskUserType
        {
            Cancel = 0,
            CleanUpDisk = 1,
        }

        /// <summary>
        /// For Cancel, param is 0. For CleanUpDisk, it is a UInt64 byte count of the space needed.
        /// A true answer means cancel or retry, respectively.
        /// </summary>
        public delegate bool AskUser(AskUserType type, object param);
        public event AskUser OnAskUser;
        /// <summary>
        /// Blocks the worker until the handler answers. With no handler attached the answer is
        /// false, so cancel requests are ignored and a full disk ends the run as canceled.
        /// </summary>
        public bool InvokeOnAskUser(AskUserType type, object param)
        {
            AskUser evt = OnAskUser;
            if (evt == null)
            {
                return false;
            }
            return evt(type, param);
        }

        /// <summary>
        /// None means no result yet. DoWork turns None into Success only after the loop runs to the
        /// end, and rolls back for every status except Success.
        /// </summary>
        public enum ExtractingFinishStatus
        {
            None = 0,
            Success = 1,
            Error = 2,
            Cancel = 3,
        }

        public struct ProgressData
        {
            public double Percent;
            public string FileName;
            public string Estimation;
            /// <summary>
            /// True while partial output is being deleted; Percent then counts entries, not bytes.
            /// </summary>
            public bool IsRollBack;
        }

        public struct ArchiveContentItem
        {
            public string Path;
            public bool IsDirectory;
            public UInt64 Size;
        }

        /// <summary>
        /// Stores the inputs without checking them; nothing is opened until StartExtracting.
        /// </summary>
        public ArchiveExtractor(string isoFile, string extractFolder, List<ArchiveContentItem> archiveContentList, UInt64 sizeOfArchiveContent)
        {
            _extractFolder = extractFolder;
            _isoFile = isoFile;
            _archiveContentList = archiveContentList;
            _sizeOfArchiveContent = sizeOfArchiveContent;
            _cancelWorkThread = new ManualResetEvent(false);
            FinishStatus = ExtractingFinishStatus.None;
            ErrorMessage = "";
        }

        public ExtractingFinishStatus FinishStatus
        {
            get
            {
                lock (_syncObj)
                {
                    return _extractingFinishStatus;
                }
            }

            set
            {
                lock (_syncObj)
                {
                    _extractingFinishStatus = value;
                }
            }
        }

        public string ErrorMessage
        {
            get
            {
                lock (_syncObj)
                {
                    return _extractingErrorMessage;
                }
            }
            set
            {
                lock (_syncObj)
                {
                    _extractingErrorMessage = value;
                }
            }
        }

        /// <summary>
        /// Resets the status and the cancel signal before starting a new worker, so the object can
        /// run again after a previous run. In silent mode the call blocks until DoWork returns;
        /// otherwise it returns at once. It returns true in both cases, and results come through
        /// FinishStatus and OnExtractingFinished.
        /// </summary>
        public bool StartExtracting(bool isSilent)
        {
            FinishStatus = ExtractingFinishStatus.None;
            ErrorMessage = "";
            _workThread = new Thread(DoWork);
            _workThread.Priority = ThreadPriority.Normal;
            _cancelWorkThread.Reset();
            _workThread.Start();
            if (isSilent)
            {
                _workThread.Join();
            }
            return true;
        }

        /// <summary>
        /// Only raises the signal. The worker checks it before each entry and after each chunk, and
        /// still asks the user before stopping.
        /// </summary>
        public void RequestCancel()
        {
            _cancelWorkThread.Set();
        }
        /// <summary>
        /// Throttling and speed state shared by ReportProgress and ReportProgressRollBack; DoWork
        /// resets it once the image is open.
        /// </summary>
        private DateTime _dtSpeedSample;
        private DateTime _dtSendProgress;
        private UInt64 _extractedAtSpeedSample;
        private double _speed;
        private double _eta;
        private double _speedAverage;

        /// <summary>
        /// lastIndex records the furthest entry reached, so the rollback knows where to start.
        /// retry makes the loop repeat the current entry.
        /// </summary>
        private void DoWork()
        {
            byte[] readBuff = new byte[32 * 1024];
            UInt64 extractedCount = 0;
            int lastIndex = 0;
            bool retry = false;
            Log.LogMessage("Extracting started");
            try
            {
                using (FileStream fileStream = File.Open(_isoFile, FileMode.Open, FileAccess.Read))
                {
                    // DiscUtils reader over the open stream, with Joliet names enabled and version
                    // suffixes hidden, so list paths are looked up without a version suffix.
                    CDReader iso = new CDReader(fileStream, true, true);
                    _dtSpeedSample = DateTime.Now;
                    _dtSendProgress = DateTime.Now;
                    _extractedAtSpeedSample = 0;
                    _speed = 0;
                    _speedAverage = 0;
                    _eta = 0;

                    for (int i = 0; i < _archiveContentList.Count || retry; i++)
                    {
                        // A retry repeats the entry that failed for lack of space, the last one
                        // too. Stepping back one cancels out the loop's increment.
                        if (retry)
                        {
                            i--;
                        }
                        lastIndex = i;
                        // A refused disk cleanup sets Cancel inside the chunk loop; this check
                        // ends the outer loop on the next pass.
                        if (FinishStatus == ExtractingFinishStatus.Cancel)
                        {
                            break;
                        }
                        // WaitOne(0) tests the signal without blocking.
                        if (_cancelWorkThread.WaitOne(0))
                        {
                            if (AskUserForCancel())
                            {
                                FinishStatus = ExtractingFinishStatus.Cancel;
                                break;
                            }
                            _cancelWorkThread.Reset();
                        }
                        try
                        {
                            string fileName = _extractFolder + _archiveContentList[i].Path;
                            if (retry)
                            {
                                Log.LogMessage("Extracting (retry): " + fileName);
                                retry = false;
                            }
                            else
                            {
                                Log.LogMessage("Extracting: " + fileName);
                            }
                            if (_archiveContentList[i].IsDirectory)
                            {
                                Directory.CreateDirectory(fileName);
                            }
                            else
                            {
                                if (File.Exists(fileName))
                                {
                                    Log.LogMessage("File exists. Overwriting it. : " + fileName);
                                }
                                // Saved so a failed file's partial bytes can be taken back out of
                                // the running total.
                                UInt64 extractedBeforeFile = extractedCount;
                                using (SparseStream inputStream = iso.OpenFile(_archiveContentList[i].Path, FileMode.Open))
                                {
                                    using (FileStream fileStream2 = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
                                    {
                                        int readBytesCount;
                                        while ((readBytesCount = inputStream.Read(readBuff, 0, readBuff.Length)) > 0)
                                        {
                                            try
                                            {
                                                fileStream2.Write(readBuff, 0, readBytesCount);

                                                extractedCount += (UInt64)readBytesCount;
                                                ReportProgress(extractedCount, fileName);
                                                if (_cancelWorkThread.WaitOne(0))
                                                {
                                                    if (AskUserForCancel())
                                                    {
                                                        FinishStatus = ExtractingFinishStatus.Cancel;
                                                        // Leaves only the chunk loop. The partial file stays
                                                        // on disk until the rollback, which starts at this
                                                        // entry, removes it.
                                                        break;
                                                    }
                                                    _cancelWorkThread.Reset();
                                                }
                                            }
                                            catch (System.IO.IOException ex)
                                            {
                                                fileStream2.Close();
                                                Tools.RemoveFile(fileName);
                                                extractedCount = extractedBeforeFile;
                                                // The low 16 bits of the HRESULT carry the Win32
                                                // error code; the two codes tested are the ones this
                                                // branch handles as a full disk.
                                                int win32ErrorCode = System.Runtime.InteropServices.Marshal.GetHRForException(ex) & 0xffff;
                                                if (win32ErrorCode == 39 || win32ErrorCode == 112)
                                                {
                                                    Log.LogError("Exception: " + Tools.GetExceptionMessage(ex));
                                                    Log.LogWarning("Disk full while extracting: " + fileName);
                                                    Log.LogMessage("Ask user to clean up disk");
                                                    // The amount requested is the bytes still to write
                                                    // plus 1 MB of headroom. For example, a 10 MB total
                                                    // with 4 MB done asks for 7 MB. Bytes from the
                                                    // deleted partial file no longer count as done.
                                                    if (InvokeOnAskUser(AskUserType.CleanUpDisk, (_sizeOfArchiveContent - extractedCount + 1024 * 1024)))
                                                    {
                                                        retry = true;
                                                    }
                                                    else
                                                    {
                                                        retry = false;
                                                        Log.LogError("Canceling extraction because disk is full");
                                                        FinishStatus = ExtractingFinishStatus.Cancel;
                                                    }
                                                    // Leaves the chunk loop; the using blocks close both
                                                    // streams. The outer loop then repeats this entry or
                                                    // stops on the Cancel status.
                                                    break;
                                                }
                                                // Any other I/O error goes to the per-entry catch,
                                                // which records Error and stops.
                                                throw;
                                            }
                                        }
                                        fileStream2.Close();
                                    }
                                    inputStream.Close();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The first failing entry ends the loop with status Error, and its
                            // message is kept for OnExtractingFinished.
                            Log.LogError("Exception: " + Tools.GetExceptionMessage(ex));
                            FinishStatus = ExtractingFinishStatus.Error;
                            ErrorMessage = Tools.GetExceptionMessage(ex);
                            break;
                        }
                    }

                    fileStream.Close();
                    // Only a loop that reached the end with no status set counts as success.
                    if (FinishStatus == ExtractingFinishStatus.None)
                    {
                        FinishStatus = ExtractingFinishStatus.Success;
                        ErrorMessage = "";
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the per-entry handler, for example when the image cannot
                // be opened.
                Log.LogError("Exception: " + Tools.GetExceptionMessage(ex));
                FinishStatus = ExtractingFinishStatus.Error;
                ErrorMessage = Tools.GetExceptionMessage(ex);
            }
            if (FinishStatus == ExtractingFinishStatus.Cancel)
            {
                Log.LogWarning("Extracting canceled by user");
            }
            else if (FinishStatus == ExtractingFinishStatus.Error)
            {
                Log.LogError("Extracting canceled due to error during extraction");
            }
            else if (FinishStatus == ExtractingFinishStatus.Success)
            {
                Log.LogMessage("Extracting finished successfully");
            }
            // Every outcome except Success removes what was written.
            if (FinishStatus == ExtractingFinishStatus.None || FinishStatus == ExtractingFinishStatus.Error || FinishStatus == ExtractingFinishStatus.Cancel)
            {
                Log.LogMessage(" === Remove extracted content because extraction was not finished successfully ===");
                try
                {
                    // The rollback loop never checks the cancel signal; this event lets the caller
                    // show that.
                    InvokeOnDisableCancel();
                    // Moves the last-send time a day back so the first rollback update passes the
                    // 100 ms throttle at once.
                    _dtSendProgress = DateTime.Now.AddDays(-1);
                    // Walks backward from the furthest entry reached. Each directory must come
                    // before its files in the list for the forward pass to work, so files are
                    // removed before the folders that hold them.
                    for (int j = lastIndex; j >= 0; j--)
                    {
                        string fileName = _extractFolder + _archiveContentList[j].Path;
                        if (_archiveContentList[j].IsDirectory)
                        {
                            Tools.RemoveDirectory(fileName);
                        }
                        else
                        {
                            Tools.RemoveFile(fileName);
                        }
                        ReportProgressRollBack(lastIndex, j, fileName);
                    }
                }
                catch (Exception ex)
                {
                    Log.LogWarning("Exception: " + Tools.GetExceptionMessage(ex));
                }
            }
            // Fires after the rollback, whatever the outcome.
            InvokeOnExtractingFinished(FinishStatus, ErrorMessage);
        }

        /// <summary>
        /// ReportProgress recalculates speed at most once per second and sends an event at most
        /// every 333 ms; the calls in between only compute the percent.
        /// </summary>
        private void ReportProgress(UInt64 extractedCount, string path)
        {
            const UInt64 c_HndrdUnits = 100;
            string filename = System.IO.Path.GetFileName(path);
            // For example, 3,000,000 of 12,000,000 bytes gives 25. The multiplication by 100
            // happens in unsigned integer arithmetic, before the conversion to double.
            double percent = (double)(extractedCount * c_HndrdUnits) / _sizeOfArchiveContent;
            if (percent < 0)
            {
                percent = 0;
            }
            if ((DateTime.Now - _dtSpeedSample).TotalSeconds > 1)
            {
                // Bytes per second since the last sample; for example, 6,000,000 bytes over 1.5 s
                // gives 4,000,000.
                double currentSpeed = (extractedCount - _extractedAtSpeedSample) / ((DateTime.Now - _dtSpeedSample).TotalSeconds);
                // On the first sample there is no earlier speed, so the average equals the current
                // speed.
                if (_speed == 0)
                {
                    _speed = currentSpeed;
                }
                // Averages the last two samples. For example, 4 MB/s then 6 MB/s gives 5 MB/s, and
                // 10 MB still to go gives an ETA of 2 seconds.
                _speedAverage = (_speed + currentSpeed) / 2;
                _speed = currentSpeed;
                _dtSpeedSample = DateTime.Now;
                _extractedAtSpeedSample = extractedCount;
                _eta = (_speedAverage != 0) ? ((_sizeOfArchiveContent - extractedCount) / _speedAverage) : 0;
            }
            if ((DateTime.Now - _dtSendProgress).TotalMilliseconds > 333)
            {
                _dtSendProgress = DateTime.Now;
                ProgressData data = new ProgressData()
                {
                    Estimation = Tools.ETAString(_eta),
                    FileName = filename,
                    IsRollBack = false,
                    Percent = percent
                };
                InvokeOnExtractingProgress(data);
            }
        }

        /// <summary>
        /// The percent falls as the rollback counts down; for example, max 4 and current 1 gives
        /// 25.
        /// </summary>
        private void ReportProgressRollBack(int max, int current, string path)
        {
            string filename = System.IO.Path.GetFileName(path);
            // When lastIndex is 0 this divides zero by zero, which gives NaN rather than an
            // exception; NaN is reported as 0.
            double percent = (double)(current * 100) / max;
            if (percent < 0 || double.IsNaN(percent))
            {
                percent = 0;
            }
            // The throttle here is shorter than during extraction, and an update that falls inside
            // the window is dropped, including the final one.
            if ((DateTime.Now - _dtSendProgress).TotalMilliseconds > 100)
            {
                _dtSendProgress = DateTime.Now;
                ProgressData data = new ProgressData()
                {
                    Estimation = "",
                    FileName = filename,
                    IsRollBack = true,
                    Percent = percent
                };
                InvokeOnExtractingProgress(data);
            }
        }

        /// <summary>
        /// Returns true only if the handler agrees to stop.
        /// </summary>
        private bool AskUserForCancel()
        {
            return InvokeOnAskUser(AskUserType.Cancel, 0);
        }
    }
}
