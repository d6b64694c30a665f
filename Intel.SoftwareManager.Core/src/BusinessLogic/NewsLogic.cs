/*
 * Counts news messages and changes their read and new flags, keeping the in-memory list from
 * DataManager.DefaultDataManager and the ProductNews rows of the local store in step. Each setter
 * changes the NewsMsg first, finds its row by data provider name and news id, copies the flag
 * there and saves. The batch methods save once per call, and only when a row changed. IsNewNews
 * treats a message as new for popups only when IsNew and ShowPopupNotification are both set.
 */
using System;
using Intel.SoftwareManager.Core.Data;
using Intel.SoftwareManager.Core.LocalStore;

namespace Intel.SoftwareManager.Core.BusinessLogic
{
    public class NewsLogic
    {
        /// <summary>
        /// Counts messages that IsNewNews accepts; read state does not matter.
        /// </summary>
        public static int GetNewNewsCount()
        {
            int newsCount= 0;
            foreach (NewsMsg newsMsg in DataManager.DefaultDataManager.ListNewsMsg)
            {
                if (IsNewNews(newsMsg))
                {
                    newsCount++;
                }
            }
            return newsCount;
        }

        private static bool IsNewNews(NewsMsg newsMsg)
        {
            return newsMsg.IsNew && newsMsg.ShowPopupNotification;
        }

        /// <summary>
        /// Counts unread messages whatever their new state.
        /// </summary>
        public static int GetUnreadNewsCount()
        {
            int newsNum = 0;
            foreach (NewsMsg newsMsg in DataManager.DefaultDataManager.ListNewsMsg)
            {
                if (!newsMsg.IsRead)
                {
                    newsNum++;
                }
            }
            return newsNum;
        }

        /// <summary>
        /// Returns false with no change when the message is already in the requested state. Marking
        /// a message read also clears IsNew, and both is_read and is_new are written. When the row
        /// is missing, the in-memory change stands but nothing is saved.
        /// </summary>
        public static bool SetReadStatus(NewsMsg newsMsg, bool isReaded)
        {
            if (newsMsg.IsRead == isReaded)
            {
                return false;
            }

            newsMsg.IsRead = isReaded;

            // update IsNew status - if more then one data provider new news messages - then update not new after opening any of it
            if (isReaded)
            {
                newsMsg.IsNew = false;
            }

            LocalStore.DataSetLocalStore.ProductNewsRow productNewsRow = LocalStoreDataManager.Default.DataSetLocalStore.ProductNews.FindBydata_providernews_id(newsMsg.DataProviderName, newsMsg.Id);
            if (productNewsRow != null)
            {
                productNewsRow.is_read = newsMsg.IsRead;
                productNewsRow.is_new = newsMsg.IsNew;
                LocalStoreDataManager.Default.SaveLocalStore();
            }

            return true;
        }

        /// <summary>
        /// Clears both flags on each new message, but only is_new is persisted.
        /// </summary>
        public static void SetNotNewStatusToAllNews()
        {
            bool dbChanged = false;
            foreach (NewsMsg news in DataManager.DefaultDataManager.ListNewsMsg)
            {
                if (news.IsNew)
                {
                    news.IsNew = false;
                    news.ShowPopupNotification = false;
                    LocalStore.DataSetLocalStore.ProductNewsRow productNewsRow = LocalStoreDataManager.Default.DataSetLocalStore.ProductNews.FindBydata_providernews_id(news.DataProviderName, news.Id);
                    if (productNewsRow != null)
                    {
                        productNewsRow.is_new = false;
                        dbChanged = true;
                    }
                }
            }
            if (dbChanged)
            {
                LocalStoreDataManager.Default.SaveLocalStore();
            }
        }

        /// <summary>
        /// Stamps today's date on popup-eligible messages without clearing their flags.
        /// </summary>
        public static void SetShowDateToAllNewsForWhichWeShowPopupNotification()
        {
            bool dbChanged = false;
            foreach (NewsMsg newsMsg in DataManager.DefaultDataManager.ListNewsMsg)
            {
                if (IsNewNews(newsMsg))
                {
                    newsMsg.ShowPopupNotificationDate = DateTime.Now.Date;
                    LocalStore.DataSetLocalStore.ProductNewsRow productNewsRow = LocalStoreDataManager.Default.DataSetLocalStore.ProductNews.FindBydata_providernews_id(newsMsg.DataProviderName, newsMsg.Id);
                    if (productNewsRow != null)
                    {
                        productNewsRow.show_popup_date = newsMsg.ShowPopupNotificationDate;
                        dbChanged = true;
                    }
                }
            }
            if (dbChanged)
            {
                LocalStoreDataManager.Default.SaveLocalStore();
            }
        }

    }
}
