/*
 * Shows the configured ISO file and extract folder, lets the user change the folder, and on
 * Extract checks the folder and free space before starting Kernel.Archive.Extract. From that point
 * _extracting is true and the input controls are locked, and closing the window only requests a
 * cancel. The Archive events then drive the progress line, the Cancel button, the user's answers
 * and the end state. The finished handler clears the busy state first and then, on success or
 * cancel, sets DialogResult; on an error the window stays open for another try.
 */
using System;
using System.Windows.Forms;

namespace Intel.IsoExtractor
{
    /// <summary>
    /// The interactive window. It closes with OK only after a successful extraction, so that
    /// Program then launches setup.exe. Archive raises its events on other threads, and each
    /// handler moves its work onto the window's own thread.
    /// </summary>
    public partial class MainFormSimple : Form
    {
        /// <summary>
        /// True from the Extract click until the finished handler runs; read by FormClosing and the
        /// progress handler, all on the window's thread.
        /// </summary>
        private bool _extracting;

        public MainFormSimple()
        {
            InitializeComponent();
            _extracting = false;

            labelIsoFile.Text = Kernel.Config.IsoFile;
            textBoxExtractFolder.Text = Kernel.Config.ExtractFolder;
            // The stored choice is shown first and only a change made by the user is stored.
            checkBoxRemoveExtractedFiles.Checked = Kernel.Config.RemoveExtractedFile;
            checkBoxRemoveExtractedFiles.CheckedChanged += new EventHandler(checkBoxRemoveExtractedFiles_CheckedChanged);

            Kernel.Archive.OnExtractingProgress += new Archive.ExtractingProgress(Archive_OnExtractingProgress);
            Kernel.Archive.OnExtractingFinished += new Archive.ExtractingFinished(Archive_OnExtractingFinished);
            Kernel.Archive.OnDisableCancel += new Archive.DisableCancel(Archive_OnDisableCancel);
            Kernel.Archive.OnAskUser += new Archive.AskUser(Archive_OnAskUser);
        }

        private void checkBoxRemoveExtractedFiles_CheckedChanged(object sender, EventArgs e)
        {
            Kernel.Config.RemoveExtractedFile = checkBoxRemoveExtractedFiles.Checked;
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            // The dialog opens at the folder now typed; if the dialog is dismissed, the text box
            // is left as it was.
            folderBrowserDialog.SelectedPath = textBoxExtractFolder.Text;
            if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
            {
                textBoxExtractFolder.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void buttonExtract_Click(object sender, EventArgs e)
        {
            string folder = textBoxExtractFolder.Text;

            // The folder is passed by ref because validation may rewrite it, e.g. "x/ new/ dir "
            // becomes "x\new\dir", and it creates the folder; empty, wildcard or file paths are
            // refused with an ErrorCode.
            if (!Kernel.Archive.ValidateExtractFolder(ref folder))
            {
                ShowError(Kernel.Archive.GetErrorMessageByCode(Kernel.Archive.ErrorCode));
                return;
            }

            if (!Kernel.Archive.CheckForRequiredDiskSpace(folder))
            {
                ShowError(Kernel.Archive.ErrorMessage);
                return;
            }

            // The rewritten path is shown and stored, so the config holds the form that was
            // checked.
            textBoxExtractFolder.Text = folder;
            Kernel.Config.ExtractFolder = folder;
            // A new try starts clean; a failed earlier try has set ErrorDuringExtraction.
            Kernel.ApplicationExitCode = Kernel.ExitCodes.Success;
            // Locks the controls and sets _extracting before Extract, so that no event from the
            // worker finds the window idle.
            SetExtracting(true);
            // Returns without waiting for the work; the result arrives later through
            // OnExtractingFinished.
            Kernel.Archive.Extract(folder, Kernel.Config.IsoFile, false);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Goes through FormClosing, so during extraction this becomes a cancel request.
            Close();
        }

        /// <summary>
        /// During extraction closing only asks the extractor to cancel. Before it, the window
        /// closes as a user cancel; after a failed extraction its exit code is kept.
        /// </summary>
        private void MainFormSimple_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_extracting)
            {
                // The window stays open until the worker reports its end, and that report closes
                // it.
                e.Cancel = true;
                Kernel.Archive.RequestCancel();
                return;
            }

            if (DialogResult != DialogResult.OK && Kernel.ApplicationExitCode == Kernel.ExitCodes.Success)
            {
                Kernel.ApplicationExitCode = Kernel.ExitCodes.UserCancelExtraction;
            }
        }

        private void SetExtracting(bool extracting)
        {
            _extracting = extracting;
            textBoxExtractFolder.Enabled = !extracting;
            buttonBrowse.Enabled = !extracting;
            buttonExtract.Enabled = !extracting;
            // Cancel stays usable in both states; only OnDisableCancel turns it off.
            buttonCancel.Enabled = true;
            progressBarExtract.Value = 0;
            labelFileName.Text = "";
            labelTimeLeft.Text = "";
        }

        private void ShowError(string message)
        {
            Log.LogError(message);
            MessageBox.Show(this, message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        void Archive_OnExtractingProgress(ArchiveExtractor.ProgressData data)
        {
            // BeginInvoke queues the update without blocking the worker thread.
            BeginInvoke((MethodInvoker)delegate
            {
                // Reports are asynchronous, so a late one may come after the end.
                if (!_extracting) return;
                // Clamped to the bar's 0 to 100 range, e.g. 103.7 gives 100 and -1 gives 0.
                progressBarExtract.Value = Math.Max(0, Math.Min(100, (int)data.Percent));
                labelFileName.Text = (data.IsRollBack ? "Removing: " : "Extracting: ") + data.FileName;
                labelTimeLeft.Text = data.IsRollBack ? "" : "Time left: " + data.Estimation;
            });
        }

        void Archive_OnExtractingFinished(ArchiveExtractor.ExtractingFinishStatus status, string errorMessage)
        {
            BeginInvoke((MethodInvoker)delegate
            {
                // Clearing _extracting first lets the close started by setting DialogResult pass
                // FormClosing instead of becoming a cancel request.
                SetExtracting(false);
                switch (status)
                {
                    case ArchiveExtractor.ExtractingFinishStatus.Success:
                        DialogResult = DialogResult.OK;
                        break;
                    // DialogResult is not set, so the window stays open with its controls enabled
                    // for another try.
                    case ArchiveExtractor.ExtractingFinishStatus.Error:
                        ShowError(errorMessage);
                        break;
                    // Any other status, such as Cancel, closes the window; FormClosing then sets
                    // UserCancelExtraction only if the exit code is still Success.
                    default:
                        DialogResult = DialogResult.Cancel;
                        break;
                }
            });
        }

        void Archive_OnDisableCancel()
        {
            // Invoke waits, so the worker goes on only after the button is off.
            Invoke((MethodInvoker)delegate { buttonCancel.Enabled = false; });
        }

        bool Archive_OnAskUser(ArchiveExtractor.AskUserType type, object param)
        {
            // Invoke blocks the worker until the user answers, and the bool goes back to the
            // extractor: true means retry after cleanup, or agree to cancel.
            return (bool)Invoke(new Func<bool>(delegate
            {
                if (type == ArchiveExtractor.AskUserType.CleanUpDisk)
                {
                    // param is the byte count to free, e.g. 1572864 is shown as "1.50 MB".
                    string message = string.Format("There is not enough free disk space. Free {0} and click Retry, or click Cancel to stop the extraction.",
                                                   Tools.ConvertBytesToGMKstring(Convert.ToDouble(param)));
                    return MessageBox.Show(this, message, Application.ProductName, MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) == DialogResult.Retry;
                }
                return MessageBox.Show(this, "Do you want to cancel the extraction?", Application.ProductName,
                                       MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
            }));
        }
    }
}
