using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.Models.Locations;
using NorveNex.Models.Patients;
using NorveNex.UI;
using NorveNex.UI.Home;
using NorveNex.UI.Refill;
using NorveNex.UI.Utilities;
using Xamarin.Forms;

namespace NorveNex.Models.DeepLinking.LinkActions
{
    public class RefillPatientAction : LoggedInPatientAction, ILinkAction
    {
        #region Constants
        private const string RETURN_APP_NAME = "returnappname";
        private const string RETURN_APP_URL = "returnappurl";
        #endregion

        /// <summary>
        /// Gets the name of the return app.
        /// </summary>
        /// <value>The name of the return app.</value>
        public string ReturnAppName { get; }

        /// <summary>
        /// Gets the return app URL.
        /// </summary>
        /// <value>The return app URL.</value>
        public string ReturnAppUrl { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:NorveNex.Models.DeepLinking.RefillPatientAction"/> class.
        /// </summary>
        /// <param name="deepLinkUri">Deep link URI.</param>
        public RefillPatientAction(Uri deepLinkUri) : base(deepLinkUri)
        {
            ReturnAppName = DeepLinkUtilities.GetParameterValue(RETURN_APP_NAME, AllParameters);
            ReturnAppUrl = DeepLinkUtilities.GetParameterValue(RETURN_APP_URL, AllParameters);
        }

        public Func<Task> GetLinkAction()
        {
            return RefillLinkAction;
        }

        /// <summary>
        /// Refills the link action.
        /// </summary>
        /// <returns>The link action.</returns>
        private async Task RefillLinkAction()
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
                    //Start the add location flow, then start the refill workflow
                    await AddLocationWizard.AddNewPharmacy(PostLocationAddedAction, ContentPageUtilities.GetCurrentContentPage(), null);
                    break;
                case LinkNavigationTarget.NoParameters:
                case LinkNavigationTarget.LocationSelection:
                    HomePageDefaultRefillAction();
                    break;
                case LinkNavigationTarget.MultiplePatients:
                    StartRefillWorkflow(NavigationTargetData);
                    break;
                case LinkNavigationTarget.SinglePatient:
                    StartRefillWorkflow(NavigationTargetData);
                    break;
            }
        }

        private static void HomePageDefaultRefillAction()
        {
            var homePage = (HomePage)ContentPageUtilities.GetFirstPageOfType<HomePage>();
            homePage?.RefillAction();
        }

        /// <summary>
        /// Starts the refill workflow.
        /// </summary>
        /// <param name="navigationTargetData">Navigation target data.</param>
        private void StartRefillWorkflow((LinkNavigationTarget navigationTarget, IList<Patient> patients, Location location) navigationTargetData)
        {
            var patients = navigationTargetData.patients.ToList();
            RefillWorkflowController.ShowRefillWorkflow(selectedPatient: patients.Count == 1 ? patients.First() : null, navigationTargetData.location, completedCommand: () =>
            {
                //the workflow exited, pop back to the home page if it exists
                ContentPageUtilities.PopToPage(ContentPageUtilities.GetFirstPageOfType<HomePage>() ?? ContentPageUtilities.GetCurrentContentPage());
            });
        }

        private async void PostLocationAddedAction(Location newLocation)
        {

            // This sets the Location where the user was navigated to during pairing
            if (DataExchangeIdentifier != newLocation.DataExchangeIdentifier)
            {
                DataExchangeIdentifier = newLocation.DataExchangeIdentifier;
            }

            NavigationTargetData = DeepLinkUtilities.DetermineNavigationTarget(this);
            await RefillLinkAction();
        }
    }
}
