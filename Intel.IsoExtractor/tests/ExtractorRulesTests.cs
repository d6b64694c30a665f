/*
 * Drive CmdLine and Archive directly to check the rules that the jobs depend on. NewArchive resets
 * the static config and exit code, then opens the ISO and validates the folder; ExtractAndWait
 * starts extraction, may request a cancel at once, and blocks until the finished event. Some tests
 * force a failure with an obstacle in the extract folder: a directory where a file must go, or a
 * link to /dev/full, which needs the ln tool.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Intel.IsoExtractor.Tests
{
    /// <summary>
    /// The rules the jobs rest on: switch forms, the extract folder's rewriting and refusals,
    /// rollback on cancel and on error, and removal after installation.
    /// </summary>
    public class ExtractorRulesTests
    {
        [Fact]
        public void SwitchesTakeEachFormAndTheNextWordAsValue()
        {
            // Switches may start with "-", "--" or "/", and a switch takes the next word as its
            // value: "ignored" is taken by -s and dropped, and -x at the end needs none.
            CmdLine cmdLine = new CmdLine(new[] { "-z", "a.iso", "--f", "out", "/l", "run.log", "-s", "ignored", "-x" });

            Assert.True(cmdLine.IsCmdLineCorrect);
            Assert.Equal("a.iso", cmdLine.IsoFile);
            Assert.Equal("out", cmdLine.ExtractFolder);
            Assert.Equal("run.log", cmdLine.LogFile);
            Assert.True(cmdLine.Silent);
            Assert.True(cmdLine.ExtractOnly);
            Assert.False(cmdLine.ShowHelp);
        }

        [Fact]
        public void ExtractFolderIsRewrittenCreatedOrRefused()
        {
            string folder = TestIso.NewFolder();
            string existingFile = Path.Combine(folder, "file");
            File.WriteAllText(existingFile, "");
            Archive archive = new Archive();

            // Separators become backslashes and spaces around each segment are trimmed, so "/ new/
            // dir " ends as "\new\dir", and the folder is created.
            string path = folder + "/ new/ dir ";
            Assert.True(archive.ValidateExtractFolder(ref path));
            Assert.Equal(folder.Replace('/', '\\') + @"\new\dir", path);
            Assert.True(Directory.Exists(Path.Combine(folder, "new", "dir")));

            // Only spaces counts as no folder at all.
            string empty = "  ";
            Assert.False(archive.ValidateExtractFolder(ref empty));
            Assert.Equal(Archive.ExtractErrors.WarningExtractFolderIsNotPresent, archive.ErrorCode);
            // A wildcard character is refused as invalid in a path.
            string wildcard = folder + "/a*b";
            Assert.False(archive.ValidateExtractFolder(ref wildcard));
            Assert.Equal(Archive.ExtractErrors.ErrorInvalidCharsInPath, archive.ErrorCode);
            // An existing file cannot be the extract folder.
            Assert.False(archive.ValidateExtractFolder(ref existingFile));
            Assert.Equal(Archive.ExtractErrors.WarningExtractFolderIsNotDir, archive.ErrorCode);
        }

        [Fact]
        public void CancelAskedAndAcceptedRollsBackEverything()
        {
            string folder = TestIso.NewFolder();
            // The 32 MB entry leaves the worker work still to do when the cancel request comes.
            string iso = TestIso.Make(folder, true, 32 * 1024 * 1024);
            string extractFolder = Path.Combine(folder, "new", "out");
            Archive archive = NewArchive(iso, ref extractFolder);
            // Starts at CleanUpDisk, so the assertion below shows that the Cancel question was
            // really asked.
            ArchiveExtractor.AskUserType asked = ArchiveExtractor.AskUserType.CleanUpDisk;
            bool cancelDisabled = false;
            // Every question is answered true; to the Cancel question that means the cancel is
            // accepted.
            archive.OnAskUser += (type, param) => { asked = type; return true; };
            archive.OnDisableCancel += () => cancelDisabled = true;

            ArchiveExtractor.ExtractingFinishStatus status = ExtractAndWait(archive, iso, extractFolder, true);

            Assert.Equal(ArchiveExtractor.ExtractingFinishStatus.Cancel, status);
            Assert.Equal(ArchiveExtractor.AskUserType.Cancel, asked);
            Assert.True(cancelDisabled);
            // "new" was created by validation, so rollback removes the folders it created as well
            // as the files.
            Assert.False(Directory.Exists(Path.Combine(folder, "new")));
            // A cancelled extraction leaves ErrorDuringExtraction, though NewArchive set Success.
            Assert.Equal(Kernel.ExitCodes.ErrorDuringExtraction, Kernel.ApplicationExitCode);
        }

        [Fact]
        public void ErrorRollsBackWhatWasExtracted()
        {
            string folder = TestIso.NewFolder();
            string iso = TestIso.Make(folder, true);
            string extractFolder = Path.Combine(folder, "out");
            // A folder where docs\readme.txt must go makes writing that file fail.
            Directory.CreateDirectory(TestIso.PathIn(extractFolder, @"docs\readme.txt"));
            Archive archive = NewArchive(iso, ref extractFolder);

            ArchiveExtractor.ExtractingFinishStatus status = ExtractAndWait(archive, iso, extractFolder, false);

            Assert.Equal(ArchiveExtractor.ExtractingFinishStatus.Error, status);
            // Rollback removes what was written before the failure, the folders it made, and
            // setup.exe.
            Assert.False(File.Exists(TestIso.PathIn(extractFolder, @"docs\sub\data.bin")));
            Assert.False(Directory.Exists(TestIso.PathIn(extractFolder, @"docs\sub")));
            Assert.False(File.Exists(TestIso.PathIn(extractFolder, "setup.exe")));
        }

        /// <summary>
        /// setup.exe is the last entry. A link to /dev/full in its place fills the disk on the
        /// first write; the link is removed, and the retry writes the file in full.
        /// </summary>
        [Fact]
        public void DiskFullOnTheLastEntryIsRetriedAfterCleanUp()
        {
            string folder = TestIso.NewFolder();
            string iso = TestIso.Make(folder, true);
            string extractFolder = Path.Combine(folder, "out");
            Archive archive = NewArchive(iso, ref extractFolder);
            string setup = Path.Combine(folder, "out", "setup.exe");
            Process.Start("ln", "-s /dev/full \"" + setup + "\"").WaitForExit();
            ulong asked = 0;
            // param is the byte count to free; answering true only to CleanUpDisk asks for a
            // retry.
            archive.OnAskUser += (type, param) => { asked = (ulong)param; return type == ArchiveExtractor.AskUserType.CleanUpDisk; };

            Assert.Equal(ArchiveExtractor.ExtractingFinishStatus.Success, ExtractAndWait(archive, iso, extractFolder, false));

            // Size of the setup.exe beside the test assembly, which the extracted file must match.
            long setupSize = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup.exe")).Length;
            // The amount asked for is the entry's size plus 1 MB, e.g. a 100000-byte setup.exe
            // asks for 1148576.
            Assert.Equal((ulong)setupSize + 1024 * 1024, asked);
            Assert.Equal(setupSize, new FileInfo(setup).Length);
        }

        [Fact]
        public void RemovalAfterInstallationTakesTheContentAndTheFoldersItCreated()
        {
            string folder = TestIso.NewFolder();
            string iso = TestIso.Make(folder, true);
            string extractFolder = Path.Combine(folder, "new", "out");
            Archive archive = NewArchive(iso, ref extractFolder);
            Assert.Equal(ArchiveExtractor.ExtractingFinishStatus.Success, ExtractAndWait(archive, iso, extractFolder, false));
            // Set as the Extract click does, since removal works on the configured folder.
            Kernel.Config.ExtractFolder = extractFolder;

            archive.RemoveExtractedFile();

            // Removal takes the created parent "new" too, while the ISO outside it stays.
            Assert.False(Directory.Exists(Path.Combine(folder, "new")));
            Assert.True(File.Exists(iso));
        }

        private static Archive NewArchive(string iso, ref string extractFolder)
        {
            // Kernel.Config and the exit code are static, so each test starts from fresh values.
            Kernel.Config = new Config();
            Kernel.ApplicationExitCode = Kernel.ExitCodes.Success;
            Archive archive = new Archive();
            Assert.True(archive.OpenAndVerifyArchive(iso));
            Assert.True(archive.ValidateExtractFolder(ref extractFolder));
            return archive;
        }

        /// <summary>
        /// Extracts as the window does, asking to cancel at once when requested, and waits for
        /// the finished event.
        /// </summary>
        private static ArchiveExtractor.ExtractingFinishStatus ExtractAndWait(Archive archive, string iso, string extractFolder, bool cancel)
        {
            ArchiveExtractor.ExtractingFinishStatus finished = ArchiveExtractor.ExtractingFinishStatus.None;
            ManualResetEvent done = new ManualResetEvent(false);
            // Attached before Extract, so a quick finish is not missed.
            archive.OnExtractingFinished += (status, message) => { finished = status; done.Set(); };
            archive.Extract(extractFolder, iso, false);
            if (cancel)
            {
                // Requested right after Extract, while the worker is still running.
                archive.RequestCancel();
            }
            // Fails the test if no end is reported within 60 seconds.
            Assert.True(done.WaitOne(60000));
            return finished;
        }
    }
}
