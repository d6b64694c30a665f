/*
 * Holds a news item with its publish date and a removed flag, on top of the shared message state.
 * InitCalculatedFields marks every item as new, unread, due for a popup and not removed. The
 * comparer orders items newest first and uses titles to break ties.
 */
using System;

namespace Intel.SoftwareManager.Core.Data
{
    public class NewsMsg : MsgBase
    {
        private DateTime _publishedDate;
        private bool _isRemoved;

        public NewsMsg()
        {
            _publishedDate = DateTime.MinValue;
            _isRemoved = false;
        }

        public DateTime PublishedDate
        {
            get { return _publishedDate; }
            set { _publishedDate = value; }
        }

        public bool IsRemoved
        {
            get { return _isRemoved; }
            set { _isRemoved = value; }
        }

        public void InitCalculatedFields()
        {
            ShowPopupNotification = true;
            IsNew = true;
            IsRead = false;
            _isRemoved = false;
            ShowPopupNotificationDate = DateTime.MinValue;
        }

        public static int CompareNewsMsgListByPublishedDate(NewsMsg x, NewsMsg y)
        {
            if (x.PublishedDate != y.PublishedDate)
            {
                // The arguments are swapped so that later dates come first. Full timestamps are
                // compared, including the time of day.
                return y.PublishedDate.CompareTo(x.PublishedDate);
            }

            return x.Title.ToLower().CompareTo(y.Title.ToLower());
        }
    }
}
