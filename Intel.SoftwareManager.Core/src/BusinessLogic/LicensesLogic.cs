/*
 * Counts license messages, changes their read and new flags, and builds the data for a license
 * expiration popup. Every status change follows one pattern: change the in-memory LicenseMsg, find
 * its Licenses row by data provider name and license id, copy the flag there, and save the local
 * store once per call when any row changed. GetNewLicenseDataForPopupNotification sets
 * MarkedForPopupNotification on the licenses it puts in the popup. The three
 * ...ForWhichWeShowPopupNotification methods act only on licenses of the given type that carry
 * that mark, so they must run after it. Of those three, only
 * SetNotNewStatusToAllLicensesForWhichWeShowPopupNotification clears the mark.
 */
using System;
using System.Linq;
using Intel.SoftwareManager.Core.Data;
using Intel.SoftwareManager.Core.LocalStore;
using Intel.IsoExtractor;

namespace Intel.SoftwareManager.Core.BusinessLogic
{
    public class LicensesLogic
    {
        /// <summary>
        /// Counts licenses of the given type that IsNewLicense accepts; read state is not
        /// considered.
        /// </summary>
        public static int GetNewLicensesCount(LicenseMsg.ELicenseType licenseType)
        {
            int licenseNum = 0;
            foreach (LicenseMsg licMsg in DataManager.DefaultDataManager.ListLicenseMsg)
            {
                if (licMsg.LicenseType == licenseType && IsNewLicense(licMsg))
                {
                    licenseNum++;
                }
            }
            return licenseNum;
        }

        /// <summary>
        /// A license counts as new for popups only when IsNew and ShowPopupNotification are both
        /// set.
        /// </summary>
        private static bool IsNewLicense(LicenseMsg licMsg)
        {
            return licMsg.IsNew && licMsg.ShowPopupNotification;
        }

        /// <summary>
        /// Counts unread licenses of every type.
        /// </summary>
        public static int GetUnreadLicensesCount()
        {
            int licenseNum = 0;
            foreach (LicenseMsg licenseMsg in DataManager.DefaultDataManager.ListLicenseMsg)
            {
                if (! licenseMsg.IsRead)
                {
                    licenseNum++;
                }
            }
            return licenseNum;
        }

        /// <summary>
        /// Returns false without changing anything when the license is already in the requested
        /// state. Unlike the update and news versions, marking a license read does not clear IsNew,
        /// and only is_read is written to the row.
        /// </summary>
        public static bool SetReadStatus(LicenseMsg licenseMsg, bool isReaded)
        {
            if (licenseMsg.IsRead == isReaded)
            {
                return false;
            }

            licenseMsg.IsRead = isReaded;

            // When the row is missing, the in-memory flag is still changed and true is returned,
            // but the store is not saved.
            LocalStore.DataSetLocalStore.LicensesRow licensesRow = LocalStoreDataManager.Default.DataSetLocalStore.Licenses.FindBydata_providerlicense_id(licenseMsg.DataProviderName, licenseMsg.Id);
            if (licensesRow != null)
            {
                licensesRow.is_read = licenseMsg.IsRead;
                LocalStoreDataManager.Default.SaveLocalStore();
            }

            return true;
        }

        /// <summary>
        /// Counts rows in the local store, not the in-memory list. The expiration status is
        /// compared as the stored integer against the enum's numeric value.
        /// </summary>
        public static int GetNumberOfNewLicensesInLocalStore()
        {
            // As license number is small lets go over DB to be sure L
            int licenseNum = 0;
            for (int i = 0; i < LocalStoreDataManager.Default.DataSetLocalStore.Licenses.Count; i++)
            {
                // Exclude NPE licenses. They are shown in Notifications
                if (LocalStoreDataManager.Default.DataSetLocalStore.Licenses[i].is_new && LocalStoreDataManager.Default.DataSetLocalStore.Licenses[i].license_expiration_status != (int)Intel.SoftwareManager.Core.Data.LicenseMsg.ELicenseExpirationStatus.NotPresent)
                {
                    licenseNum++;
                }
            }
            return licenseNum;
        }

        /// <summary>
        /// Clears IsNew and ShowPopupNotification on every new license of any type but persists
        /// only is_new. Marks set by the popup builder are left in place.
        /// </summary>
        public static void SetNotNewStatusToAllLicenses()
        {
            bool dbChanged = false;
            foreach (LicenseMsg license in DataManager.DefaultDataManager.ListLicenseMsg)
            {
                if (license.IsNew)
                {
                    license.IsNew = false;
                    license.ShowPopupNotification = false;
                    LocalStore.DataSetLocalStore.LicensesRow licensesRow = LocalStoreDataManager.Default.DataSetLocalStore.Licenses.FindBydata_providerlicense_id(license.DataProviderName, license.Id);
                    if (licensesRow != null)
                    {
                        licensesRow.is_new = false;
                        dbChanged = true;
                    }
                }
            }
            if (dbChanged)
            {
                LocalStoreDataManager.Default.SaveLocalStore();
            }
        }

        /// <summary>
        /// Result of GetNewLicenseDataForPopupNotification. The Subscription fields describe the
        /// chosen subscription and license-expiration licenses, and the Evaluation fields the
        /// chosen evaluation licenses. A count of 0 in a group means that group has nothing to
        /// show, and its other fields keep the defaults set at the start of the method.
        /// </summary>
        public struct SLicensePopupNotification
        {
            /// <summary>
            /// Warning, Expired12MAgo or Expired for the chosen tier; it stays Unknown when no
            /// subscription license is chosen.
            /// </summary>
            public LicenseMsg.ELicenseExpirationStatus SubscriptionLicenseExpirationStatus;
            public LicenseMsg.ELicenseType SubscriptionLicenseType;
            /// <summary>
            /// Title of the last chosen license in list order, not a list of all chosen titles.
            /// </summary>
            public string SubscriptionProductName;
            public string SubscriptionProductVersion;
            /// <summary>
            /// Earliest expiration date in the chosen tier. It is DateTime.MaxValue when nothing is
            /// chosen or when none of the tier's licenses has a real date.
            /// </summary>
            public DateTime SubscriptionLicenseExpirationEndDate;
            /// <summary>
            /// Number of chosen licenses that expire on the same calendar day as the earliest date,
            /// not the tier total.
            /// </summary>
            public int SubscriptionLicensesCount;
            /// <summary>
            /// Renew URL shared by all chosen licenses, or empty when their URLs differ.
            /// </summary>
            public string SubscriptionRenewUrl;
            /// <summary>
            /// Support type of the last chosen license, for example "TLL".
            /// </summary>
            public string SubscriptionLicensesSupportType;

            /// <summary>
            /// Only Warning or Expired is used here, because evaluation licenses have no 12-month
            /// tier.
            /// </summary>
            public LicenseMsg.ELicenseExpirationStatus EvaluationLicenseExpirationStatus;
            /// <summary>
            /// Title of the last chosen evaluation license in list order.
            /// </summary>
            public string EvaluationProductName;
            public DateTime EvaluationLicenseExpirationEndDate;
            /// <summary>
            /// Number of chosen evaluation licenses on the earliest expiration day.
            /// </summary>
            public int EvaluationLicensesCount;
            /// <summary>
            /// Renew URL shared by all chosen evaluation licenses, or empty when their URLs differ.
            /// </summary>
            public string EvaluationRenewUrl;
        }

        /// <summary>
        /// Makes up to three passes over the in-memory license list. The first decides whether a
        /// valid TLL license exists. The second counts new licenses per tier and keeps each tier's
        /// earliest real expiration date. The third runs only if a tier was chosen: it picks the
        /// licenses on that tier's earliest day, fills names and renew URLs from them and sets
        /// MarkedForPopupNotification on them. Licenses marked by an earlier call keep their mark
        /// even if they are not chosen again.
        /// </summary>
        public static SLicensePopupNotification GetNewLicenseDataForPopupNotification()
        {
            // First clear structure
            SLicensePopupNotification popupNotification;
            // A struct local declared without new must have every field assigned before it can be
            // returned, hence the full set of defaults; MaxValue dates and Unknown statuses mean
            // nothing was chosen.
            popupNotification.SubscriptionLicenseExpirationStatus = LicenseMsg.ELicenseExpirationStatus.Unknown;
            popupNotification.SubscriptionLicenseType = LicenseMsg.ELicenseType.IncorrectLicense;
            popupNotification.SubscriptionProductName = "";
            popupNotification.SubscriptionProductVersion = "";
            popupNotification.SubscriptionLicenseExpirationEndDate = DateTime.MaxValue;
            popupNotification.SubscriptionLicensesCount = 0;
            popupNotification.SubscriptionRenewUrl = "";
            popupNotification.SubscriptionLicensesSupportType = "";

            popupNotification.EvaluationLicenseExpirationStatus = LicenseMsg.ELicenseExpirationStatus.Unknown;
            popupNotification.EvaluationProductName = "";
            popupNotification.EvaluationLicenseExpirationEndDate = DateTime.MaxValue;
            popupNotification.EvaluationLicensesCount = 0;
            popupNotification.EvaluationRenewUrl = "";

            // Set when any license has support type "TLL" and status Ok. Every TLL license,
            // whatever its status, is then left out of both later passes.
            bool communityFeatureValidLicenseExist = false;

            // Do not care about readed or unreaded
            foreach (LicenseMsg licMsg in DataManager.DefaultDataManager.ListLicenseMsg)
            {
                // The loop stops at the first valid TLL license, because one is enough to set the
                // flag.
                if (licMsg.LicenseSupportType == "TLL" && licMsg.LicenseExpirationStatus == LicenseMsg.ELicenseExpirationStatus.Ok)
                {
                    // We have Premium Service license - skip Community Service licensess from popup notification
                    communityFeatureValidLicenseExist = true;
                    Log.LogMessage("Skip showing Popup notification for TLL (Comunity) licenses expiration due to availability valid TLL License.");
                    break;
                }
            }

            DateTime tempDate;

            // Each tier's earliest date starts at MaxValue. Licenses whose own date is MaxValue
            // are counted but never lower the minimum.
            DateTime subLicMinExpirationDate1m = DateTime.MaxValue;
            DateTime subLicMinExpirationDate12m = DateTime.MaxValue;
            DateTime subLicMinExpirationDateExpired = DateTime.MaxValue;
            DateTime evalMinExpirationDate1m = DateTime.MaxValue;
            DateTime evalMinExpirationDateExpired = DateTime.MaxValue;
            int subLic1mNum = 0;
            int subLic12mNum = 0;
            int subLicExpiredNum = 0;
            int evalLic1mNum = 0;
            int evalLicExpiredNum = 0;

            foreach (LicenseMsg licMsg in DataManager.DefaultDataManager.ListLicenseMsg)
            {
                if (licMsg.LicenseSupportType == "TLL" && communityFeatureValidLicenseExist)
                {
                    // Skip previous TLL licenses from popup notification
                    continue;
                }

                // Only licenses that IsNewLicense accepts take part; read state is ignored.
                if (!IsNewLicense(licMsg))
                {
                    continue;
                }

                tempDate = licMsg.LicenseExpirationEndDate;
                switch (licMsg.LicenseType)
                {
                    // SubscriptionExpiration and LicenseExpiration share the subscription tiers,
                    // and other expiration statuses are not counted. Example: Warning licenses
                    // dated day 10 and day 5 give subLic1mNum 2 and subLicMinExpirationDate1m day
                    // 5.
                    case LicenseMsg.ELicenseType.SubscriptionExpiration:
                    case LicenseMsg.ELicenseType.LicenseExpiration:
                        switch (licMsg.LicenseExpirationStatus)
                        {
                            case LicenseMsg.ELicenseExpirationStatus.Warning:
                                subLic1mNum++;
                                if (tempDate != DateTime.MaxValue && tempDate < subLicMinExpirationDate1m)
                                {
                                    subLicMinExpirationDate1m = tempDate;
                                }
                                break;
                            case LicenseMsg.ELicenseExpirationStatus.Expired12MAgo:
                                subLic12mNum++;
                                if (tempDate != DateTime.MaxValue && tempDate < subLicMinExpirationDate12m)
                                {
                                    subLicMinExpirationDate12m = tempDate;
                                }
                                break;
                            case LicenseMsg.ELicenseExpirationStatus.Expired:
                                subLicExpiredNum++;
                                if (tempDate != DateTime.MaxValue && tempDate < subLicMinExpirationDateExpired)
                                {
                                    subLicMinExpirationDateExpired = tempDate;
                                }
                                break;
                        }
                        break;
                    // Evaluation licenses use only the Warning and Expired tiers, so an
                    // Expired12MAgo evaluation license is ignored. License types not listed fall
                    // through the outer switch without being counted.
                    case LicenseMsg.ELicenseType.EvaluationExpiration:
                        switch (licMsg.LicenseExpirationStatus)
                        {
                            case LicenseMsg.ELicenseExpirationStatus.Warning:
                                evalLic1mNum++;
                                if (tempDate != DateTime.MaxValue && tempDate < evalMinExpirationDate1m)
                                {
                                    evalMinExpirationDate1m = tempDate;
                                }
                                break;
                            case LicenseMsg.ELicenseExpirationStatus.Expired:
                                evalLicExpiredNum++;
                                if (tempDate != DateTime.MaxValue && tempDate < evalMinExpirationDateExpired)
                                {
                                    evalMinExpirationDateExpired = tempDate;
                                }
                                break;
                        }
                        break;
                }
            }

            // Now we know qst of new licenses to expire and number of new licenses to expire in nearest date =
            //      (or in previous 12 months or already expired).
            // Now for Subscriptions we will show only minimal number of licenses to expire nearest date
            // Priority: 1m -> 12m -> Expired
            if (subLic1mNum > 0)
            {
                // The count set here is the tier total; the third pass replaces it with the number
                // on the earliest day. Example: three Warning licenses, two dated day 5 and one
                // dated day 9, give 3 here and 2 at the end.
                popupNotification.SubscriptionLicenseExpirationEndDate = subLicMinExpirationDate1m;
                popupNotification.SubscriptionLicenseExpirationStatus = LicenseMsg.ELicenseExpirationStatus.Warning;
                popupNotification.SubscriptionLicensesCount = subLic1mNum;
            }
            else if (subLic12mNum > 0)
            {
                popupNotification.SubscriptionLicenseExpirationEndDate = subLicMinExpirationDate12m;
                popupNotification.SubscriptionLicenseExpirationStatus = LicenseMsg.ELicenseExpirationStatus.Expired12MAgo;
                popupNotification.SubscriptionLicensesCount = subLic12mNum;
            }
            else if (subLicExpiredNum > 0)
            {
                popupNotification.SubscriptionLicenseExpirationEndDate = subLicMinExpirationDateExpired;
                popupNotification.SubscriptionLicenseExpirationStatus = LicenseMsg.ELicenseExpirationStatus.Expired;
                popupNotification.SubscriptionLicensesCount = subLicExpiredNum;
            }

            if (evalLic1mNum > 0)
            {
                // Evaluation uses the same choice, with Warning taking precedence over Expired.
                popupNotification.EvaluationLicenseExpirationEndDate = evalMinExpirationDate1m;
                popupNotification.EvaluationLicenseExpirationStatus = LicenseMsg.ELicenseExpirationStatus.Warning;
                popupNotification.EvaluationLicensesCount = evalLic1mNum;
            }
            else if (evalLicExpiredNum > 0)
            {
                popupNotification.EvaluationLicenseExpirationEndDate = evalMinExpirationDateExpired;
                popupNotification.EvaluationLicenseExpirationStatus = LicenseMsg.ELicenseExpirationStatus.Expired;
                popupNotification.EvaluationLicensesCount = evalLicExpiredNum;
            }

            // Now copy all new licenses that was expired in needed date to popup notification structure
            if (popupNotification.SubscriptionLicensesCount > 0 || popupNotification.EvaluationLicensesCount > 0)
            {
                // These counters start at zero here, so the final counts cover only licenses that
                // match both the chosen status and the earliest day.
                int subLicenseCounter = 0;
                int evalLicenseCounter = 0;
                bool renewUrlFinded = false;
                bool renewUrlFindedForEvalLicense = false;

                foreach (LicenseMsg licMsg in DataManager.DefaultDataManager.ListLicenseMsg)
                {
                    if (licMsg.LicenseSupportType == "TLL" && communityFeatureValidLicenseExist)
                    {
                        // Skip previous TLL licenses from popup notification
                        continue;
                    }

                    if (IsNewLicense(licMsg))
                    {
                        // Will show only minimal number of subscription licenses. 
                        // If two licenses with minimal number of days will have different variants (1 month, 12 months) will show only licenses on same day.
                        if (popupNotification.SubscriptionLicensesCount > 0)
                        {
                            if (licMsg.LicenseType == LicenseMsg.ELicenseType.SubscriptionExpiration || licMsg.LicenseType == LicenseMsg.ELicenseType.LicenseExpiration)
                            {
                                if (licMsg.LicenseExpirationStatus == popupNotification.SubscriptionLicenseExpirationStatus)
                                {
                                    // Dates are compared by calendar day, so licenses expiring at
                                    // different times on the earliest day all match. When the
                                    // tier's date stayed MaxValue, licenses whose date is MaxValue
                                    // match.
                                    if (licMsg.LicenseExpirationEndDate.Date == popupNotification.SubscriptionLicenseExpirationEndDate.Date)
                                    {
                                        subLicenseCounter++;
                                        // Name, version, type and support type are overwritten on
                                        // each match, so they describe the last match in list
                                        // order.
                                        popupNotification.SubscriptionProductName = licMsg.Title;
                                        popupNotification.SubscriptionProductVersion = licMsg.ProductVersion;
                                        popupNotification.SubscriptionLicenseType = licMsg.LicenseType;
                                        popupNotification.SubscriptionLicensesSupportType = licMsg.LicenseSupportType;
                                        // The first match sets the URL, and any later match with a
                                        // different URL empties it. Once empty, it stays empty.
                                        // Example: URLs A, A give A; URLs A, B, A give an empty
                                        // string.
                                        if (!renewUrlFinded)
                                        {
                                            popupNotification.SubscriptionRenewUrl = licMsg.LicenseRenewURL;
                                            renewUrlFinded = true;
                                        }
                                        else if (popupNotification.SubscriptionRenewUrl != licMsg.LicenseRenewURL)
                                        {
                                            popupNotification.SubscriptionRenewUrl = "";
                                        }
                                        // The later ...ForWhichWeShowPopupNotification methods
                                        // select licenses by this mark.
                                        licMsg.MarkedForPopupNotification = true;
                                    }
                                }
                            }
                        }

                        // A license is tested against both groups, but its type decides the group,
                        // so it can be chosen for at most one.
                        if (popupNotification.EvaluationLicensesCount > 0)
                        {
                            if (licMsg.LicenseType == LicenseMsg.ELicenseType.EvaluationExpiration)
                            {
                                if (licMsg.LicenseExpirationStatus == popupNotification.EvaluationLicenseExpirationStatus)
                                {
                                    if (licMsg.LicenseExpirationEndDate.Date == popupNotification.EvaluationLicenseExpirationEndDate.Date)
                                    {
                                        evalLicenseCounter++;
                                        popupNotification.EvaluationProductName = licMsg.Title;
                                        if (!renewUrlFindedForEvalLicense)
                                        {
                                            popupNotification.EvaluationRenewUrl = licMsg.LicenseRenewURL;
                                            renewUrlFindedForEvalLicense = true;
                                        }
                                        else if (popupNotification.EvaluationRenewUrl != licMsg.LicenseRenewURL)
                                        {
                                            popupNotification.EvaluationRenewUrl = "";
                                        }
                                        // Sets the same mark as for subscription licenses, so the
                                        // follow-up methods find the chosen evaluation licenses by
                                        // their type.
                                        licMsg.MarkedForPopupNotification = true;
                                    }
                                }
                            }
                        }
                    }
                } // foreach (LicenseMsg licMsg in DataManager.DefaultDataManager.ListLicenseMsg)

                // The tier totals are replaced with the number of licenses actually chosen.
                popupNotification.SubscriptionLicensesCount = subLicenseCounter;
                popupNotification.EvaluationLicensesCount = evalLicenseCounter;
            }

            return popupNotification;
        }

        /// <summary>
        /// Acts on marked licenses of the given type: it clears IsNew, ShowPopupNotification and
        /// the mark, but persists only is_new. Passing SubscriptionExpiration leaves marked
        /// LicenseExpiration licenses untouched, even though the popup grouped the two types
        /// together.
        /// </summary>
        public static void SetNotNewStatusToAllLicensesForWhichWeShowPopupNotification(LicenseMsg.ELicenseType licenseType)
        {
            bool dbChanged = false;
            foreach (LicenseMsg license in DataManager.DefaultDataManager.ListLicenseMsg)
            {
                if (license.LicenseType == licenseType && license.MarkedForPopupNotification)
                {
                    license.IsNew = false;
                    license.ShowPopupNotification = false;
                    license.MarkedForPopupNotification = false;
                    LocalStore.DataSetLocalStore.LicensesRow licensesRow = LocalStoreDataManager.Default.DataSetLocalStore.Licenses.FindBydata_providerlicense_id(license.DataProviderName, license.Id);
                    if (licensesRow != null)
                    {
                        licensesRow.is_new = false;
                        dbChanged = true;
                    }
                }
            }
            if (dbChanged)
            {
                LocalStoreDataManager.Default.SaveLocalStore();
            }
        }

        /// <summary>
        /// Marks the selected licenses read and clears ShowPopupNotification, persisting only
        /// is_read. The mark stays, so a later
        /// SetNotNewStatusToAllLicensesForWhichWeShowPopupNotification call still finds the same
        /// licenses.
        /// </summary>
        public static void SetReadStatusToAllLicensesForWhichWeShowPopupNotification(LicenseMsg.ELicenseType licenseType)
        {
            bool dbChanged = false;
            foreach (LicenseMsg license in DataManager.DefaultDataManager.ListLicenseMsg)
            {
                if (license.LicenseType == licenseType && license.MarkedForPopupNotification)
                {
                    license.IsRead = true;
                    license.ShowPopupNotification = false;
                    LocalStore.DataSetLocalStore.LicensesRow licensesRow = LocalStoreDataManager.Default.DataSetLocalStore.Licenses.FindBydata_providerlicense_id(license.DataProviderName, license.Id);
                    if (licensesRow != null)
                    {
                        licensesRow.is_read = true;
                        dbChanged = true;
                    }
                }
            }
            if (dbChanged)
            {
                LocalStoreDataManager.Default.SaveLocalStore();
            }
        }

        /// <summary>
        /// Stamps today's date into show_popup_date for marked licenses of the given type; their
        /// flags and mark are left as they are.
        /// </summary>
        public static void SetShowDateToAllLicensesForWhichWeShowPopupNotification(LicenseMsg.ELicenseType licenseType)
        {
            bool dbChanged = false;
            foreach (LicenseMsg license in DataManager.DefaultDataManager.ListLicenseMsg)
            {
                if (license.LicenseType == licenseType && license.MarkedForPopupNotification)
                {
                    license.ShowPopupNotificationDate = DateTime.Now.Date;
                    LocalStore.DataSetLocalStore.LicensesRow licensesRow = LocalStoreDataManager.Default.DataSetLocalStore.Licenses.FindBydata_providerlicense_id(license.DataProviderName, license.Id);
                    if (licensesRow != null)
                    {
                        licensesRow.show_popup_date = license.ShowPopupNotificationDate;
                        dbChanged = true;
                    }
                }
            }
            if (dbChanged)
            {
                LocalStoreDataManager.Default.SaveLocalStore();
            }
        }

    }
}
