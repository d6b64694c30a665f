/*
 * Holds the news, download and licence lists in memory, with one shared instance by default; each
 * list starts empty, and readers get whatever list a setter last assigned.
 */
using System.Collections.Generic;
using Intel.SoftwareManager.Core.Data;

namespace Intel.SoftwareManager.Core.LocalStore
{
    /// <summary>
    /// The messages in memory that the logic classes read. The library's caller fills the lists.
    /// </summary>
    public class DataManager
    {
        /// <summary>
        /// A public static field, so any code can read or replace the shared instance, and every
        /// user of it reads the same lists.
        /// </summary>
        public static DataManager DefaultDataManager = new DataManager();

        private List<NewsMsg> _listNewsMsg;
        private List<Download> _listDownload;
        private List<LicenseMsg> _listLicenseMsg;

        public DataManager()
        {
            _listNewsMsg = new List<NewsMsg>(0);
            _listDownload = new List<Download>(0);
            _listLicenseMsg = new List<LicenseMsg>(0);
        }

        public List<NewsMsg> ListNewsMsg
        {
            get { return _listNewsMsg; }
            set { _listNewsMsg = value; }
        }

        public List<Download> ListDownload
        {
            get { return _listDownload; }
            set { _listDownload = value; }
        }

        public List<LicenseMsg> ListLicenseMsg
        {
            get { return _listLicenseMsg; }
            set { _listLicenseMsg = value; }
        }
    }
}
