// A short tour of the core library: registers the IRC stand-in, fills the messages and the local
// store with a few items, runs one call of each job and prints what comes back.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Intel.SoftwareManager.Core;
using Intel.SoftwareManager.Core.BusinessLogic;
using Intel.SoftwareManager.Core.Data;
using Intel.SoftwareManager.Core.DataProvider;
using Intel.SoftwareManager.Core.LocalStore;
using IrcDataProvider;

namespace Example
{
    internal static class Program
    {
        /// <summary>
        /// The messages go into the shared DataManager lists and matching rows go into the shared
        /// local store, and every later step calls the logic classes and prints what they return.
        /// </summary>
        static void Main()
        {
            // Registered as active through the second constructor argument; every message below
            // names its provider "IRC".
            Core.DataProviderManager.DataProviderList.Add(new DataProvider(new IrcDataProviderPlugin(), true));
            DataManager data = DataManager.DefaultDataManager;
            DataSetLocalStore store = LocalStoreDataManager.Default.DataSetLocalStore;

            foreach (string id in new[] { "u1", "u2" })
            {
                Download download = new Download();
                // 1572864 bytes is exactly 1.5 MB (1536 × 1024).
                download.UpdateMsg = new UpdateMsg { DataProviderName = "IRC", Id = id, ProductId = "P1", Title = "Update " + id, DownloadSize = 1572864 };
                download.UpdateMsg.InitCalculatedFields();
                // So u1 starts as New and u2 as Downloading; the store row keeps the mode as its
                // enum number.
                download.DownloadAndInstallMode = id == "u1" ? Download.EDownloadAndInstallMode.New : Download.EDownloadAndInstallMode.Downloading;
                data.ListDownload.Add(download);
                // The row gives provider and id, then false, true and DateTime.MinValue in the
                // table's column order, and last the mode cast to int.
                AddRow(store.Downloads, "IRC", id, false, true, DateTime.MinValue, (int)download.DownloadAndInstallMode);
            }
            foreach (string id in new[] { "n1", "n2" })
            {
                // n1 is dated the 1st and n2 the 5th of the same month, so the two news items
                // differ only by day when step 8 sorts them.
                NewsMsg news = new NewsMsg { DataProviderName = "IRC", Id = id, Title = "News " + id, PublishedDate = new DateTime(2026, 12, id == "n1" ? 1 : 5) };
                news.InitCalculatedFields();
                data.ListNewsMsg.Add(news);
                AddRow(store.ProductNews, "IRC", id, false, true, DateTime.MinValue);
            }
            // The three licences cover different statuses: l1 ends in three days with a warning,
            // l2 ended five days ago, and l3 has no end date, given as DateTime.MaxValue.
            AddLicense(data, store, "l1", LicenseMsg.ELicenseType.SubscriptionExpiration, LicenseMsg.ELicenseExpirationStatus.Warning, DateTime.Now.Date.AddDays(3));
            AddLicense(data, store, "l2", LicenseMsg.ELicenseType.EvaluationExpiration, LicenseMsg.ELicenseExpirationStatus.Expired, DateTime.Now.Date.AddDays(-5));
            AddLicense(data, store, "l3", LicenseMsg.ELicenseType.LicenseExpiration, LicenseMsg.ELicenseExpirationStatus.NotPresent, DateTime.MaxValue);
            // Read by index before step 8 sorts the list; it is l1 only when the list held nothing
            // before these additions.
            LicenseMsg l1 = data.ListLicenseMsg[0];

            Console.WriteLine("1. Licence activation");
            ProductActivation activation = new ProductActivation();
            // Arguments are evaluated left to right, so the null call runs first and the licence
            // is refreshed before it is removed.
            Console.WriteLine("   AddLicense(null): {0}, RefreshLicense(l1): {1}, RemoveLicense(l1): {2}", activation.AddLicense(null), activation.RefreshLicense(l1), activation.RemoveLicense(l1));

            Console.WriteLine("2. Downloaded-update check");
            string file = Path.Combine(Path.GetTempPath(), "example-update.bin");
            File.WriteAllText(file, "hello");
            string error;
            Console.WriteLine("   right checksum: {0}", DownloadsLogic.ValidateDownloadedUpdate("IRC", file, "5D41402ABC4B2A76B9719D911017C592", out error));
            // error is read after the call returns, since arguments are evaluated in order, so it
            // shows this call's message for the "00" checksum.
            Console.WriteLine("   wrong checksum: {0} ({1})", DownloadsLogic.ValidateDownloadedUpdate("IRC", file, "00", out error), error);

            Console.WriteLine("3. Update counts and titles");
            string name;
            Console.WriteLine("   downloading: {0}", DownloadsLogic.GetNumberOfUpdatesInDownloadingState());
            Console.WriteLine("   new: {0} (last: {1})", DownloadsLogic.GetNewUpdatesCount(out name), name);
            // name is read between the two calls, so it holds the title from the first call; the
            // second call's out value is never printed.
            Console.WriteLine("   new for P1: {0} ({1}), asked again: {2}", DownloadsLogic.GetNewUpdatesCountByProduct("P1", out name), name, DownloadsLogic.GetNewUpdatesCountByProduct("P1", out name));
            Console.WriteLine("   unread: {0}, title of u2: {1}", DownloadsLogic.GetUnreadUpdatesCount(), DownloadsLogic.GetUpdateTitle("IRC", "u2"));
            Console.WriteLine("   in store: to resume {0}, new {1}", DownloadsLogic.GetNumberOfDownloadsForResumingInLocalStore(), DownloadsLogic.GetNumberOfNewDownloadsInLocalStore());

            Console.WriteLine("4. Update state");
            DownloadsLogic.SetReadStatus(data.ListDownload[0].UpdateMsg, true);
            DownloadsLogic.SetShowDateToAllUpdatesForWhichWeShowPopupNotification();
            DownloadsLogic.SetNotNewStatusToAllDownloads();
            // A new LocalStoreDataManager is built rather than reusing Default, so the row comes
            // from that fresh instance; if it lacks the row, Find returns null and reading is_read
            // throws.
            DataSetLocalStore.DownloadsRow u1 = new LocalStoreDataManager().DataSetLocalStore.Downloads.FindBydata_providerupdate_id("IRC", "u1");
            Console.WriteLine("   u1 reloaded from the store: read {0}, new {1}", u1.is_read, u1.is_new);

            Console.WriteLine("5. News");
            Console.WriteLine("   new: {0}, unread: {1}", NewsLogic.GetNewNewsCount(), NewsLogic.GetUnreadNewsCount());
            NewsLogic.SetShowDateToAllNewsForWhichWeShowPopupNotification();
            NewsLogic.SetReadStatus(data.ListNewsMsg[0], true);
            NewsLogic.SetNotNewStatusToAllNews();
            DataSetLocalStore.ProductNewsRow n1 = new LocalStoreDataManager().DataSetLocalStore.ProductNews.FindBydata_providernews_id("IRC", "n1");
            Console.WriteLine("   n1 reloaded from the store: read {0}, new {1}, popup shown {2:d}", n1.is_read, n1.is_new, n1.show_popup_date);

            Console.WriteLine("6. Licences");
            Console.WriteLine("   new subscriptions: {0}, unread: {1}, new in store: {2}", LicensesLogic.GetNewLicensesCount(LicenseMsg.ELicenseType.SubscriptionExpiration),
                              LicensesLogic.GetUnreadLicensesCount(), LicensesLogic.GetNumberOfNewLicensesInLocalStore());
            Console.WriteLine("   SetReadStatus(l1): {0}", LicensesLogic.SetReadStatus(l1, true));

            Console.WriteLine("7. Licence-expiry popup");
            // Taken before the calls below change any flags, so it shows the licences as they
            // stood after step 6.
            LicensesLogic.SLicensePopupNotification popup = LicensesLogic.GetNewLicenseDataForPopupNotification();
            Console.WriteLine("   subscriptions: {0} {1} on {2:d}; evaluations: {3} {4} on {5:d}", popup.SubscriptionLicensesCount, popup.SubscriptionLicenseExpirationStatus, popup.SubscriptionLicenseExpirationEndDate,
                              popup.EvaluationLicensesCount, popup.EvaluationLicenseExpirationStatus, popup.EvaluationLicenseExpirationEndDate);
            // These three calls are limited to subscription licences, while the fourth clears the
            // new flag of all licences regardless of type.
            LicensesLogic.SetShowDateToAllLicensesForWhichWeShowPopupNotification(LicenseMsg.ELicenseType.SubscriptionExpiration);
            LicensesLogic.SetReadStatusToAllLicensesForWhichWeShowPopupNotification(LicenseMsg.ELicenseType.SubscriptionExpiration);
            LicensesLogic.SetNotNewStatusToAllLicensesForWhichWeShowPopupNotification(LicenseMsg.ELicenseType.SubscriptionExpiration);
            LicensesLogic.SetNotNewStatusToAllLicenses();
            Console.WriteLine("   after the popup: new subscriptions {0}, new evaluations {1}", LicensesLogic.GetNewLicensesCount(LicenseMsg.ELicenseType.SubscriptionExpiration),
                              LicensesLogic.GetNewLicensesCount(LicenseMsg.ELicenseType.EvaluationExpiration));

            Console.WriteLine("8. Messages");
            // List.Sort with a comparison is not stable, so entries that compare equal may come
            // out in any order.
            data.ListLicenseMsg.Sort(LicenseMsg.CompareLicenseMsgListByExpirationEndDate);
            data.ListNewsMsg.Sort(NewsMsg.CompareNewsMsgListByPublishedDate);
            foreach (LicenseMsg license in data.ListLicenseMsg)
            {
                Console.WriteLine("   {0}: {1} Files: {2}", license.Title, license.GetLicenseExpirationEndDateString(), license.GetLicenseFilesListString());
            }
            Console.WriteLine("   news, newest first: {0}, {1}", data.ListNewsMsg[0].Title, data.ListNewsMsg[1].Title);
            Console.WriteLine("   update size: {0}", data.ListDownload[0].UpdateMsg.DownloadSizeStr);
        }

        /// <summary>
        /// Each licence goes both into the DataManager list and, as a row, into the store's
        /// Licenses table.
        /// </summary>
        static void AddLicense(DataManager data, DataSetLocalStore store, string id, LicenseMsg.ELicenseType type, LicenseMsg.ELicenseExpirationStatus status, DateTime endDate)
        {
            LicenseMsg license = new LicenseMsg { DataProviderName = "IRC", Id = id, Title = "Licence " + id, LicenseType = type, LicenseExpirationStatus = status, LicenseExpirationEndDate = endDate };
            license.LicenseFilesList = new List<string> { id + ".lic", "NONE" };
            // Runs before AddRow because the row copies IsRead and IsNew from the message after
            // this call.
            license.InitCalculatedFields();
            data.ListLicenseMsg.Add(license);
            // The status is stored as its enum number, and the popup date starts at
            // DateTime.MinValue.
            AddRow(store.Licenses, "IRC", id, license.IsRead, license.IsNew, DateTime.MinValue, (int)status);
        }

        /// <summary>
        /// Adds a row unless the store, loaded from an earlier run, has it already.
        /// </summary>
        static void AddRow(DataTable table, params object[] values)
        {
            // Find with two values needs the table's primary key to be exactly two columns, here
            // matched to provider and id in that order; adding a row whose key is already present
            // would make Rows.Add throw.
            if (table.Rows.Find(new object[] { values[0], values[1] }) == null)
            {
                table.Rows.Add(values);
            }
        }
    }
}
