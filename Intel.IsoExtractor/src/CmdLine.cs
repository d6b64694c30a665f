/*
 * Turns process arguments into option properties and can show a usage message box. The constructor
 * calls ParseCmdLine only when arguments exist. ParseCmdLine sends each token through ParseSwitch,
 * which accepts a -, -- or / prefix, and a following token without a prefix becomes that switch's
 * value. SaveSwitch maps names to properties, and -a ends parsing by taking the rest of the raw
 * command line. IsCmdLineCorrect and ErrorMessage carry the parse result.
 */
using System;
using System.Windows.Forms;

namespace Intel.IsoExtractor
{
    public class CmdLine
    {
        /// <summary>
        /// The message box caption is the application's product name.
        /// </summary>
        public void ShowCmdLineHelp()
        {
            MessageBox.Show("IsoExtractor.exe -z <ISO archave> -f <extract path> [-s] [-x] [-h] [-l <log file>] [-a <setup.exe command line options>]\r\n" +
                            "  -z <ISO archive>        - Full path to ISO archive\r\n" +
                            "  -f <extract path>       - Set extraction folder where content of package will be saved\r\n" +
                            "  -s                      - Silent mode\r\n" +
                            "  -x                      - Skip launching installation after extracting web image content. This option just unpacks archive\r\n" +
                            "  -l <log file>           - Log all actions into this log file\r\n" +
                            "  -a <setup.exe command line options> - Pass command line arguments: all arguments after '–a' switch will be passed as command line arguments into setup.exe (option for launch executable). Includes any argument which setup.exe supports\r\n",
            Application.ProductName, 
            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Status is true when the token had a switch prefix, whether or not the name is known.
        /// </summary>
        private struct SSwitch
        {
            public string Name;
            public string Value;
            public bool Status;
        }

        /// <summary>
        /// With no arguments every option keeps its default and the command line counts as correct.
        /// </summary>
        public CmdLine(string[] args)
        {
            IsoFile = "";
            ExtractFolder = "";
            LogFile = "";
            SetupOptions = "";
            Silent = false;
            ExtractOnly = false;
            ShowHelp = false;
            IsCmdLineCorrect = true;
            ErrorMessage = "";
            if (args.Length > 0)
            {
                IsCmdLineCorrect = ParseCmdLine(args);
            }
        }

        public string IsoFile { get; set; }
        public string ExtractFolder { get; set; }
        public string LogFile { get; set; }
        public string SetupOptions { get; set; }
        public bool Silent { get; set; }
        public bool ExtractOnly { get; set; }
        public bool ShowHelp { get; set; }
        public bool IsCmdLineCorrect { get; set; }
        public string ErrorMessage { get; set; }

        public struct SActionDataCheck
        {
            public string ProductGuid;
            public string ResultFile;
        }

        /// <summary>
        /// A bare token not taken as a value stops parsing and marks the line incorrect. An unknown
        /// switch name also marks it incorrect, but parsing continues. For example, "-z a b" gives
        /// -z the value "a" and then fails on "b".
        /// </summary>
        private bool ParseCmdLine(string[] args)
        {
            bool cmdLineStatus = true;
            for (int n = 0; n < args.Length; n++)
            {
                SSwitch sw = ParseSwitch(args[n]);
                int switchIndex = n;
                if (sw.Status)
                {
                    // Every switch, flags included, takes the next token as its value if that
                    // token has no prefix; for -s, -x or -h the value is then ignored.
                    if (n + 1 < args.Length)
                    {
                        SSwitch nextSwitch = ParseSwitch(args[n + 1]);
                        if (!nextSwitch.Status)
                        {
                            sw.Value = args[n + 1];
                            n++;
                        }
                    }
                    if (sw.Name == "a")
                    {
                        // For -a, the raw text after the switch in the process command line
                        // becomes the value, keeping the original quoting. The search steps past
                        // the program path and each earlier argument in turn, so the same text in
                        // them is not taken for the switch.
                        int position = Environment.GetCommandLineArgs()[0].Length;
                        for (int k = 0; k <= switchIndex && position != -1; k++)
                        {
                            position = Environment.CommandLine.IndexOf(args[k], (k == 0) ? position : position + args[k - 1].Length);
                        }
                        if (position != -1)
                        {
                            // Everything after the -a token, including its leading space, becomes
                            // the value. For example, "app.exe -a /q /r" yields " /q /r", even
                            // though "/q" alone would have been read as a switch.
                            sw.Value = Environment.CommandLine.Substring(position + args[switchIndex].Length);
                        }
                    }
                    if (!SaveSwitch(sw))
                    {
                        cmdLineStatus = false;
                    }
                    // Tokens after -a are never parsed as switches for this program.
                    if (sw.Name == "a")
                    {
                        break;
                    }
                }
                else
                {
                    cmdLineStatus = false;
                    ErrorMessage = "Incorrect switch: " + args[n];
                    break;
                }
            }
            return cmdLineStatus;
        }

        /// <summary>
        /// Names are case-sensitive, so "-S" is reported as unknown.
        /// </summary>
        private bool SaveSwitch(SSwitch sw)
        {
            switch (sw.Name)
            {
                case "z":
                    IsoFile = sw.Value; break;
                case "f":
                    ExtractFolder = sw.Value; break;
                case "l":
                    LogFile = sw.Value; break;
                case "a":
                    SetupOptions = sw.Value; break;
                case "s":
                    Silent = true; break;
                case "x":
                    ExtractOnly = true; break;
                case "h":
                    ShowHelp = true; break;
                default:
                    ErrorMessage = "Unknown switch: " + sw.Name;
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The "--" prefix is tested before "-" so the name keeps no dash. A lone "-" gives an
        /// empty name, which SaveSwitch rejects. Any token starting with "/" counts as a switch, so
        /// it cannot serve as a value.
        /// </summary>
        private SSwitch ParseSwitch(string p)
        {
            SSwitch ss = new SSwitch();
            ss.Name = "";
            ss.Value = "";
            ss.Status = true;
            if (p.StartsWith("--"))
            {
                ss.Name = p.Substring(2);
            }
            else if (p.StartsWith("-"))
            {
                ss.Name = p.Substring(1);
            }
            else if (p.StartsWith("/"))
            {
                ss.Name = p.Substring(1);
            }
            else
            {
                ss.Status = false;
            }
            return ss;
        }

    }
}
