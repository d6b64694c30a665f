/*
 * Runs the extraction tool. It parses and checks the command line, opens the log, loads the
 * configuration and then applies command-line settings, and verifies the ISO archive. A verified
 * archive is extracted either silently or through a modal form, and after success setup.exe from
 * the extraction folder is launched and awaited. Each stage records its outcome in
 * Kernel.ApplicationExitCode, and setup.exe's exit code replaces the return value only when the
 * tool itself succeeded. The log is opened before the first stage that writes to it and is closed
 * just before Main returns.
 */
using System;
using System.Windows.Forms;

namespace Intel.IsoExtractor
{
    internal static class Program
    {
        /// <summary>
        /// Windows Forms message boxes and dialogs shown from this thread need a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            Kernel.CmdLine = new CmdLine(args);
            // A bad command line and a help request both return before the log is opened, so
            // neither is logged.
            if (!Kernel.CmdLine.IsCmdLineCorrect)
            { 
                MessageBox.Show(Kernel.CmdLine.ErrorMessage, Application.ProductName,
                                                             MessageBoxButtons.OK,
                                                             MessageBoxIcon.Error);
                return (int)Kernel.ExitCodes.IncorrectCommandLine; 
            }

            if (Kernel.CmdLine.ShowHelp) 
            { 
                Kernel.CmdLine.ShowCmdLineHelp();
                return (int)Kernel.ExitCodes.Success;
            }

            Kernel.ApplicationExitCode = Kernel.ExitCodes.Success;

            // With no log file given, the log goes to IsoExtractor.log in the temp folder.
            string logFileName = Kernel.CmdLine.LogFile == "" ? System.IO.Path.GetTempPath() + @"\IsoExtractor.log" 
                                                              : Kernel.CmdLine.LogFile;

            Log.Open(logFileName);
            
            Log.LogMessage(" "); 
            Log.LogMessage(" ===>>> Start " + Application.ProductName + " " + Application.ProductVersion);
            Log.LogMessage("Started from: " + Application.ExecutablePath);
            Log.LogMessage("Command Line: " + Environment.CommandLine);
            
            Kernel.Config = new Config();
            
            // The order matters: the command-line pass runs after the base load, and the merged
            // result is then written to the log.
            Kernel.Config.LoadConfiguration();
            Kernel.Config.LoadConfigurationFromCmdLine(Kernel.CmdLine);
            Kernel.Config.PrintConfigurationToLog();
            
            Kernel.Archive = new Archive();
            
            // If verification fails, the archive's error code is turned into text that is logged
            // and shown. The exit code becomes ArchiveIsCorrupted whichever check failed, and no
            // extraction or setup follows.
            if(Kernel.Archive.OpenAndVerifyArchive(Kernel.Config.IsoFile)==false)
            {
                string errMsg=Kernel.Archive.GetErrorMessageByCode(Kernel.Archive.ErrorCode);
                
                Log.LogError(errMsg);
                
                MessageBox.Show(errMsg,
                                Application.ProductName,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                
                Log.LogWarning("Stop Extracting");
                    
                Kernel.ApplicationExitCode = Kernel.ExitCodes.ArchiveIsCorrupted;
            }
            else
            { 
                // Set only by a successful silent extraction or by the form closing with OK. For
                // any other form result, setup is skipped and this method leaves the exit code as
                // it is.
                bool runSetup = false;

                if (Kernel.Config.Silent) 
                {
                    Log.LogMessage(" === Start Silent Extracting ===");
                    if (SilentExtracting()) 
                    { 
                        runSetup = true; 
                    } 
                    else 
                    {
                        Kernel.ApplicationExitCode = Kernel.ExitCodes.ErrorDuringExtraction;
                    }
                }
                else 
                {
                    Log.LogMessage(" === Start Interactive Simple GUI Extracting ===");
                 
                    // These calls must come before the first window is created.
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                 
                    MainFormSimple mainform = new MainFormSimple();
                    if (mainform.ShowDialog() == DialogResult.OK) 
                    {
                        runSetup = true;
                    }
                }
                
                if (runSetup) 
                { 
                    LaunchSetupExe();
                }
            }

            Log.LogMessage("Finish");

            int returnCode = (int)Kernel.ApplicationExitCode;

            // If the tool succeeded and setup.exe exits with 3, Main returns 1000 + 3 = 1003. If
            // the tool had already failed, for example with SetupWasNotFound, Main returns 5 and
            // any setup code is ignored.
            if ((Kernel.ApplicationExitCode == Kernel.ExitCodes.Success) && (Kernel.SetupReturnCode != 0))
            {
                Log.LogWarning("Return Code is overwrited by Setup.exe return code. [ret code] = 1000 + [setup.exe ret code]");
                returnCode = Kernel.SetupReturnCodeOffset + Kernel.SetupReturnCode;
                Log.LogWarning(String.Format("Return Code: {0}", returnCode));
            }
            else
            {
                Log.LogWarning(String.Format("Return Code: {0} ({1})", (int)Kernel.ApplicationExitCode, Kernel.ApplicationExitCode));
            }

            Log.LogMessage(" ===>>> Close " + Application.ProductName + " " + Application.ProductVersion);
            // Closing the log flushes it before the process ends.
            Log.Close();

            return returnCode;
        }

        /// <summary>
        /// Runs setup.exe from the extraction folder with the configured options, blocks until it
        /// exits and stores its exit code in Kernel.SetupReturnCode. ExtractOnly skips the launch
        /// and leaves the exit code unchanged. A missing file, or any exception while launching or
        /// waiting, sets SetupWasNotFound.
        /// </summary>
        static private void LaunchSetupExe()
        {
            Log.LogMessage(" === Launch Setup.exe ===");
            
            if (Kernel.Config.ExtractOnly) 
            {
                Log.LogWarning("Launching Setup.exe is skipped");
                
                return; 
            }
            
            // setup.exe is also run with the extraction folder as its working directory, so
            // relative paths it uses resolve there.
            string pathToSetup = Kernel.Config.ExtractFolder + @"\setup.exe";
            Log.LogMessage("  Setup.exe    : " + pathToSetup);
            Log.LogMessage("  Command line : " + Kernel.Config.SetupOptions);
            Log.LogMessage("  Working Dir  : " + Kernel.Config.ExtractFolder);
 
            if (!(System.IO.File.Exists(pathToSetup))) 
            {
                Kernel.ApplicationExitCode = Kernel.ExitCodes.SetupWasNotFound;
                
                return;
            }
            
            try 
            {
                System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo();
                processStartInfo.FileName = pathToSetup;
                processStartInfo.Arguments = Kernel.Config.SetupOptions;
                processStartInfo.WorkingDirectory = Kernel.Config.ExtractFolder;
                // If setup.exe can't be started, the system shows its own error dialog.
                processStartInfo.ErrorDialog = true;
                
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                
                process.StartInfo = processStartInfo;
                process.Start();
                
                Log.LogMessage("Setup.exe was launched");
                // Waiting keeps the tool alive until setup finishes, so its exit code can be
                // returned and the extracted files stay in place while setup uses them.
                process.WaitForExit();
                Kernel.SetupReturnCode = process.ExitCode;
                process.Dispose();
 
                // Extracted files are removed only after setup has run and exited. They are kept
                // when setup is skipped or not found.
                if (Kernel.Config.RemoveExtractedFile)
                {
                    Kernel.Archive.RemoveExtractedFile();
                }
            }

            catch (Exception e) 
            {
                Log.LogError("Exception" + Tools.GetExceptionMessage(e));
                Kernel.ApplicationExitCode = Kernel.ExitCodes.SetupWasNotFound;
            }
        }
        
        /// <summary>
        /// ValidateExtractFolder may replace the configured folder, through the ref argument, with
        /// the path actually used. That path is then checked for enough disk space and extracted
        /// to. If either check fails, the reason is logged and false is returned.
        /// </summary>
        static bool SilentExtracting() 
        {   
            string fullPath=Kernel.Config.ExtractFolder;

            if(Kernel.Archive.ValidateExtractFolder(ref fullPath) == false)
            {
                Log.LogError(Kernel.Archive.GetErrorMessageByCode(Kernel.Archive.ErrorCode));
                
                return false;
            }
            
            if(Kernel.Archive.CheckForRequiredDiskSpace(fullPath) == false)
            {
                // Unlike the folder check above, this one logs the archive's message text directly
                // rather than looking it up by error code.
                Log.LogError(Kernel.Archive.ErrorMessage);
                return false;
            }
            
            Log.LogMessage(" Extract Folder: " + fullPath);
            
            // The configured folder is updated so that LaunchSetupExe looks for setup.exe in the
            // folder that was actually used.
            Kernel.Config.ExtractFolder=fullPath;
            Kernel.Archive.Extract(Kernel.Config.ExtractFolder,Kernel.Config.IsoFile,true);
            
            return true;
        }
    }
}
