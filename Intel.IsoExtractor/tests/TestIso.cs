using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using DiscUtils.Iso9660;

namespace Intel.IsoExtractor.Tests
{
    /// <summary>
    /// Sample ISOs made with DiscUtils' CDBuilder, a fresh folder for each test, and the built
    /// IsoExtractor.exe run as a user runs it.
    /// </summary>
    internal static class TestIso
    {
        public static readonly string[] ContentFiles = { @"docs\readme.txt", @"docs\sub\data.bin" };

        private static readonly string Root = Path.Combine(Path.GetTempPath(), "isoextractor-tests");

        /// <summary>
        /// The folders of an earlier run go first.
        /// </summary>
        static TestIso()
        {
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Root, Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The ISO holds docs\readme.txt, a bigFileSize-byte docs\sub\data.bin and, when asked,
        /// the setup.exe stand-in at its root.
        /// </summary>
        public static string Make(string folder, bool withSetup, int bigFileSize = 100000)
        {
            CDBuilder builder = new CDBuilder { UseJoliet = true, VolumeIdentifier = "SAMPLE" };
            builder.AddFile(ContentFiles[0], Encoding.ASCII.GetBytes("readme"));
            builder.AddFile(ContentFiles[1], new byte[bigFileSize]);
            if (withSetup)
            {
                builder.AddFile("setup.exe", File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup.exe")));
            }
            string iso = Path.Combine(folder, "sample.iso");
            builder.Build(iso);
            return iso;
        }

        /// <summary>
        /// An ISO whose directory records claim 100 files of almost 4 GB each, more than any disk
        /// here holds, while the image itself stays small.
        /// </summary>
        public static string MakeHuge(string folder)
        {
            CDBuilder builder = new CDBuilder { UseJoliet = true, VolumeIdentifier = "HUGE" };
            for (int i = 0; i < 100; i++)
            {
                builder.AddFile(string.Format("big{0:00}.bin", i), new byte[1]);
            }
            string iso = Path.Combine(folder, "huge.iso");
            builder.Build(iso);

            byte[] image = File.ReadAllBytes(iso);
            for (int i = 0; i < 100; i++)
            {
                string name = string.Format("big{0:00}.bin", i);
                foreach (byte[] encoded in new[] { Encoding.ASCII.GetBytes(name.ToUpperInvariant()), Encoding.BigEndianUnicode.GetBytes(name) })
                {
                    for (int at = IndexOf(image, encoded, 33); at != -1; at = IndexOf(image, encoded, at + 1))
                    {
                        // A directory record's name starts at byte 33; bytes 10 to 17 hold its
                        // data length, little-endian then big-endian.
                        int record = at - 33;
                        for (int b = 0; b < 4; b++)
                        {
                            image[record + 10 + b] = 0xFF;
                            image[record + 14 + b] = 0xFF;
                        }
                    }
                }
            }
            File.WriteAllBytes(iso, image);
            return iso;
        }

        private static int IndexOf(byte[] data, byte[] value, int start)
        {
            for (int i = start; i <= data.Length - value.Length; i++)
            {
                int j = 0;
                while (j < value.Length && data[i + j] == value[j]) j++;
                if (j == value.Length) return i;
            }
            return -1;
        }

        /// <summary>
        /// Runs IsoExtractor.exe in workFolder under Mono, with HOME and the temp folder there,
        /// so that its registry has only the defaults, and returns its exit code. Mono splits the
        /// arguments as a shell does, so a backslash in them is written twice.
        /// </summary>
        public static int RunExtractor(string workFolder, string arguments)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IsoExtractor.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
            info.UseShellExecute = false;
            info.WorkingDirectory = workFolder;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["HOME"] = workFolder;
            info.EnvironmentVariables["TMPDIR"] = workFolder;
            using (Process process = Process.Start(info))
            {
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException("IsoExtractor.exe did not end");
                }
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Paths given to the program are relative to its folder, since a leading '/' reads as a
        /// switch.
        /// </summary>
        public static string PathIn(string folder, string relativePath)
        {
            return Path.Combine(folder, relativePath.Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}
