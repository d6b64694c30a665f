// STAND-IN: setup.exe is the product installer that a real ISO carries; it is not rebuilt here.
// This tiny console program takes its place: it writes its command line to setup-cmdline.txt in
// its working folder and exits with the number given after -exitcode, or 0.
using System;
using System.IO;

namespace SetupStub
{
    internal static class Program
    {
        static int Main(string[] args)
        {
            File.WriteAllText(Path.Combine(Environment.CurrentDirectory, "setup-cmdline.txt"), string.Join(" ", args));
            int index = Array.IndexOf(args, "-exitcode");
            return index >= 0 && index + 1 < args.Length ? int.Parse(args[index + 1]) : 0;
        }
    }
}
