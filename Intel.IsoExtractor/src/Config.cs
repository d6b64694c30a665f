/*
 * Holds the run settings merged from the registry and the command line. Only the
 * remove-extracted-files flag is stored: LoadConfiguration reads it from a per-user registry value
 * and the property setter writes it back, logging registry exceptions rather than throwing.
 * LoadConfigurationFromCmdLine copies the non-empty strings and both flags from a parsed CmdLine,
 * and PrintConfigurationToLog logs the result.
 */
using Microsoft.Win32;
using System;

namespace Intel.IsoExtractor
{
    public class Config
    {
        /// <summary>
        /// Defaults to true. LoadConfiguration sets the field directly, so reading the value does
        /// not write it back.
        /// </summary>
        private bool _removeExtractedFile;

        public Config()
        {
            IsoFile = "";
            ExtractFolder = "";
            SetupOptions = "";
            Silent = false;
            ExtractOnly = false;
            _removeExtractedFile = true;
        }

        public string IsoFile { get; set; }
        public string ExtractFolder { get; set; }
        public string SetupOptions { get; set; }
        public bool Silent { get; set; }
        public bool ExtractOnly { get; set; }
        public bool RemoveExtractedFile
        {
            get
            {
                return _removeExtractedFile;
            }
            set
            {
                // The in-memory value changes first, so a failed registry write still affects this
                // run.
                _removeExtractedFile = value;
                try
                {
                    Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Intel Corporation\WebImage\Config", "RemoveExtractedFiles",
                        (_removeExtractedFile ? 1 : 0),
                        RegistryValueKind.DWord);
                }
                catch (Exception ex)
                {
                    Log.LogWarning("Exception: " + ex.Message);
                }
            }
        }

        public void PrintConfigurationToLog()
        {
            Log.LogMessage("Configuration: ");
            Log.LogMessage(string.Format(" Iso File: {0}", IsoFile));
            Log.LogMessage(string.Format(" Extract Folder: {0}", ExtractFolder));
            Log.LogMessage(string.Format(" Setup.exe options: {0}", SetupOptions));
            Log.LogMessage(string.Format(" Silent: {0}", Silent));
            Log.LogMessage(string.Format(" Extract Only: {0}", ExtractOnly));
            Log.LogMessage(string.Format(" Remove Extracted Files : {0}", RemoveExtractedFile));
        }

        public void LoadConfiguration()
        {
            try
            {

                // GetValue returns the default 1 when the key exists but the value does not, and
                // null when the key itself is missing, which leaves the constructor default.
                object removeExtractedFiles = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Intel Corporation\WebImage\Config", "RemoveExtractedFiles", 1);
                if (removeExtractedFiles != null)
                {
                    // Any stored number other than 1 turns removal off.
                    _removeExtractedFile = (int)removeExtractedFiles == 1;
                }
            }
            catch (Exception ex)
            {
                Log.LogWarning("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Empty strings mean "not given" and keep the current values. Silent and ExtractOnly are
        /// always overwritten, so they are false unless their switches appeared.
        /// </summary>
        public void LoadConfigurationFromCmdLine(CmdLine cmdLine)
        {
            if (cmdLine.IsoFile != "")
            {
                IsoFile = cmdLine.IsoFile;
            }
            if (cmdLine.ExtractFolder != "")
            {
                ExtractFolder = cmdLine.ExtractFolder;
            }
            if (cmdLine.SetupOptions != "")
            {
                SetupOptions = cmdLine.SetupOptions;
            }
            Silent = cmdLine.Silent;
            ExtractOnly = cmdLine.ExtractOnly;
        }
    }
}
