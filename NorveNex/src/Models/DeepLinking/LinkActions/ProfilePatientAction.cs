/*
 * Carries out a profile deep link by switching on the navigation target computed when the link was
 * built. Errors show alerts, AddLocation runs the add-pharmacy wizard and then recomputes and
 * reruns, NoParameters and LocationSelection hand off to the home page's profile action, several
 * patients open a chooser, and one patient opens that patient's profile menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.Models.Locations;
using NorveNex.Models.Patients;
using NorveNex.UI;
using NorveNex.UI.Home;
using NorveNex.UI.Profile;
using NorveNex.UI.ReusableControls.PatientSelection;
using NorveNex.UI.Utilities;
using Xamarin.Forms;

namespace NorveNex.Models.DeepLinking.LinkActions
{
    public class ProfilePatientAction : LoggedInPatientAction, ILinkAction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:NorveNex.Models.DeepLinking.ProfilePatientAction"/> class.
        /// </summary>
        /// <param name="deepLinkUri">Deep link URI.</param>
        public ProfilePatientAction(Uri deepLinkUri) : base(deepLinkUri)
        {
        }

        /// <summary>
        /// Gets the link action.
        /// </summary>
        /// <returns>The link action.</returns>
        public Func<Task> GetLinkAction()
        {
            return ProfileLinkAction;
        }

        private async Task ProfileLinkAction()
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
                    // PostLocationAddedAction is the callback, so the link resumes once a pharmacy
                    // has been added.
                    await AddLocationWizard.AddNewPharmacy(PostLocationAddedAction, ContentPageUtilities.GetCurrentContentPage(), null);
                    break;
                case LinkNavigationTarget.NoParameters:
                case LinkNavigationTarget.LocationSelection:
                    // No profile target can be picked here, so the home page's own profile flow
                    // takes over.
                    HomePageDefaultProfileAction();
                    break;
                case LinkNavigationTarget.MultiplePatients:
                    // The chooser is not given NavigationTargetData's patient list; the chosen
                    // patients come back through OnPatientSelectedAction.
                    var patientSelection = new PatientSelectionList(AppResources.PS_ViewPatientProfile, OnPatientSelectedAction, true);
                    await patientSelection.ChoosePatient();
                    break;
                case LinkNavigationTarget.SinglePatient:
                    // The SinglePatient list always holds one patient, so FirstOrDefault picks it.
                    await Application.Current.MainPage.Navigation.PushAsync(new ProfileMenuPage(NavigationTargetData.patients.FirstOrDefault()));
                    break;
            }
        }

        private static void HomePageDefaultProfileAction()
        {
            // Finds the first HomePage among open pages; when none exists the null-conditional
            // call below does nothing.
            var homePage = (HomePage)ContentPageUtilities.GetFirstPageOfType<HomePage>();
            homePage?.ProfileAction();
        }

        private async void PostLocationAddedAction(Location newLocation)
        {

            // This sets the Location where the user was navigated to during pairing
            if (DataExchangeIdentifier != newLocation.DataExchangeIdentifier)
            {
                // The new identifier makes DetermineNavigationTarget find this location and match
                // patients at it.
                DataExchangeIdentifier = newLocation.DataExchangeIdentifier;
            }

            // Only the target is recomputed; an identifier that still matches no location yields
            // AddLocation and reopens the wizard.
            NavigationTargetData = DeepLinkUtilities.DetermineNavigationTarget(this);
            await ProfileLinkAction();
        }

        private async void OnPatientSelectedAction(List<Patient> patientList)
        {
            // Only the first selected patient is used; an empty list passes null to
            // ProfileMenuPage.
            await Application.Current.MainPage.Navigation.PushAsync(new ProfileMenuPage(patientList.FirstOrDefault()));
        }
    }
}
