namespace Intel.SoftwareManager.Core.DataProvider
{
    /// <summary>
    /// A plug-in handed in by the library's caller, and whether the logic may use it.
    /// </summary>
    public class DataProvider
    {
        private bool _isActive;
        private IDataProviderPlugin _dataProviderPlugin;

        public DataProvider(IDataProviderPlugin dataProviderPlugin, bool isActive)
        {
            _dataProviderPlugin = dataProviderPlugin;
            _isActive = isActive;
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        public IDataProviderPlugin DataProviderPlugin
        {
            get { return _dataProviderPlugin; }
        }
    }
}
