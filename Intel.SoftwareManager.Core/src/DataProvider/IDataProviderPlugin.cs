namespace Intel.SoftwareManager.Core.DataProvider
{
    /// <summary>
    /// A data provider plug-in: the client of the service that holds its licences and updates.
    /// </summary>
    public interface IDataProviderPlugin
    {
        /// <summary>
        /// Messages name their provider by this.
        /// </summary>
        string Name { get; }

        bool AddLicense(string licenseId);

        bool RefreshLicense(string licenseId);

        bool RemoveLicense(string licenseId);

        /// <summary>
        /// True when the downloaded file matches its checksum; otherwise errorMessage says why.
        /// </summary>
        bool ValidateDownloadedUpdate(string fileName, string checksum, out string errorMessage);
    }
}
