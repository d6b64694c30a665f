/*
 * Holds one available update: download URL, file name and checksum, each with an Online
 * counterpart, plus size, publish date, install and upgrade command lines, related updates and a
 * few permission flags, on top of the shared message state. The fields are filled in from outside
 * through the plain properties, and DownloadSizeStr is the only derived one. InitCalculatedFields
 * then marks the message new, unread and due for a popup, whatever its download data holds.
 */
using System;
using System.Collections.Generic;
using Intel.IsoExtractor;

namespace Intel.SoftwareManager.Core.Data
{
    public class UpdateMsg : MsgBase
    {
        /// <summary>
        /// Each download field has an Online counterpart; this class never chooses between the two.
        /// </summary>
        private string _downloadURL;
        private string _downloadURLOnline;
        private string _downloadFileName;
        private string _downloadFileNameOnline;
        /// <summary>
        /// Kept as a double and turned into text only through DownloadSizeStr; zero is the default.
        /// </summary>
        private double _downloadSize;
        private string _downloadChecksum;
        private string _downloadChecksumOnline;
        private DateTime _publishedDate;
        private string _additionalInfoURL;
        private string _commandLineInstallFullImage;
        private string _commandLineUpgradeGetDownloadList;
        private string _commandLineUpgradeFullImage;
        private string _licenseRenewURL;
        /// <summary>
        /// Starts as an empty list, and the setter stores the caller's list as is.
        /// </summary>
        private List<string> _relatedUpdatesList;
        private bool _allowToDownloadUpdate;
        /// <summary>
        /// Starts at 0; in this class nothing reads or changes it except its property.
        /// </summary>
        private int _hierarchyLevel;
        private bool _updateModeIsSupported;

        public UpdateMsg()
        {
            _downloadURL = "";
            _downloadURLOnline = "";
            _downloadFileName = "";
            _downloadFileNameOnline = "";
            _downloadSize = 0;
            _downloadChecksum = "";
            _downloadChecksumOnline = "";
            _publishedDate = DateTime.MinValue;
            _additionalInfoURL = "";
            _commandLineInstallFullImage = "";
            _commandLineUpgradeGetDownloadList = "";
            _commandLineUpgradeFullImage = "";
            _licenseRenewURL = "";
            _relatedUpdatesList = new List<string>(0);
            // Downloading starts allowed and update mode starts off, until they are changed
            // through their properties.
            _allowToDownloadUpdate = true;
            _hierarchyLevel = 0;
            _updateModeIsSupported = false;
        }

        public double DownloadSize
        {
            get { return _downloadSize; }
            set { _downloadSize = value; }
        }

        public string DownloadSizeStr
        {
            // Recomputed on every read from the current size, so it never lags behind
            // DownloadSize; the formatting is left to Tools.ConvertBytesToGMKstring.
            get { return Tools.ConvertBytesToGMKstring(_downloadSize); }
        }

        public string DownloadURL
        {
            get { return _downloadURL; }
            set { _downloadURL = value; }
        }

        public string DownloadURLOnline
        {
            get { return _downloadURLOnline; }
            set { _downloadURLOnline = value; }
        }

        public string DownloadFileName
        {
            get { return _downloadFileName; }
            set { _downloadFileName = value; }
        }

        public string DownloadFileNameOnline
        {
            get { return _downloadFileNameOnline; }
            set { _downloadFileNameOnline = value; }
        }

        public string DownloadChecksum
        {
            get { return _downloadChecksum; }
            set { _downloadChecksum = value; }
        }

        public string DownloadChecksumOnline
        {
            get { return _downloadChecksumOnline; }
            set { _downloadChecksumOnline = value; }
        }

        public DateTime PublishedDate
        {
            get { return _publishedDate; }
            set { _publishedDate = value; }
        }

        public string AdditionalInfoURL
        {
            get { return _additionalInfoURL; }
            set { _additionalInfoURL = value; }
        }

        public string CommandLineInstallFullImage
        {
            get { return _commandLineInstallFullImage; }
            set { _commandLineInstallFullImage = value; }
        }

        public string CommandLineUpgradeGetDownloadList
        {
            get { return _commandLineUpgradeGetDownloadList; }
            set { _commandLineUpgradeGetDownloadList = value; }
        }

        public string CommandLineUpgradeFullImage
        {
            get { return _commandLineUpgradeFullImage; }
            set { _commandLineUpgradeFullImage = value; }
        }

        public string LicenseRenewURL
        {
            get { return _licenseRenewURL; }
            set { _licenseRenewURL = value; }
        }

        public List<string> RelatedUpdatesList
        {
            get { return _relatedUpdatesList; }
            set { _relatedUpdatesList = value; }
        }

        public bool AllowToDownloadUpdate
        {
            get { return _allowToDownloadUpdate; }
            set { _allowToDownloadUpdate = value; }
        }

        public int HierarchyLevel
        {
            get { return _hierarchyLevel; }
            set { _hierarchyLevel = value; }
        }

        public bool UpdateModeIsSupported
        {
            get { return _updateModeIsSupported; }
            set { _updateModeIsSupported = value; }
        }

        /// <summary>
        /// Unlike LicenseMsg, no condition is checked: every update becomes new, unread and due for
        /// a popup, and its popup date is reset to DateTime.MinValue. Unlike NewsMsg, there is no
        /// removed flag to clear.
        /// </summary>
        public void InitCalculatedFields()
        {
            ShowPopupNotification = true;
            IsNew = true;
            IsRead = false;            
            ShowPopupNotificationDate = DateTime.MinValue;
        }
    }
}
