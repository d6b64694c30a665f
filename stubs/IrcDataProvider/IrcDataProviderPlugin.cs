// STAND-IN: the "IRC" data provider plug-in is the client of a licence server that can't be had
// here. This replacement always refuses licence activation, refresh and removal; it checks
// downloaded updates for real, by the MD5 of the file.
using System;
using System.IO;
using System.Security.Cryptography;
using Intel.SoftwareManager.Core.DataProvider;

namespace IrcDataProvider
{
    public class IrcDataProviderPlugin : IDataProviderPlugin
    {
        public string Name
        {
            get { return "IRC"; }
        }

        public bool AddLicense(string licenseId)
        {
            return false;
        }

        public bool RefreshLicense(string licenseId)
        {
            return false;
        }

        public bool RemoveLicense(string licenseId)
        {
            return false;
        }

        /// <summary>
        /// True when the file's MD5, as hex, equals checksum, case ignored.
        /// </summary>
        public bool ValidateDownloadedUpdate(string fileName, string checksum, out string errorMessage)
        {
            errorMessage = "";
            if (!File.Exists(fileName))
            {
                errorMessage = "Downloaded file not found: " + fileName;
                return false;
            }

            string fileChecksum;
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(fileName))
            {
                fileChecksum = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
            }

            if (!string.Equals(fileChecksum, checksum, StringComparison.OrdinalIgnoreCase))
            {
                errorMessage = "Checksum mismatch for " + fileName + ": expected " + checksum + ", got " + fileChecksum;
                return false;
            }
            return true;
        }
    }
}
