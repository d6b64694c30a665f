using System;
using System.Data;
using System.IO;
using Intel.IsoExtractor;

namespace Intel.SoftwareManager.Core.LocalStore
{
    /// <summary>
    /// Keeps the read, new and popup-date state of the messages across runs, as the DataSet's XML
    /// with its schema in the user's local application data folder.
    /// </summary>
    public class LocalStoreDataManager
    {
        private static LocalStoreDataManager _default;

        private string _fileName;
        private DataSetLocalStore _dataSetLocalStore;

        /// <summary>
        /// Made, and its file loaded, when first used.
        /// </summary>
        public static LocalStoreDataManager Default
        {
            get
            {
                if (_default == null)
                {
                    _default = new LocalStoreDataManager();
                }
                return _default;
            }
        }

        /// <summary>
        /// Loads the store file if there is one; a file that can not be read is logged and the
        /// store starts empty.
        /// </summary>
        public LocalStoreDataManager()
        {
            _fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Intel", "SoftwareManager", "LocalStore.xml");
            _dataSetLocalStore = new DataSetLocalStore();
            try
            {
                if (File.Exists(_fileName))
                {
                    _dataSetLocalStore.ReadXml(_fileName);
                }
            }
            catch (Exception ex)
            {
                Log.LogError("Can not load local store " + _fileName + ": " + Tools.GetExceptionMessage(ex));
                _dataSetLocalStore = new DataSetLocalStore();
            }
        }

        public DataSetLocalStore DataSetLocalStore
        {
            get { return _dataSetLocalStore; }
        }

        public void SaveLocalStore()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
                _dataSetLocalStore.WriteXml(_fileName, XmlWriteMode.WriteSchema);
            }
            catch (Exception ex)
            {
                Log.LogError("Can not save local store " + _fileName + ": " + Tools.GetExceptionMessage(ex));
            }
        }
    }
}
