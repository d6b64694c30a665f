/*
 * Forwards license add, refresh and remove requests to the plugin of the first active data
 * provider whose name matches the license's provider, returning the plugin's result, or false when
 * no such provider is active.
 */
using Intel.SoftwareManager.Core.Data;

namespace Intel.SoftwareManager.Core.BusinessLogic
{
    public class ProductActivation
    {
        /// <summary>
        /// A null licenseMsg is accepted: the request then goes to the provider named "IRC" with an
        /// empty license id.
        /// </summary>
        public bool AddLicense(LicenseMsg licenseMsg)
        {
            string dataProviderName = licenseMsg != null ? licenseMsg.DataProviderName : "IRC"; // first need to start monitoring engine under elevated user account - only then activate licnese
            foreach (DataProvider.DataProvider dataProvider in Core.DataProviderManager.DataProviderList)
            {
                if (dataProvider.IsActive && dataProvider.DataProviderPlugin.Name == dataProviderName)
                {
                    return dataProvider.DataProviderPlugin.AddLicense(licenseMsg != null ? licenseMsg.Id : "");
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike AddLicense, this method does not handle a null licenseMsg.
        /// </summary>
        public bool RefreshLicense(LicenseMsg licenseMsg)
        {
            foreach (DataProvider.DataProvider dataProvider in Core.DataProviderManager.DataProviderList)
            {
                if (dataProvider.IsActive && dataProvider.DataProviderPlugin.Name == licenseMsg.DataProviderName)
                {
                    return dataProvider.DataProviderPlugin.RefreshLicense(licenseMsg.Id);
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same lookup as RefreshLicense; false also covers the case where the provider
        /// with the matching name is inactive.
        /// </summary>
        public bool RemoveLicense(LicenseMsg licenseMsg)
        {
            foreach (DataProvider.DataProvider dataProvider in Core.DataProviderManager.DataProviderList)
            {
                if (dataProvider.IsActive && dataProvider.DataProviderPlugin.Name == licenseMsg.DataProviderName)
                {
                    return dataProvider.DataProviderPlugin.RemoveLicense(licenseMsg.Id);
                }
            }
            return false;
        }
    }
}
