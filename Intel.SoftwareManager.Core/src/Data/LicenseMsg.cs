/*
 * Holds one license notice for display: serial number, type, expiry status and end date, license
 * files, links and feature flags, on top of the shared message state from MsgBase. Once the fields
 * are set, InitCalculatedFields derives the popup, new and read flags from the type and status,
 * and may turn activation off. GetLicenseExpirationEndDateString builds the user-facing expiry
 * text from localized resources, and for an evaluation with no serial number and no files it also
 * turns license removal off. DateTime.MaxValue in the end date means no date is known; the
 * formatter, the comparer and the constructor all rely on that sentinel.
 */
using System;
using System.Collections.Generic;
using Intel.IsoExtractor;

namespace Intel.SoftwareManager.Core.Data
{
    public class LicenseMsg : MsgBase
    {
        /// <summary>
        /// Kind of license problem or expiry the message reports. It selects which family of
        /// resource texts GetLicenseExpirationEndDateString uses and which popup schedule
        /// InitCalculatedFields checks.
        /// </summary>
        public enum ELicenseType
        {
            IncorrectLicense,
            SubscriptionExpiration,
            EvaluationExpiration,
            LicenseExpiration,
            RetiredLicense,
        }

        /// <summary>
        /// Where the license stands relative to its end date. For the three expiry types, Unknown
        /// and NotPresent produce an empty text and no popup.
        /// </summary>
        public enum ELicenseExpirationStatus
        {
            Unknown,
            Ok,
            Warning,
            Expired,
            Expired12MAgo,
            NotPresent,
        }

        /// <summary>
        /// Support-type codes compared against LicenseSupportType. Only SNTypeTLL changes behavior
        /// in this class: it selects the TLL message texts and the TLL popup schedule.
        /// </summary>
        public const string SNTypeACAD = "ACAD";
        public const string SNTypeBETA = "BETA";
        public const string SNTypeCOM = "COM";
        public const string SNTypeENA = "ENA";
        public const string SNTypeEVAL = "EVAL";
        public const string SNTypeINT = "INT";
        public const string SNTypeNCOM = "NCOM";
        public const string SNTypePROMO = "PROMO";
        public const string SNTypeSTU = "STU";
        public const string SNTypeOTHER = "OTHER";
        public const string SNTypeTLL = "TLL";

        private string _serialNumber;
        private string _productVersion;
        private ELicenseType _licenseType;
        private ELicenseExpirationStatus _licenseExpirationStatus;
        /// <summary>
        /// DateTime.MaxValue is the no-date sentinel. It suppresses the day count and the dated
        /// wording, and the comparer treats it as the earliest date.
        /// </summary>
        private DateTime _licenseExpirationEndDate;
        private List<string> _licenseFilesList;
        private string _additionalInfoURL;
        private string _licenseRenewURL;
        private string _licenseSupportType;
        private bool _activationIsSupported;
        private bool _removeLicenseIsSupported;
        /// <summary>
        /// Set to false by the constructor and by InitCalculatedFields; nothing else in this class
        /// sets it.
        /// </summary>
        private bool _markedForPopupNotification;

        public LicenseMsg()
        {
            _serialNumber = "";
            _productVersion = "";
            // Starts as IncorrectLicense, so an unfilled message reads as an invalid license, and
            // InitCalculatedFields would disable activation for it.
            _licenseType = ELicenseType.IncorrectLicense;
            _licenseExpirationStatus = ELicenseExpirationStatus.Unknown;
            _licenseExpirationEndDate = DateTime.MaxValue;
            _licenseFilesList = new List<string>(0);
            _additionalInfoURL = "";
            _licenseRenewURL = "";
            _licenseSupportType = "";
            // Both flags start true. Inside this class they are only ever turned off: activation
            // by InitCalculatedFields and removal by GetLicenseExpirationEndDateString.
            _activationIsSupported = true;
            _removeLicenseIsSupported = true;
            _markedForPopupNotification = false;
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        public string ProductVersion
        {
            get { return _productVersion; }
            set { _productVersion = value; }
        }

        public ELicenseType LicenseType
        {
            get { return _licenseType; }
            set { _licenseType = value; }
        }

        public ELicenseExpirationStatus LicenseExpirationStatus
        {
            get { return _licenseExpirationStatus; }
            set { _licenseExpirationStatus = value; }
        }

        public DateTime LicenseExpirationEndDate
        {
            get { return _licenseExpirationEndDate; }
            set { _licenseExpirationEndDate = value; }
        }

        /// <summary>
        /// The setter stores the caller's list as is. Both GetLicenseFilesListString and
        /// GetLicenseExpirationEndDateString read it, so it must not be null.
        /// </summary>
        public List<string> LicenseFilesList
        {
            get { return _licenseFilesList; }
            set { _licenseFilesList = value; }
        }

        public string AdditionalInfoURL
        {
            get { return _additionalInfoURL; }
            set { _additionalInfoURL = value; }
        }

        public string LicenseRenewURL
        {
            get { return _licenseRenewURL; }
            set { _licenseRenewURL = value; }
        }

        public string LicenseSupportType
        {
            get { return _licenseSupportType; }
            set { _licenseSupportType = value; }
        }

        public bool ActivationIsSupported
        {
            get { return _activationIsSupported; }
            set { _activationIsSupported = value; }
        }

        public bool RemoveLicenseIsSupported
        {
            get { return _removeLicenseIsSupported; }
            set { _removeLicenseIsSupported = value; }
        }

        public bool MarkedForPopupNotification
        {
            get { return _markedForPopupNotification; }
            set { _markedForPopupNotification = value; }
        }

        /// <summary>
        /// Joins the license file names with "; ". The separator is added whenever the text so far
        /// is non-empty, before the entry is checked, and empty or "NONE" entries add no name. For
        /// example, ["a.lic", "b.lic"] gives "a.lic; b.lic", ["NONE", "a.lic"] gives "a.lic", and
        /// an empty list gives an empty string.
        /// </summary>
        public string GetLicenseFilesListString()
        {
            string result = "";

            foreach (string licenseFile in _licenseFilesList)
            {
                if (result != "")
                {
                    result += "; ";
                }

                if (licenseFile != "" && licenseFile != "NONE")
                {
                    result += licenseFile;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the localized expiry sentence from the type, status and end date. With a real end
        /// date, the dated resource string is formatted with the date as "dd MMMM yyyy" in the
        /// current culture; with the MaxValue sentinel, the undated resource string is used
        /// instead.
        /// </summary>
        public string GetLicenseExpirationEndDateString()
        {
            string result = "";
            int daysLeft = 0;

            if (_licenseExpirationEndDate != DateTime.MaxValue)
            {
                // Counts whole days from today's midnight to the end date, rounded by
                // Convert.ToInt32. An end date three days ahead gives 3, three and a half days
                // gives 3.5, which rounds to the even 4, and past dates give negative counts.
                daysLeft = Convert.ToInt32(_licenseExpirationEndDate.Subtract(DateTime.Now.Date).TotalDays);
            }

            switch (_licenseType)
            {
                case ELicenseType.EvaluationExpiration:
                    switch (_licenseExpirationStatus)
                    {
                        case ELicenseExpirationStatus.Expired:
                            // Expired and Ok pass only the date as a format argument, while
                            // Warning passes the day count first and the date second.
                            result = (_licenseExpirationEndDate != DateTime.MaxValue) ? String.Format(Properties.Resources.activation_msg_eval_extired_at, _licenseExpirationEndDate.ToString("dd MMMM yyyy")) : Properties.Resources.activation_msg_eval_expired;
                            break;
                        case ELicenseExpirationStatus.Warning:
                            result = (_licenseExpirationEndDate != DateTime.MaxValue) ? String.Format(Properties.Resources.activation_msg_eval_expire_at, daysLeft, _licenseExpirationEndDate.ToString("dd MMMM yyyy")) : Properties.Resources.activation_msg_eval_expire;
                            break;
                        case ELicenseExpirationStatus.Ok:
                            result = (_licenseExpirationEndDate != DateTime.MaxValue) ? String.Format(Properties.Resources.activation_msg_eval_valid_till, _licenseExpirationEndDate.ToString("dd MMMM yyyy")) : Properties.Resources.activation_msg_eval_valid;
                            break;
                    }

                    // As a side effect, an evaluation with neither a serial number nor license
                    // files gets license removal turned off. This happens on every call, whatever
                    // the status.
                    if (_serialNumber == "" && _licenseFilesList.Count == 0)
                    {
                        _removeLicenseIsSupported = false;
                    }

                    break;

                case ELicenseType.SubscriptionExpiration:
                    switch (_licenseExpirationStatus)
                    {
                        case ELicenseExpirationStatus.Expired:
                        // Expired12MAgo shares the Expired text here and under LicenseExpiration.
                        case ELicenseExpirationStatus.Expired12MAgo:
                            result = (_licenseExpirationEndDate != DateTime.MaxValue) ? String.Format(Properties.Resources.activation_msg_subscription_expired_at, _licenseExpirationEndDate.ToString("dd MMMM yyyy")) : Properties.Resources.activation_msg_subscription_expired;
                            break;
                        case ELicenseExpirationStatus.Warning:
                            result = (_licenseExpirationEndDate != DateTime.MaxValue) ? String.Format(Properties.Resources.activation_msg_subscription_expire_at, daysLeft, _licenseExpirationEndDate.ToString("dd MMMM yyyy")) : Properties.Resources.activation_msg_subscription_expire;
                            break;
                        case ELicenseExpirationStatus.Ok:
                            result = (_licenseExpirationEndDate != DateTime.MaxValue) ? String.Format(Properties.Resources.activation_msg_subscription_valid_till, _licenseExpirationEndDate.ToString("dd MMMM yyyy")) : Properties.Resources.activation_msg_subscription_valid;
                            break;
                    }
                    break;

                case ELicenseType.LicenseExpiration:
                    switch (_licenseExpirationStatus)
                    {
                        case ELicenseExpirationStatus.Expired:
                        case ELicenseExpirationStatus.Expired12MAgo:
                            result = (_licenseExpirationEndDate != DateTime.MaxValue) ? String.Format(Properties.Resources.activation_msg_license_expired_at, _licenseExpirationEndDate.ToString("dd MMMM yyyy")) : Properties.Resources.activation_msg_license_expired;
                            // For the TLL support type, the generic text is replaced by the TLL
                            // variant only when an end date exists; without one, the generic
                            // undated text stays.
                            if (this.LicenseSupportType == SNTypeTLL)
                            {
                                result = (_licenseExpirationEndDate != DateTime.MaxValue) ? String.Format(Properties.Resources.activation_msg_license_tll_expired_at, _licenseExpirationEndDate.ToString("dd MMMM yyyy")) : Properties.Resources.activation_msg_license_expired;
                            }
                            break;
                        case ELicenseExpirationStatus.Warning:
                            result = (_licenseExpirationEndDate != DateTime.MaxValue) ? String.Format(Properties.Resources.activation_msg_license_expire_at, daysLeft, _licenseExpirationEndDate.ToString("dd MMMM yyyy")) : Properties.Resources.activation_msg_license_expire;
                            if (this.LicenseSupportType == SNTypeTLL)
                            {
                                result = (_licenseExpirationEndDate != DateTime.MaxValue) ? String.Format(Properties.Resources.activation_msg_license_tll_expire_at, daysLeft, _licenseExpirationEndDate.ToString("dd MMMM yyyy")) : Properties.Resources.activation_msg_license_expire;
                            }
                            break;
                        case ELicenseExpirationStatus.Ok:
                            result = (_licenseExpirationEndDate != DateTime.MaxValue) ? String.Format(Properties.Resources.activation_msg_license_valid_till, _licenseExpirationEndDate.ToString("dd MMMM yyyy")) : Properties.Resources.activation_msg_license_valid;
                            if (this.LicenseSupportType == SNTypeTLL)
                            {
                                result = (_licenseExpirationEndDate != DateTime.MaxValue) ? String.Format(Properties.Resources.activation_msg_license_tll_valid_till, _licenseExpirationEndDate.ToString("dd MMMM yyyy")) : Properties.Resources.activation_msg_license_valid;
                            }
                            break;
                    }
                    break;

                // Retired and incorrect licenses get a fixed text, regardless of status or date.
                case ELicenseType.RetiredLicense:
                    result = Properties.Resources.activation_msg_retired_license;
                    break;

                case ELicenseType.IncorrectLicense:
                    result = Properties.Resources.activation_msg_invalid_license;
                    break;
            }

            return result;
        }
    
        /// <summary>
        /// Derives the notification state once the license data is set. A popup is raised for
        /// Expired and, outside evaluations, Expired12MAgo. For Warning, a popup is raised only
        /// when the rounded day count to the end date is one of the values in the schedule for that
        /// license kind. Incorrect and retired licenses lose activation support.
        /// </summary>
        public void InitCalculatedFields()
        {
            // Reset first, so that type and status combinations without a case below end with no
            // popup.
            ShowPopupNotification = false;

            bool lookedForLicenseExpiry = false;
            int daysLeft;

            switch (_licenseType)
            {
                case ELicenseType.EvaluationExpiration:
                    switch (_licenseExpirationStatus)
                    {
                        case ELicenseExpirationStatus.Warning:
                            // Uses the same rounding as GetLicenseExpirationEndDateString, so a
                            // schedule holding 7 fires only on the day the count rounds to 7.
                            daysLeft = Convert.ToInt32(_licenseExpirationEndDate.Subtract(DateTime.Now.Date).TotalDays);
                            ShowPopupNotification = Core.NotificationFrequencyOfEvalExpiry.Contains(daysLeft);
                            lookedForLicenseExpiry = true;
                            break;
                        case ELicenseExpirationStatus.Expired:
                            ShowPopupNotification = true;
                            lookedForLicenseExpiry = true;
                            break;
                    }
                    break;

                case ELicenseType.SubscriptionExpiration:
                case ELicenseType.LicenseExpiration:
                    switch (_licenseExpirationStatus)
                    {
                        case ELicenseExpirationStatus.Warning:
                            daysLeft = Convert.ToInt32(_licenseExpirationEndDate.Subtract(DateTime.Now.Date).TotalDays);
                            ShowPopupNotification = Core.NotificationFrequencyOfSubscriptionExpiry.Contains(daysLeft);

                            // The TLL check runs after the subscription schedule and overwrites
                            // its result, so a TLL license follows only the TLL schedule.
                            if (this.LicenseSupportType == LicenseMsg.SNTypeTLL)
                            {
                                ShowPopupNotification = Core.NotificationFrequencyOfSubscriptionTLLExpiry.Contains(daysLeft);
                            }
                            
                            lookedForLicenseExpiry = true;
                            break;
                        case ELicenseExpirationStatus.Expired:
                        case ELicenseExpirationStatus.Expired12MAgo:
                            ShowPopupNotification = true;
                            lookedForLicenseExpiry = true;
                            break;
                    }
                    break;

                case ELicenseType.IncorrectLicense:
                case ELicenseType.RetiredLicense:
                    // This only clears the flag; a valid type never sets it back to true here.
                    _activationIsSupported = false;
                    break;
            }

            IsNew = true;
            // Messages whose Warning or Expired status was examined stay unread, even when no
            // popup is due; all other messages are marked read at once.
            IsRead = !lookedForLicenseExpiry;

            _markedForPopupNotification = false;
            // Resets the popup mark and date on every call, so calling again discards any earlier
            // popup bookkeeping.
            ShowPopupNotificationDate = DateTime.MinValue;
        }

        /// <summary>
        /// Sorts by end date, oldest first, and uses the title only to break ties. The comparison
        /// ignores case and time of day.
        /// </summary>
        public static int CompareLicenseMsgListByExpirationEndDate(LicenseMsg x, LicenseMsg y)
        {
            // The MaxValue sentinel is mapped to MinValue, so licenses without an end date sort
            // ahead of every dated one. For example, an undated license, one ending in five days
            // and one ending in two days sort as undated, two days, five days.
            DateTime xDate = (x.LicenseExpirationEndDate == DateTime.MaxValue) ? DateTime.MinValue : x.LicenseExpirationEndDate;
            DateTime yDate = (y.LicenseExpirationEndDate == DateTime.MaxValue) ? DateTime.MinValue : y.LicenseExpirationEndDate;

            if (xDate.Date != yDate.Date)
            {
                return xDate.Date.CompareTo(yDate.Date);
            }
            else if (x.Title.ToLower() != y.Title.ToLower())
            {
                // Titles are lowered with the current culture and compared culture-aware. On the
                // same day, "beta" and "Alpha" put "Alpha" first.
                return x.Title.ToLower().CompareTo(y.Title.ToLower());
            }

            return 0;
        }
    }
}
