/*
 * Tests the library's jobs through Core and the local store: licence calls routed to plug-ins,
 * checksum checks, counts of updates, news and licences, and the read, new and popup-date state.
 * Each test adds messages, calls the logic, then asserts on the in-memory messages and on store
 * rows read back after a reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Intel.SoftwareManager.Core.BusinessLogic;
using Intel.SoftwareManager.Core.Data;
using Intel.SoftwareManager.Core.DataProvider;
using Intel.SoftwareManager.Core.LocalStore;
using Xunit;

namespace Intel.SoftwareManager.Core.Tests
{
    /// <summary>
    /// One test a job of the core library, with the IRC stand-in registered.
    /// </summary>
    public class CoreJobTests : CoreTestBase
    {
        [Fact]
        public void ActivationGoesToTheActiveProviderOfTheLicence()
        {
            RecordingPlugin inactiveIrc = new RecordingPlugin("IRC");
            RecordingPlugin other = new RecordingPlugin("OTHER");
            // Inserting at index 0 puts this inactive IRC plug-in ahead of every other provider in
            // the list, while the active OTHER goes at the end.
            Core.DataProviderManager.DataProviderList.Insert(0, new DataProvider.DataProvider(inactiveIrc, false));
            Core.DataProviderManager.DataProviderList.Add(new DataProvider.DataProvider(other, true));
            ProductActivation activation = new ProductActivation();
            LicenseMsg otherLicence = new LicenseMsg { DataProviderName = "OTHER", Id = "L7" };

            // A null licence returns false rather than throwing.
            Assert.False(activation.AddLicense(null));
            Assert.False(activation.RefreshLicense(new LicenseMsg { DataProviderName = "IRC", Id = "L1" }));
            // The IRC licence gets false and the inactive plug-in records no call, so an inactive
            // provider is not asked even when it comes first.
            Assert.Empty(inactiveIrc.Calls);
            Assert.True(activation.AddLicense(otherLicence));
            Assert.True(activation.RefreshLicense(otherLicence));
            Assert.True(activation.RemoveLicense(otherLicence));
            // Each call reaches OTHER's plug-in with the licence id, in the order made.
            Assert.Equal(new[] { "Add L7", "Refresh L7", "Remove L7" }, other.Calls);
            Assert.False(activation.RemoveLicense(new LicenseMsg { DataProviderName = "NONE", Id = "L1" }));
        }

        [Fact]
        public void DownloadedUpdateIsCheckedByItsProvider()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "hello");
            string error;

            // The IRC provider accepts the matching checksum and leaves the error empty.
            Assert.True(DownloadsLogic.ValidateDownloadedUpdate("IRC", file, "5d41402abc4b2a76b9719d911017c592", out error));
            Assert.Equal("", error);
            Assert.False(DownloadsLogic.ValidateDownloadedUpdate("IRC", file, "00", out error));
            // With a wrong checksum the error names, in upper case, the hex digits the first call
            // accepted, so it reports the file's actual checksum.
            Assert.Contains("5D41402ABC4B2A76B9719D911017C592", error);
            // A missing file fails with a non-empty error instead of throwing.
            Assert.False(DownloadsLogic.ValidateDownloadedUpdate("IRC", file + ".missing", "00", out error));
            Assert.NotEqual("", error);
            // With no provider of that name the update passes even with a wrong checksum.
            Assert.True(DownloadsLogic.ValidateDownloadedUpdate("NONE", file, "00", out error));
        }

        [Fact]
        public void UpdatesAreCountedAndNamed()
        {
            // Four updates, one in each download mode, with u3 and u4 under product P2.
            AddDownload("u1", Download.EDownloadAndInstallMode.New);
            AddDownload("u2", Download.EDownloadAndInstallMode.Downloading);
            AddDownload("u3", Download.EDownloadAndInstallMode.InDownloadQueue, "P2");
            AddDownload("u4", Download.EDownloadAndInstallMode.PausedByApp, "P2").UpdateMsg.IsRead = true;
            // Clears is_new on the fourth stored row only; the in-memory messages are untouched,
            // which is why the store count below is 3 while the in-memory count starts at 4.
            Store.Downloads[3].is_new = false;
            string name;

            // Two of the four updates count as being in the downloading state.
            Assert.Equal(2, DownloadsLogic.GetNumberOfUpdatesInDownloadingState());
            // All four count as new although u4's stored row is not new, so this count reads the
            // messages, not the store.
            Assert.Equal(4, DownloadsLogic.GetNewUpdatesCount(out name));
            Assert.Equal("Update u4", name);
            Assert.Equal(1, DownloadsLogic.GetNewUpdatesCountByProduct("P1", out name));
            Assert.Equal("Update u1", name);
            // The second call returns 0, so counting by product clears the new state of what it
            // counted; the overall count then drops from 4 to 3.
            Assert.Equal(0, DownloadsLogic.GetNewUpdatesCountByProduct("P1", out name));
            Assert.Equal(3, DownloadsLogic.GetNewUpdatesCount(out name));
            Assert.Equal(3, DownloadsLogic.GetUnreadUpdatesCount());
            Assert.Equal("Update u2", DownloadsLogic.GetUpdateTitle("IRC", "u2"));
            // An unknown provider gives a single space, not an empty string.
            Assert.Equal(" ", DownloadsLogic.GetUpdateTitle("OTHER", "u2"));
            Assert.Equal(2, DownloadsLogic.GetNumberOfDownloadsForResumingInLocalStore());
            // Three store rows are new: the per-product call changed only the in-memory u1, and
            // only the fourth row was cleared by hand.
            Assert.Equal(3, DownloadsLogic.GetNumberOfNewDownloadsInLocalStore());
        }

        [Fact]
        public void UpdateStateIsSavedInTheStore()
        {
            UpdateMsg u1 = AddDownload("u1", Download.EDownloadAndInstallMode.New).UpdateMsg;
            AddDownload("u2", Download.EDownloadAndInstallMode.New);

            // The first call changes the state and returns true; repeating it returns false
            // because nothing changes.
            Assert.True(DownloadsLogic.SetReadStatus(u1, true));
            Assert.False(DownloadsLogic.SetReadStatus(u1, true));
            // Only the unread u2 gets today's date; the read u1 keeps DateTime.MinValue, as the
            // reloaded rows show.
            DownloadsLogic.SetShowDateToAllUpdatesForWhichWeShowPopupNotification();
            // Clears the new state both in memory and in the store.
            DownloadsLogic.SetNotNewStatusToAllDownloads();

            Assert.False(u1.IsNew);
            DataSetLocalStore.DownloadsDataTable rows = Reloaded().Downloads;
            Assert.True(rows.FindBydata_providerupdate_id("IRC", "u1").is_read);
            Assert.False(rows.FindBydata_providerupdate_id("IRC", "u1").is_new);
            Assert.Equal(DateTime.MinValue, rows.FindBydata_providerupdate_id("IRC", "u1").show_popup_date);
            Assert.Equal(DateTime.Now.Date, rows.FindBydata_providerupdate_id("IRC", "u2").show_popup_date);
            Assert.False(rows.FindBydata_providerupdate_id("IRC", "u2").is_new);
            Assert.Equal(0, DownloadsLogic.GetNumberOfNewDownloadsInLocalStore());
        }

        [Fact]
        public void NewsIsCountedAndItsStateSaved()
        {
            NewsMsg n1 = AddNews("n1", new DateTime(2026, 1, 1));
            AddNews("n2", new DateTime(2026, 2, 1));

            Assert.Equal(2, NewsLogic.GetNewNewsCount());
            Assert.True(NewsLogic.SetReadStatus(n1, true));
            Assert.Equal(1, NewsLogic.GetUnreadNewsCount());
            // Reading n1 also removes it from the new count, so for news read implies not new;
            // licences behave otherwise.
            Assert.Equal(1, NewsLogic.GetNewNewsCount());
            // As with updates, only the unread n2 receives today's popup date, and n1 keeps
            // DateTime.MinValue.
            NewsLogic.SetShowDateToAllNewsForWhichWeShowPopupNotification();
            NewsLogic.SetNotNewStatusToAllNews();

            Assert.Equal(0, NewsLogic.GetNewNewsCount());
            DataSetLocalStore.ProductNewsDataTable rows = Reloaded().ProductNews;
            Assert.True(rows.FindBydata_providernews_id("IRC", "n1").is_read);
            Assert.Equal(DateTime.MinValue, rows.FindBydata_providernews_id("IRC", "n1").show_popup_date);
            Assert.False(rows.FindBydata_providernews_id("IRC", "n2").is_read);
            Assert.False(rows.FindBydata_providernews_id("IRC", "n2").is_new);
            Assert.Equal(DateTime.Now.Date, rows.FindBydata_providernews_id("IRC", "n2").show_popup_date);
        }

        [Fact]
        public void LicencesAreCountedAndTheirStateSaved()
        {
            // A subscription in warning three days out, a valid one 300 days out, and an
            // evaluation licence whose status is NotPresent.
            LicenseMsg warning = AddLicense("l1", LicenseMsg.ELicenseType.SubscriptionExpiration, LicenseMsg.ELicenseExpirationStatus.Warning, 3);
            AddLicense("l2", LicenseMsg.ELicenseType.SubscriptionExpiration, LicenseMsg.ELicenseExpirationStatus.Ok, 300);
            AddLicense("l3", LicenseMsg.ELicenseType.EvaluationExpiration, LicenseMsg.ELicenseExpirationStatus.NotPresent, 0);

            // Only the warning licence counts as a new subscription; the valid one does not.
            Assert.Equal(1, LicensesLogic.GetNewLicensesCount(LicenseMsg.ELicenseType.SubscriptionExpiration));
            Assert.Equal(1, LicensesLogic.GetUnreadLicensesCount());
            Assert.True(LicensesLogic.SetReadStatus(warning, true));
            // Marking a licence read leaves it new, unlike news.
            Assert.True(warning.IsNew);
            Assert.Equal(0, LicensesLogic.GetUnreadLicensesCount());
            Assert.Equal(2, LicensesLogic.GetNumberOfNewLicensesInLocalStore());
            LicensesLogic.SetNotNewStatusToAllLicenses();

            Assert.Equal(0, LicensesLogic.GetNewLicensesCount(LicenseMsg.ELicenseType.SubscriptionExpiration));
            Assert.True(Reloaded().Licenses.FindBydata_providerlicense_id("IRC", "l1").is_read);
            Assert.Equal(0, LicensesLogic.GetNumberOfNewLicensesInLocalStore());
        }

        [Fact]
        public void LicenceExpiryPopupShowsTheNearestGroupOnce()
        {
            // l2 expires a day before l1 and is a LicenseExpiration; l3 is an expired evaluation
            // licence.
            AddLicense("l1", LicenseMsg.ELicenseType.SubscriptionExpiration, LicenseMsg.ELicenseExpirationStatus.Warning, 3);
            LicenseMsg nearest = AddLicense("l2", LicenseMsg.ELicenseType.LicenseExpiration, LicenseMsg.ELicenseExpirationStatus.Warning, 2);
            nearest.ProductVersion = "2.0";
            AddLicense("l3", LicenseMsg.ELicenseType.EvaluationExpiration, LicenseMsg.ELicenseExpirationStatus.Expired, -4);

            LicensesLogic.SLicensePopupNotification popup = LicensesLogic.GetNewLicenseDataForPopupNotification();

            Assert.Equal(1, popup.SubscriptionLicensesCount);
            Assert.Equal(LicenseMsg.ELicenseExpirationStatus.Warning, popup.SubscriptionLicenseExpirationStatus);
            // The subscription slot holds the nearest group, here the LicenseExpiration licence
            // two days out rather than the subscription three days out, so that slot takes both
            // types.
            Assert.Equal(LicenseMsg.ELicenseType.LicenseExpiration, popup.SubscriptionLicenseType);
            Assert.Equal("Licence l2", popup.SubscriptionProductName);
            Assert.Equal("2.0", popup.SubscriptionProductVersion);
            Assert.Equal(DateTime.Now.Date.AddDays(2), popup.SubscriptionLicenseExpirationEndDate);
            Assert.Equal(1, popup.EvaluationLicensesCount);
            Assert.Equal("Licence l3", popup.EvaluationProductName);

            // The three setters act on the licences of the given type that were marked for the
            // popup, here l2 alone.
            LicensesLogic.SetShowDateToAllLicensesForWhichWeShowPopupNotification(LicenseMsg.ELicenseType.LicenseExpiration);
            LicensesLogic.SetReadStatusToAllLicensesForWhichWeShowPopupNotification(LicenseMsg.ELicenseType.LicenseExpiration);
            LicensesLogic.SetNotNewStatusToAllLicensesForWhichWeShowPopupNotification(LicenseMsg.ELicenseType.LicenseExpiration);

            Assert.False(nearest.IsNew || nearest.MarkedForPopupNotification);
            DataSetLocalStore.LicensesRow row = Reloaded().Licenses.FindBydata_providerlicense_id("IRC", "l2");
            Assert.Equal(DateTime.Now.Date, row.show_popup_date);
            Assert.True(row.is_read);
            Assert.False(row.is_new);
            // l1 is untouched and still new, so the next popup shows its group of one.
            Assert.Equal(1, LicensesLogic.GetNewLicensesCount(LicenseMsg.ELicenseType.SubscriptionExpiration));
            Assert.Equal(1, LicensesLogic.GetNewLicenseDataForPopupNotification().SubscriptionLicensesCount);
        }

        [Fact]
        public void MessagesDescribeAndOrderThemselves()
        {
            LicenseMsg subscription = new LicenseMsg
            {
                Title = "b", LicenseType = LicenseMsg.ELicenseType.SubscriptionExpiration, LicenseExpirationStatus = LicenseMsg.ELicenseExpirationStatus.Warning,
                LicenseExpirationEndDate = DateTime.Now.Date.AddDays(3), LicenseFilesList = new List<string> { "a.lic", "", "b.lic" }
            };
            LicenseMsg undated = new LicenseMsg { Title = "C", LicenseType = LicenseMsg.ELicenseType.RetiredLicense };
            List<LicenseMsg> licences = new List<LicenseMsg> { subscription, undated };
            List<NewsMsg> news = new List<NewsMsg> { new NewsMsg { Title = "old", PublishedDate = new DateTime(2026, 1, 1) }, new NewsMsg { Title = "new", PublishedDate = new DateTime(2026, 6, 1) } };
            UpdateMsg update = new UpdateMsg { DownloadSize = 3 * 1024 * 1024 };
            update.InitCalculatedFields();

            Assert.Equal("The support subscription expires in 3 days, on " + DateTime.Now.Date.AddDays(3).ToString("dd MMMM yyyy") + ".", subscription.GetLicenseExpirationEndDateString());
            Assert.Equal("The license is retired.", undated.GetLicenseExpirationEndDateString());
            // Entries are joined with "; " and an empty entry is kept, which leaves a space
            // between two separators.
            Assert.Equal("a.lic; ; b.lic", subscription.GetLicenseFilesListString());
            licences.Sort(LicenseMsg.CompareLicenseMsgListByExpirationEndDate);
            Assert.Same(undated, licences[0]);
            news.Sort(NewsMsg.CompareNewsMsgListByPublishedDate);
            Assert.Equal("new", news[0].Title);
            // InitCalculatedFields leaves a fresh update new, unread and shown in a popup.
            Assert.True(update.IsNew && update.ShowPopupNotification && !update.IsRead);
            // 3 * 1024 * 1024 bytes gives 3.00, so a megabyte here is 1024 * 1024 bytes, shown
            // with two decimals.
            Assert.Equal("3.00 MB", update.DownloadSizeStr);
        }

        /// <summary>
        /// A caller's plug-in that accepts every licence call and records it.
        /// </summary>
        private class RecordingPlugin : IDataProviderPlugin
        {
            /// <summary>
            /// Each licence call appends its verb and the id, so a test can check which plug-in was
            /// asked and in what order.
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            public RecordingPlugin(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }

            public bool AddLicense(string licenseId) { Calls.Add("Add " + licenseId); return true; }

            public bool RefreshLicense(string licenseId) { Calls.Add("Refresh " + licenseId); return true; }

            public bool RemoveLicense(string licenseId) { Calls.Add("Remove " + licenseId); return true; }

            public bool ValidateDownloadedUpdate(string fileName, string checksum, out string errorMessage)
            {
                errorMessage = "";
                return true;
            }
        }
    }
}
