namespace Intel.SoftwareManager.Core.Data
{
    /// <summary>
    /// An update message together with where it stands in downloading and installing.
    /// </summary>
    public class Download
    {
        /// <summary>
        /// The local store keeps these numbers, so new values go last.
        /// </summary>
        public enum EDownloadAndInstallMode
        {
            New,
            InDownloadQueue,
            Downloading,
            PausedByApp,
        }

        private UpdateMsg _updateMsg;
        private EDownloadAndInstallMode _downloadAndInstallMode;

        public Download()
        {
            _updateMsg = new UpdateMsg();
            _downloadAndInstallMode = EDownloadAndInstallMode.New;
        }

        public UpdateMsg UpdateMsg
        {
            get { return _updateMsg; }
            set { _updateMsg = value; }
        }

        public EDownloadAndInstallMode DownloadAndInstallMode
        {
            get { return _downloadAndInstallMode; }
            set { _downloadAndInstallMode = value; }
        }
    }
}
