/*
 * Carries out a reminder deep link by switching on the navigation target computed when the link
 * was built. Error targets show alerts and AddLocation runs the add-pharmacy wizard before
 * recomputing and rerunning; every other target opens the same reminder list, so the resolved
 * patients and location are not used.
 */
using System;
using System.Threading.Tasks;
using NorveNex.Models.Locations;
using NorveNex.UI;
using NorveNex.UI.Reminders;
using NorveNex.UI.Utilities;
using Xamarin.Forms;

namespace NorveNex.Models.DeepLinking.LinkActions
{
    /// <summary>
    /// PerformActionImmediately comes from LoggedInPatientAction, set at construction from the
    /// target.
    /// </summary>
    public class ReminderPatientAction : LoggedInPatientAction, ILinkAction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:NorveNex.Models.DeepLinking.ReminderPatientAction"/> class.
        /// </summary>
        /// <param name="deepLinkUri">Deep link URI.</param>
        public ReminderPatientAction(Uri deepLinkUri) : base(deepLinkUri)
        {
        }

        /// <summary>
        /// Gets the link action.
        /// </summary>
        /// <returns>The link action.</returns>
        public Func<Task> GetLinkAction()
        {
            return ReminderLinkAction;
        }

        private async Task ReminderLinkAction()
        {
            switch (NavigationTargetData.navigationTarget)
            {
                case LinkNavigationTarget.UnknownError:
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.DeepLinkUnknownErrorMessage, AppResources.Okay);
                    break;
                case LinkNavigationTarget.NotLoggedIn:
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.DeepLinkLoginErrorMessage, AppResources.Okay);
                    break;
                case LinkNavigationTarget.NoPatientDataFound:
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.DeepLinkPatientErrorMessage, AppResources.Okay);
                    break;
                case LinkNavigationTarget.AddLocation:
                    // The callback is PostLocationAddedAction, so the switch runs again after a
                    // pharmacy is added.
                    await AddLocationWizard.AddNewPharmacy(PostLocationAddedAction, ContentPageUtilities.GetCurrentContentPage(), null);
                    break;
                case LinkNavigationTarget.SinglePatient:
                case LinkNavigationTarget.MultiplePatients:
                case LinkNavigationTarget.NoParameters:
                case LinkNavigationTarget.LocationSelection:
                    // ReminderListPage takes no patient or location, so all four targets land on
                    // the same page.
                    await Application.Current.MainPage.Navigation.PushAsync(new ReminderListPage());
                    break;
            }
        }

        private async void PostLocationAddedAction(Location newLocation)
        {

            // This sets the Location where the user was navigated to during pairing
            if (DataExchangeIdentifier != newLocation.DataExchangeIdentifier)
            {
                // The added location's identifier replaces the one from the link so
                // DetermineNavigationTarget finds it.
                DataExchangeIdentifier = newLocation.DataExchangeIdentifier;
            }

            // An identifier that still matches no stored location gives AddLocation again and the
            // wizard reopens.
            NavigationTargetData = DeepLinkUtilities.DetermineNavigationTarget(this);
            await ReminderLinkAction();
        }
    }
}
