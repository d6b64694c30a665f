/*
 * Each test makes its own folder and sample ISO through TestIso and checks a single job end to
 * end: parsing the switches, refusing bad ISO files, silent runs with their exit codes and logs,
 * and the window's extract path driven on Archive. Parallel runs are turned off for the assembly,
 * so tests that assign the static Kernel.Config and exit code never overlap.
 */
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intel.IsoExtractor.Tests
{
    /// <summary>
    /// One test a job. The silent jobs run the built IsoExtractor.exe; the jobs that end in a
    /// message box or a window go through the classes that Program and MainFormSimple call.
    /// </summary>
    public class ExtractorJobTests
    {
        [Fact]
        public void HelpSwitchAsksForHelp()
        {
            // "-h" on its own is a correct command line.
            CmdLine cmdLine = new CmdLine(new[] { "-h" });

            Assert.True(cmdLine.IsCmdLineCorrect);
            Assert.True(cmdLine.ShowHelp);
        }

        [Fact]
        public void BadCommandLineIsRefusedWithItsReason()
        {
            // "a.iso" is the value of -z, so "stray" follows no switch and is refused by name.
            CmdLine bareWord = new CmdLine(new[] { "-s", "-z", "a.iso", "stray" });
            CmdLine unknown = new CmdLine(new[] { "-q" });

            Assert.False(bareWord.IsCmdLineCorrect);
            Assert.Equal("Incorrect switch: stray", bareWord.ErrorMessage);
            Assert.False(unknown.IsCmdLineCorrect);
            // The message names the unknown switch without its dash.
            Assert.Equal("Unknown switch: q", unknown.ErrorMessage);
        }

        [Fact]
        public void MissingOrNonIsoFileIsRefused()
        {
            string folder = TestIso.NewFolder();
            string notIso = Path.Combine(folder, "not.iso");
            // A file that exists but is not an ISO gives ArchiveIsCorrupted, not
            // ArchiveFileNotFound.
            File.WriteAllText(notIso, "plain text");
            Archive archive = new Archive();

            Assert.False(archive.OpenAndVerifyArchive(Path.Combine(folder, "missing.iso")));
            Assert.Equal(Archive.ExtractErrors.ArchiveFileNotFound, archive.ErrorCode);
            Assert.NotEqual("", archive.GetErrorMessageByCode(archive.ErrorCode));
            Assert.False(archive.OpenAndVerifyArchive(notIso));
            Assert.Equal(Archive.ExtractErrors.ArchiveIsCorrupted, archive.ErrorCode);
        }

        [Fact]
        public void SilentExtractionWritesTheTreeAndTheLog()
        {
            string folder = TestIso.NewFolder();
            TestIso.Make(folder, true);

            // Exit code 0 means success; -x stops after extracting, and the doubled separator in
            // the verbatim argument still puts the files in out\new.
            Assert.Equal(0, TestIso.RunExtractor(folder, @"-s -z sample.iso -f out\\new -x -l run.log"));
            // Without -l, the log goes to IsoExtractor.log in the test folder, as the last
            // assertion checks.
            Assert.Equal(0, TestIso.RunExtractor(folder, @"-s -z sample.iso -f second -x"));

            foreach (string file in TestIso.ContentFiles)
            {
                Assert.True(File.Exists(TestIso.PathIn(folder, @"out\new\" + file)), file);
            }
            Assert.Equal("readme", File.ReadAllText(TestIso.PathIn(folder, @"out\new\docs\readme.txt")));
            Assert.Contains("Extracting finished successfully", File.ReadAllText(TestIso.PathIn(folder, "run.log")));
            Assert.True(File.Exists(TestIso.PathIn(folder, @"second\setup.exe")));
            Assert.Contains("Extracting finished successfully", File.ReadAllText(TestIso.PathIn(folder, "IsoExtractor.log")));
        }

        [Fact]
        public void SilentExtractionWithoutRoomExtractsNothing()
        {
            string folder = TestIso.NewFolder();
            TestIso.MakeHuge(folder);

            // Exit code 3 when space is short; "out" exists because validation creates it, but it
            // stays empty.
            Assert.Equal(3, TestIso.RunExtractor(folder, @"-s -z huge.iso -f out -x -l run.log"));

            Assert.Empty(Directory.GetFileSystemEntries(TestIso.PathIn(folder, "out")));
            Assert.Contains("not enough free disk space", File.ReadAllText(TestIso.PathIn(folder, "run.log")));
        }

        [Fact]
        public void SetupRunsInTheFolderWithItsArgumentsAndTheContentIsRemoved()
        {
            string folder = TestIso.NewFolder();
            TestIso.Make(folder, true);

            // The folder's name holds "-a" too; setup's options begin after the switch itself.
            int exitCode = TestIso.RunExtractor(folder, @"-s -z sample.iso -f set-app -l run.log -a -exitcode 7 ""two words""");

            // Unix keeps the low byte of an exit code; the log holds the whole of it.
            Assert.Equal(1007 & 0xFF, exitCode);
            // The extractor's exit code is setup's return code, and the content is then removed.
            Assert.Contains("Return Code: 1007", File.ReadAllText(TestIso.PathIn(folder, "run.log")));
            Assert.Equal(@"-exitcode 7 two words", File.ReadAllText(TestIso.PathIn(folder, @"set-app\setup-cmdline.txt")));
            Assert.False(File.Exists(TestIso.PathIn(folder, @"set-app\setup.exe")));
            Assert.False(Directory.Exists(TestIso.PathIn(folder, @"set-app\docs")));
        }

        [Fact]
        public void MissingSetupGivesItsExitCode()
        {
            string folder = TestIso.NewFolder();
            TestIso.Make(folder, false);

            // Without setup.exe in the ISO and without -x, the run ends with exit code 5.
            Assert.Equal(5, TestIso.RunExtractor(folder, @"-s -z sample.iso -f out"));
        }

        /// <summary>
        /// What the window's Extract does: validate, check space, extract on the worker and hear
        /// of success, on which the window closes with OK.
        /// </summary>
        [Fact]
        public void WindowExtractionValidatesChecksSpaceAndSucceeds()
        {
            string folder = TestIso.NewFolder();
            // The last argument sets the size of docs\sub\data.bin, here 4 MB, which the final
            // assertion checks.
            string iso = TestIso.Make(folder, true, 4 * 1024 * 1024);
            string extractFolder = Path.Combine(folder, "out");
            // A fresh Config keeps settings from other tests out of this one.
            Kernel.Config = new Config();
            Archive archive = new Archive();
            ArchiveExtractor.ExtractingFinishStatus finished = ArchiveExtractor.ExtractingFinishStatus.None;
            ManualResetEvent done = new ManualResetEvent(false);
            // The event comes from the worker thread; the ManualResetEvent lets the test wait for
            // it.
            archive.OnExtractingFinished += (status, message) => { finished = status; done.Set(); };

            Assert.True(archive.OpenAndVerifyArchive(iso));
            Assert.True(archive.ValidateExtractFolder(ref extractFolder));
            Assert.True(archive.CheckForRequiredDiskSpace(extractFolder));
            archive.Extract(extractFolder, iso, false);

            // Fails the test if no end is reported within 60 seconds.
            Assert.True(done.WaitOne(60000));
            Assert.Equal(ArchiveExtractor.ExtractingFinishStatus.Success, finished);
            Assert.Equal(4 * 1024 * 1024, new FileInfo(TestIso.PathIn(folder, @"out\docs\sub\data.bin")).Length);
        }
    }
}
