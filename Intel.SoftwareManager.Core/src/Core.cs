using System.Collections.Generic;
using System.Windows.Forms;
using Intel.SoftwareManager.Core.DataProvider;
using Intel.SoftwareManager.Core.Downloader;
using Intel.IsoExtractor;
using Intel.SoftwareManager.Core.LocalStore;

namespace Intel.SoftwareManager.Core
{
    /**
    @brief Core class
    */
    public class Core
    {
        /**
        @brief Indicates data provider manager. 

        This indicates data provider manager. 

        @param DataProviderManager - type: <a href="Managers_page.html#DataProviderManager">Managers</a>
        */
        public static DataProvider.DataProviderManager DataProviderManager = new DataProviderManager();
        
        /**
        @brief Indicates download and install manager.

        This indicates download and install manager.
        */
        public static DownloadAndInstallManager DownloadAndInstallManager = new DownloadAndInstallManager();

        /// <summary>
        /// NotificationFrequency lists all start with the same values, 3, 2, 1.
        /// </summary>
        public static OverallProgressManager OverallProgressManager = new OverallProgressManager();

        public static List<int> NotificationFrequencyOfSubscriptionExpiry = new List<int> { 3, 2, 1 };

        public static List<int> NotificationFrequencyOfSubscriptionTLLExpiry = new List<int> { 3, 2, 1 };

        public static List<int> NotificationFrequencyOfEvalExpiry = new List<int> { 3, 2, 1 };

        // Max number of downloads will not be changed without FB
        public static int MaxAllowedDownloadsNumber = 3;

        // Default Dowload folder
        public static string DefaultDownloadLocation = "";

        // Max number of history records
        public static int MaxHistoryRecordsNumber = 100;

        // is there any resume performed
        public static bool IsReturnFromPowerModesResume = false;
    }
    
}
