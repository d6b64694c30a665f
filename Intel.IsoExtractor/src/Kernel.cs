/*
 * Holds state shared across the program: the parsed command line, the configuration, the opened
 * archive, and the exit codes that Main combines into the process return value.
 */
namespace Intel.IsoExtractor
{
    public static class Kernel
    {
        public static CmdLine CmdLine;
        public static Config Config;
        public static Archive Archive;

        /// <summary>
        /// A nonzero setup.exe exit code of 3 is returned as 1003, which keeps it apart from the 0
        /// to 5 codes below.
        /// </summary>
        public static int SetupReturnCodeOffset = 1000; 
        public static int SetupReturnCode = 0; 

        public static ExitCodes ApplicationExitCode; 

        public enum ExitCodes 
            { 
                Success                = 0, 
                IncorrectCommandLine   = 1,
                ArchiveIsCorrupted     = 2,
                ErrorDuringExtraction  = 3,
                UserCancelExtraction   = 4,
                SetupWasNotFound       = 5
            }
    }
}
