namespace Intel.IsoExtractor
{
    partial class MainFormSimple
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelIsoFileCaption = new System.Windows.Forms.Label();
            this.labelIsoFile = new System.Windows.Forms.Label();
            this.labelExtractFolder = new System.Windows.Forms.Label();
            this.textBoxExtractFolder = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.checkBoxRemoveExtractedFiles = new System.Windows.Forms.CheckBox();
            this.progressBarExtract = new System.Windows.Forms.ProgressBar();
            this.labelFileName = new System.Windows.Forms.Label();
            this.labelTimeLeft = new System.Windows.Forms.Label();
            this.buttonExtract = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // labelIsoFileCaption
            // 
            this.labelIsoFileCaption.AutoSize = true;
            this.labelIsoFileCaption.Location = new System.Drawing.Point(12, 15);
            this.labelIsoFileCaption.Name = "labelIsoFileCaption";
            this.labelIsoFileCaption.Size = new System.Drawing.Size(50, 13);
            this.labelIsoFileCaption.TabIndex = 0;
            this.labelIsoFileCaption.Text = "ISO file:";
            // 
            // labelIsoFile
            // 
            this.labelIsoFile.AutoEllipsis = true;
            this.labelIsoFile.Location = new System.Drawing.Point(100, 15);
            this.labelIsoFile.Name = "labelIsoFile";
            this.labelIsoFile.Size = new System.Drawing.Size(372, 13);
            this.labelIsoFile.TabIndex = 1;
            // 
            // labelExtractFolder
            // 
            this.labelExtractFolder.AutoSize = true;
            this.labelExtractFolder.Location = new System.Drawing.Point(12, 45);
            this.labelExtractFolder.Name = "labelExtractFolder";
            this.labelExtractFolder.Size = new System.Drawing.Size(76, 13);
            this.labelExtractFolder.TabIndex = 2;
            this.labelExtractFolder.Text = "Extract folder:";
            // 
            // textBoxExtractFolder
            // 
            this.textBoxExtractFolder.Location = new System.Drawing.Point(100, 42);
            this.textBoxExtractFolder.Name = "textBoxExtractFolder";
            this.textBoxExtractFolder.Size = new System.Drawing.Size(291, 20);
            this.textBoxExtractFolder.TabIndex = 3;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(397, 40);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
            this.buttonBrowse.TabIndex = 4;
            this.buttonBrowse.Text = "Browse...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // checkBoxRemoveExtractedFiles
            // 
            this.checkBoxRemoveExtractedFiles.AutoSize = true;
            this.checkBoxRemoveExtractedFiles.Location = new System.Drawing.Point(100, 72);
            this.checkBoxRemoveExtractedFiles.Name = "checkBoxRemoveExtractedFiles";
            this.checkBoxRemoveExtractedFiles.Size = new System.Drawing.Size(262, 17);
            this.checkBoxRemoveExtractedFiles.TabIndex = 5;
            this.checkBoxRemoveExtractedFiles.Text = "Remove extracted files after installation";
            this.checkBoxRemoveExtractedFiles.UseVisualStyleBackColor = true;
            // 
            // progressBarExtract
            // 
            this.progressBarExtract.Location = new System.Drawing.Point(15, 102);
            this.progressBarExtract.Name = "progressBarExtract";
            this.progressBarExtract.Size = new System.Drawing.Size(457, 23);
            this.progressBarExtract.TabIndex = 6;
            // 
            // labelFileName
            // 
            this.labelFileName.AutoEllipsis = true;
            this.labelFileName.Location = new System.Drawing.Point(12, 133);
            this.labelFileName.Name = "labelFileName";
            this.labelFileName.Size = new System.Drawing.Size(340, 13);
            this.labelFileName.TabIndex = 7;
            // 
            // labelTimeLeft
            // 
            this.labelTimeLeft.Location = new System.Drawing.Point(358, 133);
            this.labelTimeLeft.Name = "labelTimeLeft";
            this.labelTimeLeft.Size = new System.Drawing.Size(114, 13);
            this.labelTimeLeft.TabIndex = 8;
            this.labelTimeLeft.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // buttonExtract
            // 
            this.buttonExtract.Location = new System.Drawing.Point(316, 160);
            this.buttonExtract.Name = "buttonExtract";
            this.buttonExtract.Size = new System.Drawing.Size(75, 23);
            this.buttonExtract.TabIndex = 9;
            this.buttonExtract.Text = "Extract";
            this.buttonExtract.UseVisualStyleBackColor = true;
            this.buttonExtract.Click += new System.EventHandler(this.buttonExtract_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(397, 160);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 10;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // MainFormSimple
            // 
            this.AcceptButton = this.buttonExtract;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 195);
            this.Controls.Add(this.labelIsoFileCaption);
            this.Controls.Add(this.labelIsoFile);
            this.Controls.Add(this.labelExtractFolder);
            this.Controls.Add(this.textBoxExtractFolder);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.checkBoxRemoveExtractedFiles);
            this.Controls.Add(this.progressBarExtract);
            this.Controls.Add(this.labelFileName);
            this.Controls.Add(this.labelTimeLeft);
            this.Controls.Add(this.buttonExtract);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainFormSimple";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ISO Extractor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFormSimple_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelIsoFileCaption;
        private System.Windows.Forms.Label labelIsoFile;
        private System.Windows.Forms.Label labelExtractFolder;
        private System.Windows.Forms.TextBox textBoxExtractFolder;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.CheckBox checkBoxRemoveExtractedFiles;
        private System.Windows.Forms.ProgressBar progressBarExtract;
        private System.Windows.Forms.Label labelFileName;
        private System.Windows.Forms.Label labelTimeLeft;
        private System.Windows.Forms.Button buttonExtract;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
    }
}
