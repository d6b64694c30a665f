/*
 * Each test builds licences, calls LicensesLogic or a LicenseMsg member and checks the choice
 * made, sometimes adding a licence and calling again to show what changes the outcome.
 */
using System;
using System.Collections.Generic;
using Intel.SoftwareManager.Core.BusinessLogic;
using Intel.SoftwareManager.Core.Data;
using Intel.SoftwareManager.Core.LocalStore;
using Xunit;

namespace Intel.SoftwareManager.Core.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the popup's priority, grouping and TLL rules, the frequency
    /// rules of InitCalculatedFields, the expiry text's forms and the store's lookups.
    /// </summary>
    public class CoreRulesTests : CoreTestBase
    {
        private const LicenseMsg.ELicenseType Subscription = LicenseMsg.ELicenseType.SubscriptionExpiration;

        [Fact]
        public void PopupPrefersWarningThenTwelveMonthsThenExpired()
        {
            AddLicense("old", Subscription, LicenseMsg.ELicenseExpirationStatus.Expired, -10);
            AddLicense("older", Subscription, LicenseMsg.ELicenseExpirationStatus.Expired12MAgo, -100);
            // Expired12MAgo outranks Expired here, even though the other licence expired more
            // recently.
            Assert.Equal(LicenseMsg.ELicenseExpirationStatus.Expired12MAgo, LicensesLogic.GetNewLicenseDataForPopupNotification().SubscriptionLicenseExpirationStatus);

            // A warning licence then outranks both expired ones.
            AddLicense("soon", Subscription, LicenseMsg.ELicenseExpirationStatus.Warning, 1);
            LicensesLogic.SLicensePopupNotification popup = LicensesLogic.GetNewLicenseDataForPopupNotification();

            Assert.Equal(LicenseMsg.ELicenseExpirationStatus.Warning, popup.SubscriptionLicenseExpirationStatus);
            Assert.Equal("Licence soon", popup.SubscriptionProductName);
            // With no evaluation licences the evaluation slot counts 0.
            Assert.Equal(0, popup.EvaluationLicensesCount);
        }

        [Fact]
        public void PopupGroupsTheEarliestDayAndKeepsOnlyACommonRenewUrl()
        {
            AddLicense("a", Subscription, LicenseMsg.ELicenseExpirationStatus.Warning, 2).LicenseRenewURL = "http://renew";
            AddLicense("b", Subscription, LicenseMsg.ELicenseExpirationStatus.Warning, 2).LicenseRenewURL = "http://renew";
            LicenseMsg later = AddLicense("c", Subscription, LicenseMsg.ELicenseExpirationStatus.Warning, 3);

            LicensesLogic.SLicensePopupNotification popup = LicensesLogic.GetNewLicenseDataForPopupNotification();
            // a and b share the earliest day, two days out, and form the group; c, a day later, is
            // left out and not marked.
            Assert.Equal(2, popup.SubscriptionLicensesCount);
            Assert.Equal("http://renew", popup.SubscriptionRenewUrl);
            Assert.False(later.MarkedForPopupNotification);

            // d joins the same day with a different URL, so the group grows to three and the URL
            // becomes an empty string rather than the one most of them share.
            AddLicense("d", Subscription, LicenseMsg.ELicenseExpirationStatus.Warning, 2).LicenseRenewURL = "http://elsewhere";
            popup = LicensesLogic.GetNewLicenseDataForPopupNotification();
            Assert.Equal(3, popup.SubscriptionLicensesCount);
            Assert.Equal("", popup.SubscriptionRenewUrl);
        }

        [Fact]
        public void ValidTllLicenceHidesTllLicencesFromThePopup()
        {
            AddLicense("tll", LicenseMsg.ELicenseType.LicenseExpiration, LicenseMsg.ELicenseExpirationStatus.Warning, 1, LicenseMsg.SNTypeTLL);
            AddLicense("sub", Subscription, LicenseMsg.ELicenseExpirationStatus.Expired, -3);
            // The TLL warning outranks the expired subscription.
            Assert.Equal("Licence tll", LicensesLogic.GetNewLicenseDataForPopupNotification().SubscriptionProductName);

            // A valid TLL licence 200 days out is not shown itself but takes the TLL warning
            // licence out of the choice, so the expired subscription is shown.
            AddLicense("premium", LicenseMsg.ELicenseType.LicenseExpiration, LicenseMsg.ELicenseExpirationStatus.Ok, 200, LicenseMsg.SNTypeTLL);
            LicensesLogic.SLicensePopupNotification popup = LicensesLogic.GetNewLicenseDataForPopupNotification();

            Assert.Equal(LicenseMsg.ELicenseExpirationStatus.Expired, popup.SubscriptionLicenseExpirationStatus);
            Assert.Equal("Licence sub", popup.SubscriptionProductName);
        }

        [Fact]
        public void InitCalculatedFieldsFollowTheFrequencyLists()
        {
            List<int> tll = Core.NotificationFrequencyOfSubscriptionTLLExpiry;
            List<int> eval = Core.NotificationFrequencyOfEvalExpiry;
            // These lists live on Core and outlast this test, so they are swapped for one-entry
            // lists here and restored in finally, keeping other tests on the defaults.
            Core.NotificationFrequencyOfSubscriptionTLLExpiry = new List<int> { 10 };
            Core.NotificationFrequencyOfEvalExpiry = new List<int> { 5 };
            try
            {
                LicenseMsg notDue = AddLicense("a", Subscription, LicenseMsg.ELicenseExpirationStatus.Warning, 4);
                LicenseMsg tllDue = AddLicense("b", LicenseMsg.ELicenseType.LicenseExpiration, LicenseMsg.ELicenseExpirationStatus.Warning, 10, LicenseMsg.SNTypeTLL);
                LicenseMsg tllNotDue = AddLicense("c", LicenseMsg.ELicenseType.LicenseExpiration, LicenseMsg.ELicenseExpirationStatus.Warning, 3, LicenseMsg.SNTypeTLL);
                LicenseMsg evalDue = AddLicense("d", LicenseMsg.ELicenseType.EvaluationExpiration, LicenseMsg.ELicenseExpirationStatus.Warning, 5);
                LicenseMsg valid = AddLicense("e", Subscription, LicenseMsg.ELicenseExpirationStatus.Ok, 100);
                LicenseMsg incorrect = AddLicense("f", LicenseMsg.ELicenseType.IncorrectLicense, LicenseMsg.ELicenseExpirationStatus.Unknown, 0);

                // Four days out is not in the list {10}, so this subscription gets no popup and
                // stays unread; subscriptions follow the TLL list.
                Assert.False(notDue.ShowPopupNotification);
                Assert.False(notDue.IsRead);
                // Ten days out matches {10}; three does not.
                Assert.True(tllDue.ShowPopupNotification);
                Assert.False(tllNotDue.ShowPopupNotification);
                // Evaluation licences follow their own list: five days matches {5}.
                Assert.True(evalDue.ShowPopupNotification);
                Assert.False(valid.ShowPopupNotification);
                // A valid licence gets no popup and counts as read but still new.
                Assert.True(valid.IsRead && valid.IsNew);
                // An incorrect licence does not support activation; a valid one does.
                Assert.False(incorrect.ActivationIsSupported);
                Assert.True(valid.ActivationIsSupported);
            }
            finally
            {
                Core.NotificationFrequencyOfSubscriptionTLLExpiry = tll;
                Core.NotificationFrequencyOfEvalExpiry = eval;
            }
        }

        [Fact]
        public void ExpiryTextTakesTheTllAndUndatedForms()
        {
            DateTime end = DateTime.Now.Date.AddDays(30);
            // A TLL licence that is Ok takes the "valid until" form.
            LicenseMsg tll = new LicenseMsg { LicenseType = LicenseMsg.ELicenseType.LicenseExpiration, LicenseExpirationStatus = LicenseMsg.ELicenseExpirationStatus.Ok, LicenseExpirationEndDate = end, LicenseSupportType = LicenseMsg.SNTypeTLL };
            LicenseMsg undated = new LicenseMsg { LicenseType = LicenseMsg.ELicenseType.LicenseExpiration, LicenseExpirationStatus = LicenseMsg.ELicenseExpirationStatus.Expired12MAgo };
            LicenseMsg evaluation = new LicenseMsg { LicenseType = LicenseMsg.ELicenseType.EvaluationExpiration, LicenseExpirationStatus = LicenseMsg.ELicenseExpirationStatus.Expired12MAgo };

            Assert.Equal("The TLL license is valid until " + end.ToString("dd MMMM yyyy") + ".", tll.GetLicenseExpirationEndDateString());
            // With no end date a twelve-months-expired licence takes the plain expired form, while
            // an evaluation licence in the same state gives an empty string.
            Assert.Equal("The license has expired.", undated.GetLicenseExpirationEndDateString());
            Assert.Equal("", evaluation.GetLicenseExpirationEndDateString());
            // Removing is not offered for that evaluation licence, but is for the TLL one.
            Assert.False(evaluation.RemoveLicenseIsSupported);
            Assert.True(tll.RemoveLicenseIsSupported);
        }

        [Fact]
        public void StoreFindsRowsByProviderAndIdAndKeepsThemAcrossSaves()
        {
            // Values go in column order: provider, id, is_read, is_new, show_popup_date, then the
            // status as an int; the same id under two providers is allowed by the two-column key.
            Store.Licenses.Rows.Add("IRC", "x", false, true, new DateTime(2026, 3, 4), (int)LicenseMsg.ELicenseExpirationStatus.Warning);
            Store.Licenses.Rows.Add("OTHER", "x", true, false, DateTime.MinValue, (int)LicenseMsg.ELicenseExpirationStatus.NotPresent);
            LicenseMsg unstored = new LicenseMsg { DataProviderName = "IRC", Id = "y" };

            // Setting the read state of a licence with no stored row returns true but adds no row.
            Assert.True(LicensesLogic.SetReadStatus(unstored, true));
            Assert.Null(Store.Licenses.FindBydata_providerlicense_id("IRC", "y"));
            // Saving writes the store file, and the rows checked below are those read back from
            // it.
            LocalStoreDataManager.Default.SaveLocalStore();
            DataSetLocalStore.LicensesDataTable licences = Reloaded().Licenses;

            Assert.Equal(2, licences.Count);
            Assert.True(licences.FindBydata_providerlicense_id("IRC", "x").is_new);
            // The date and status survive the XML round trip unchanged.
            Assert.Equal(new DateTime(2026, 3, 4), licences.FindBydata_providerlicense_id("IRC", "x").show_popup_date);
            Assert.Equal((int)LicenseMsg.ELicenseExpirationStatus.NotPresent, licences.FindBydata_providerlicense_id("OTHER", "x").license_expiration_status);
            // Only the IRC row is new, so the store count is 1.
            Assert.Equal(1, LicensesLogic.GetNumberOfNewLicensesInLocalStore());
        }
    }
}
