/*
 * Counts update downloads and changes their status flags, reading either the in-memory download
 * list held by DataManager.DefaultDataManager or the Downloads table of the local store dataset.
 * The counting methods only read. Each status setter changes the in-memory UpdateMsg first, then
 * looks up the matching Downloads row by data provider name and update id, copies the flag there
 * and saves the local store, at most once per call and only when a row was changed. Validation of
 * a downloaded file is handed to the plugin of the matching active data provider. IsNewUpdates
 * treats an update as new for popups only when IsNew and ShowPopupNotification are both set, and
 * both the counting and the show-date methods use it.
 */
using System;
using Intel.SoftwareManager.Core.Data;
using Intel.SoftwareManager.Core.LocalStore;
using Intel.IsoExtractor;

namespace Intel.SoftwareManager.Core.BusinessLogic
{
    public class DownloadsLogic
    {
        /// <summary>
        /// Counts in-memory downloads whose mode is Downloading or InDownloadQueue, so queued items
        /// count as well as active ones; an empty list gives 0.
        /// </summary>
        public static int GetNumberOfUpdatesInDownloadingState()
        {
            // As download number is small lets go over DB to be sure L
            int downloadNum = 0;
            foreach (Download download in DataManager.DefaultDataManager.ListDownload)
            {
                if (download.DownloadAndInstallMode == Download.EDownloadAndInstallMode.Downloading
                    || download.DownloadAndInstallMode == Download.EDownloadAndInstallMode.InDownloadQueue)
                {
                    downloadNum++;
                }
            }
            return downloadNum;
        }

        /// <summary>
        /// Counts rows of the local store Downloads table whose stored mode is PausedByApp or
        /// Downloading. It reads the dataset rather than the in-memory list that
        /// GetNumberOfUpdatesInDownloadingState uses.
        /// </summary>
        public static int GetNumberOfDownloadsForResumingInLocalStore()
        {
            // As download number is small lets go over DB to be sure L
            int downloadNum = 0;
            for (int i = 0 ; i < LocalStoreDataManager.Default.DataSetLocalStore.Downloads.Count; i++)
            {
                // The stored column is an integer and is cast straight to the enum, so the numeric
                // values of EDownloadAndInstallMode must match what was written to the store.
                Download.EDownloadAndInstallMode dlMode = (Download.EDownloadAndInstallMode)LocalStoreDataManager.Default.DataSetLocalStore.Downloads[i].download_and_install_mode;
                if (dlMode == Download.EDownloadAndInstallMode.PausedByApp
                    || dlMode == Download.EDownloadAndInstallMode.Downloading)
                {
                    downloadNum++;
                }
            }
            return downloadNum;
        }

        /// <summary>
        /// Counts local store rows with is_new set; SetReadStatus and SetNotNewStatusToAllDownloads
        /// are the methods here that clear that column.
        /// </summary>
        public static int GetNumberOfNewDownloadsInLocalStore()
        {
            // As download number is small lets go over DB to be sure L
            int downloadNum = 0;
            for (int i = 0; i < LocalStoreDataManager.Default.DataSetLocalStore.Downloads.Count; i++)
            {
                if (LocalStoreDataManager.Default.DataSetLocalStore.Downloads[i].is_new)
                {
                    downloadNum++;
                }
            }
            return downloadNum;
        }

        /// <summary>
        /// Searches linearly on the pair of data provider name and update id and returns the first
        /// match's title. When nothing matches it returns a single space, so callers always get a
        /// non-empty string.
        /// </summary>
        public static string GetUpdateTitle(string dataProviderName, string updateId)
        {
            foreach (Download download in DataManager.DefaultDataManager.ListDownload)
            {
                if (download.UpdateMsg.DataProviderName == dataProviderName
                    && download.UpdateMsg.Id == updateId)
                {
                    return download.UpdateMsg.Title;
                }
            }
            return " ";// should not happen
        }

        /// <summary>
        /// Counts the updates that IsNewUpdates accepts. productName ends up as the title of the
        /// last such update in list order, so with exactly one new update it names that update, and
        /// with none it stays empty.
        /// </summary>
        public static int GetNewUpdatesCount(out string productName) // out product name is used in case of only 1 new update occured
        {
            productName = "";
            int updatesNum = 0;
            foreach (Download download in DataManager.DefaultDataManager.ListDownload)
            {
                if (IsNewUpdates(download.UpdateMsg))
                {
                    updatesNum++;
                    productName = download.UpdateMsg.Title; // sets only in case of new update
                }
            }
            return updatesNum;
        }

        private static bool IsNewUpdates(UpdateMsg updateMsg)
        {
            return updateMsg.IsNew && updateMsg.ShowPopupNotification;
        }

        /// <summary>
        /// Unlike GetNewUpdatesCount, this filters on product id and on DownloadAndInstallMode New
        /// instead of IsNew. It also clears ShowPopupNotification on each match, so a second call
        /// for the same product returns 0 until the flag is set again. productName holds the last
        /// match's title.
        /// </summary>
        public static int GetNewUpdatesCountByProduct(string productGuid, out string productName)
        {
            productName = "";
            int updatesNum = 0;
            foreach (Download download in DataManager.DefaultDataManager.ListDownload)
            {
                if (download.UpdateMsg.ProductId == productGuid
                    && download.UpdateMsg.ShowPopupNotification
                    && download.DownloadAndInstallMode == Download.EDownloadAndInstallMode.New)
                {
                    productName = download.UpdateMsg.Title;
                    updatesNum++;
                    download.UpdateMsg.ShowPopupNotification = false;
                }
            }
            return updatesNum;
        }

        /// <summary>
        /// Counts every in-memory update whose IsRead is false, whatever its IsNew flag or mode.
        /// </summary>
        public static int GetUnreadUpdatesCount()
        {
            int updatesNum = 0;
            foreach (Download download in DataManager.DefaultDataManager.ListDownload)
            {
                if (! download.UpdateMsg.IsRead)
                {
                    updatesNum++;
                }
            }
            return updatesNum;
        }

        // set read or unread status for update
        // return false in case update status is already in the state asked
        public static bool SetReadStatus(UpdateMsg updateMsg, bool isReaded)
        {
            if (updateMsg.IsRead == isReaded)
            {
                return false;
            }
            
            updateMsg.IsRead = isReaded;
            // update IsNew status - if more then one data provider new update messages - then update not new after opening any of it
            if (isReaded)
            {
                // Marking an update unread leaves IsNew unchanged, so this method never makes an
                // update new again.
                updateMsg.IsNew = false;
            }

            // Rows are keyed by data provider name plus update id. If no row exists, the in-memory
            // change still stands and true is returned, but nothing is saved.
            LocalStore.DataSetLocalStore.DownloadsRow downloadsRow = LocalStoreDataManager.Default.DataSetLocalStore.Downloads.FindBydata_providerupdate_id(updateMsg.DataProviderName, updateMsg.Id);
            if (downloadsRow != null)
            {
                downloadsRow.is_read = updateMsg.IsRead;
                downloadsRow.is_new = updateMsg.IsNew;
                // The whole local store is saved on every successful change, unlike the batch
                // methods below, which save once per call.
                LocalStoreDataManager.Default.SaveLocalStore();
            }
            
            return true;
        }

        /// <summary>
        /// Uses the first active provider whose plugin name equals dataProviderName and returns
        /// that plugin's verdict and error message. When no active provider matches, it returns
        /// true with an empty error message and the file is not checked.
        /// </summary>
        public static bool ValidateDownloadedUpdate(string dataProviderName, string fileName, string checksum, out string errorMessage)
        {
            errorMessage = "";
            foreach (DataProvider.DataProvider dataProvider in Core.DataProviderManager.DataProviderList)
            {
                if (dataProvider.IsActive && dataProvider.DataProviderPlugin.Name == dataProviderName)
                {
                    return dataProvider.DataProviderPlugin.ValidateDownloadedUpdate(fileName, checksum, out errorMessage);
                }
            }
            return true;
        }

        /// <summary>
        /// Clears IsNew and ShowPopupNotification on every new in-memory update, but only is_new is
        /// written to the row; no popup column is persisted here.
        /// </summary>
        public static void SetNotNewStatusToAllDownloads()
        {
            bool dbChanged = false;
            foreach (Download download in DataManager.DefaultDataManager.ListDownload)
            {
                if (download.UpdateMsg.IsNew)
                {
                    download.UpdateMsg.IsNew = false;
                    download.UpdateMsg.ShowPopupNotification = false;
                    LocalStore.DataSetLocalStore.DownloadsRow downloadsRow = LocalStoreDataManager.Default.DataSetLocalStore.Downloads.FindBydata_providerupdate_id(download.UpdateMsg.DataProviderName, download.UpdateMsg.Id);
                    if (downloadsRow != null)
                    {
                        downloadsRow.is_new = false;
                        dbChanged = true;
                    }
                }
            }
            // dbChanged guards the save, so a call that changed no row does not rewrite the store.
            if (dbChanged)
            {
                LocalStoreDataManager.Default.SaveLocalStore();
            }
        }

        /// <summary>
        /// Stamps today's date on each update that IsNewUpdates accepts, both in memory and in the
        /// row's show_popup_date; DateTime.Now.Date drops the time part. It leaves IsNew and
        /// ShowPopupNotification set.
        /// </summary>
        public static void SetShowDateToAllUpdatesForWhichWeShowPopupNotification()
        {
            bool dbChanged = false;
            foreach (Download download in DataManager.DefaultDataManager.ListDownload)
            {
                if (IsNewUpdates(download.UpdateMsg))
                {
                    download.UpdateMsg.ShowPopupNotificationDate = DateTime.Now.Date;
                    LocalStore.DataSetLocalStore.DownloadsRow downloadsRow = LocalStoreDataManager.Default.DataSetLocalStore.Downloads.FindBydata_providerupdate_id(download.UpdateMsg.DataProviderName, download.UpdateMsg.Id);
                    if (downloadsRow != null)
                    {
                        downloadsRow.show_popup_date = download.UpdateMsg.ShowPopupNotificationDate;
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
