using System;
using Intel.SoftwareManager.Core;
using Intel.SoftwareManager.Core.Data;
using Intel.SoftwareManager.Core.DataProvider;
using Intel.SoftwareManager.Core.LocalStore;
using IrcDataProvider;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intel.SoftwareManager.Core.Tests
{
    /// <summary>
    /// Each test starts with the IRC stand-in as the one active provider, no messages and an
    /// empty store. The store's file lies under XDG_DATA_HOME, which the test command points at
    /// a temporary folder.
    /// </summary>
    public abstract class CoreTestBase
    {
        protected CoreTestBase()
        {
            Core.DataProviderManager = new DataProviderManager();
            Core.DataProviderManager.DataProviderList.Add(new DataProvider.DataProvider(new IrcDataProviderPlugin(), true));
            DataManager.DefaultDataManager = new DataManager();
            Store.Clear();
            LocalStoreDataManager.Default.SaveLocalStore();
        }

        protected static DataSetLocalStore Store
        {
            get { return LocalStoreDataManager.Default.DataSetLocalStore; }
        }

        /// <summary>
        /// The store as the next run loads it from its file.
        /// </summary>
        protected static DataSetLocalStore Reloaded()
        {
            return new LocalStoreDataManager().DataSetLocalStore;
        }

        protected static Download AddDownload(string id, Download.EDownloadAndInstallMode mode, string productId = "P1")
        {
            Download download = new Download { DownloadAndInstallMode = mode };
            download.UpdateMsg = new UpdateMsg { DataProviderName = "IRC", Id = id, ProductId = productId, Title = "Update " + id };
            download.UpdateMsg.InitCalculatedFields();
            DataManager.DefaultDataManager.ListDownload.Add(download);
            Store.Downloads.Rows.Add("IRC", id, false, true, DateTime.MinValue, (int)mode);
            return download;
        }

        protected static NewsMsg AddNews(string id, DateTime publishedDate)
        {
            NewsMsg news = new NewsMsg { DataProviderName = "IRC", Id = id, Title = "News " + id, PublishedDate = publishedDate };
            news.InitCalculatedFields();
            DataManager.DefaultDataManager.ListNewsMsg.Add(news);
            Store.ProductNews.Rows.Add("IRC", id, false, true, DateTime.MinValue);
            return news;
        }

        /// <summary>
        /// A licence whose end date is daysLeft days from today, with its calculated fields set.
        /// </summary>
        protected static LicenseMsg AddLicense(string id, LicenseMsg.ELicenseType type, LicenseMsg.ELicenseExpirationStatus status, int daysLeft, string supportType = "")
        {
            LicenseMsg license = new LicenseMsg
            {
                DataProviderName = "IRC", Id = id, Title = "Licence " + id, LicenseType = type, LicenseExpirationStatus = status,
                LicenseExpirationEndDate = DateTime.Now.Date.AddDays(daysLeft), LicenseSupportType = supportType
            };
            license.InitCalculatedFields();
            DataManager.DefaultDataManager.ListLicenseMsg.Add(license);
            Store.Licenses.Rows.Add("IRC", id, license.IsRead, license.IsNew, DateTime.MinValue, (int)status);
            return license;
        }
    }
}
