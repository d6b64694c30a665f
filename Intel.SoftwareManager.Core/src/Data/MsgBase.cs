/*
 * Pure state with no checks or derived values: each property reads and writes its own field, and
 * the constructor starts every string empty and every flag false, so a fresh message is neither
 * new nor read and asks for no popup until these are set.
 */
using System;

namespace Intel.SoftwareManager.Core.Data
{
    /// <summary>
    /// What licence, update and news messages share: who sent them, what they are about and the
    /// new, read and popup state that the logic classes count and flag.
    /// </summary>
    public class MsgBase
    {
        /// <summary>
        /// Together with the provider name this identifies a message; the example's store rows are
        /// keyed on the same pair.
        /// </summary>
        private string _id;
        private string _dataProviderName;
        private string _title;
        private string _productId;
        private bool _isNew;
        private bool _isRead;
        private bool _showPopupNotification;
        private DateTime _showPopupNotificationDate;

        public MsgBase()
        {
            _id = "";
            _dataProviderName = "";
            _title = "";
            _productId = "";
            _isNew = false;
            _isRead = false;
            _showPopupNotification = false;
            // MinValue means the popup was never shown.
            _showPopupNotificationDate = DateTime.MinValue;
        }

        /// <summary>
        /// Setters store any value as given, including null, so the empty-string defaults hold only
        /// until the first assignment.
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string DataProviderName
        {
            get { return _dataProviderName; }
            set { _dataProviderName = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string ProductId
        {
            get { return _productId; }
            set { _productId = value; }
        }

        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        public bool IsRead
        {
            get { return _isRead; }
            set { _isRead = value; }
        }

        /// <summary>
        /// This flag and the date below are set separately, so turning the flag on leaves the date
        /// at MinValue until it is set too.
        /// </summary>
        public bool ShowPopupNotification
        {
            get { return _showPopupNotification; }
            set { _showPopupNotification = value; }
        }

        public DateTime ShowPopupNotificationDate
        {
            get { return _showPopupNotificationDate; }
            set { _showPopupNotificationDate = value; }
        }
    }
}
