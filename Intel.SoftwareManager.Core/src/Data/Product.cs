/*
 * Plain data holder that identifies a product by provider name, id, name and version; every field
 * starts as an empty string rather than null.
 */
namespace Intel.SoftwareManager.Core.Data
{
    public class Product
    {
        /// <summary>
        /// Marker text for a property that has no value. It differs from the empty strings the
        /// constructor assigns.
        /// </summary>
        public const string UndefinedProperty = "NONE";

        private string _dataProviderName;
        private string _id;
        private string _productName;
        private string _productVersion;

        public Product()
        {
            _dataProviderName = "";
            _id = "";
            _productName = "";
            _productVersion = "";
        }

        public string DataProviderName
        {
            get { return _dataProviderName; }
            set { _dataProviderName = value; }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        public string ProductVersion
        {
            get { return _productVersion; }
            set { _productVersion = value; }
        }
    }
}
