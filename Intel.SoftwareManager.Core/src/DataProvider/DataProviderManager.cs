using System.Collections.Generic;

namespace Intel.SoftwareManager.Core.DataProvider
{
    /// <summary>
    /// The data providers the logic classes ask. The library's caller adds them.
    /// </summary>
    public class DataProviderManager
    {
        private List<DataProvider> _dataProviderList;

        public DataProviderManager()
        {
            _dataProviderList = new List<DataProvider>(0);
        }

        public List<DataProvider> DataProviderList
        {
            get { return _dataProviderList; }
        }
    }
}
