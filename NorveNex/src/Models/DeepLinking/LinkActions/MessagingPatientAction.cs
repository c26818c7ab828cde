/*
 * Carries out a messaging deep link by switching on the navigation target computed when the link
 * was built. Alerts cover the login, patient-data and unknown errors; AddLocation opens the
 * add-pharmacy wizard, whose callback stores the added location's identifier, recomputes the
 * target and reruns the switch. A single resolved patient goes to Lorriria when their location has
 * it, otherwise to the messaging screen.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.Models.Locations;
using NorveNex.UI;
using NorveNex.UI.Messaging;
using NorveNex.UI.Utilities;
using Xamarin.Forms;

namespace NorveNex.Models.DeepLinking.LinkActions
{
    public class MessagingPatientAction : LoggedInPatientAction, ILinkAction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:NorveNex.Models.DeepLinking.MessagingPatientAction"/> class.
        /// </summary>
        /// <param name="deepLinkUri">Deep link URI.</param>
        public MessagingPatientAction(Uri deepLinkUri) : base(deepLinkUri)
        {
        }

        /// <summary>
        /// Gets the link action.
        /// </summary>
        /// <returns>The link action.</returns>
        public Func<Task> GetLinkAction()
        {
            return MessagingLinkAction;
        }

        private async Task MessagingLinkAction()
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
                    await AddLocationWizard.AddNewPharmacy(PostLocationAddedAction, ContentPageUtilities.GetCurrentContentPage(), null);
                    break;
                case LinkNavigationTarget.NoParameters:
                case LinkNavigationTarget.LocationSelection:
                case LinkNavigationTarget.MultiplePatients:
                    HomePageDefaultMessagingAction();
                    break;
                case LinkNavigationTarget.SinglePatient:
                    // For SinglePatient the list holds exactly one patient, either the only
                    // patient found or the one matched by person id or by name.
                    var patient = NavigationTargetData.patients.FirstOrDefault();

                    //if there's lorriria, launch Lorriria
                    if (LocationManager.GetLocationWithDataExchangeIdentifier(patient?.DataExchangeIdentifier)?.HasLorriria ?? false)
                    {
                        // Reached when the patient's location has HasLorriria set; a missing
                        // patient or location falls to the else branch.
                        await LorririaWebViewPage.LaunchLorriria();
                    }
                    else
                    {
                        // The parse result is not checked; whatever TryParse leaves in
                        // dataExchangeGuid is passed to the messaging screen.
                        Guid.TryParse(patient?.DataExchangeIdentifier, out var dataExchangeGuid);
                        await Application.Current.MainPage.Navigation.PushAsync(new MessagingScreen(patient?.GetPioneerPersonID(patient.DataExchangeIdentifier), dataExchangeGuid));
                    }
                    break;
            }
        }

        private static void HomePageDefaultMessagingAction()
        {
        }

        private async void PostLocationAddedAction(Location newLocation)
        {

            // This sets the Location where the user was navigated to during pairing
            if (DataExchangeIdentifier != newLocation.DataExchangeIdentifier)
            {
                // With the new identifier, DetermineNavigationTarget looks up this location and
                // picks a patient among those at it.
                DataExchangeIdentifier = newLocation.DataExchangeIdentifier;
            }

            // If the identifier still matches no stored location the target is AddLocation again
            // and the wizard reopens.
            NavigationTargetData = DeepLinkUtilities.DetermineNavigationTarget(this);
            await MessagingLinkAction();
        }
    }
}
