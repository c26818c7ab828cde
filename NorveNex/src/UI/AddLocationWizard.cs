/*
 * Runs the flow that attaches a pharmacy location to the signed-in patient. It loads the list of
 * states behind a loading screen, then pushes a location selection page. A location that
 * LocationManager already holds goes to the add-patient wizard. A new location goes through
 * patient verification, then that location's terms of use, then the add request and a data
 * download. Each step starts from the callback of the page pushed before it, so the pages stack on
 * currentPage's navigation until PopToPage returns to it. The completion callback runs only after
 * a successful add.
 */
using System.Linq;

namespace NorveNex.UI
{
    public class AddLocationWizard
    {
        public static async System.Threading.Tasks.Task AddNewPharmacy(System.Action<NorveNex.Models.Locations.Location> completion, Xamarin.Forms.Page currentPage)
        {
            await (Xamarin.Forms.DependencyService.Get<NorveNex.DependencyServices.ILoadingScreen>() as NorveNex.DependencyServices.ILoadingScreen).ShowLoadingScreen("Loading States...");
            NorveNex.Models.ServiceRequests.BaseResponseJSONArray<NorveNex.Models.Registration.State> stateResponse = await NorveNex.Models.ServiceRequests.Registration.LocationSelection.GetAllStateInformation.SendGetAllStateInformationRequest();
            // The loading screen is hidden before the checks below, so it is dismissed on every
            // path, whether the request failed or not.
            await (Xamarin.Forms.DependencyService.Get<NorveNex.DependencyServices.ILoadingScreen>() as NorveNex.DependencyServices.ILoadingScreen).HideLoadingScreen();
            if (stateResponse.IsError)
            {
                await currentPage.DisplayAlert("Error", stateResponse.ErrorMessage, "Dismiss");
                return;
            }
            else if (null == stateResponse.JSONArray || 0 == stateResponse.JSONArray.Count)
            {
                await currentPage.DisplayAlert("Error", "No states were found.", "Dismiss");
                return;
            }
            await PromptUserForInfo(currentPage, stateResponse, completion);
        }

        private static async System.Threading.Tasks.Task PromptUserForInfo(Xamarin.Forms.Page currentPage, NorveNex.Models.ServiceRequests.BaseResponseJSONArray<NorveNex.Models.Registration.State> stateResponse, System.Action<NorveNex.Models.Locations.Location> completion)
        {
            // The selection page receives the loaded states, and its callback picks the next step
            // for the chosen location.
            await currentPage.Navigation.PushAsync(new NorveNex.UI.Registration.LocationSelection.RegistrationLocationSelection(NorveNex.UI.Registration.LocationSelection.RegistrationLocationSelection.LocationType.State, stateResponse.JSONArray, 4, 1, async (NorveNex.Models.Locations.Location location) =>
            {
                // Any stored location with the same DataExchangeIdentifier counts as a match, and
                // duplicates do too. A match goes to AddPatient, which is not awaited and never
                // invokes completion.
                if (NorveNex.Models.Locations.LocationManager.GetAllLocations().Where(l => l.DataExchangeIdentifier == location.DataExchangeIdentifier).Count() >= 1)
                {
                    AddPatient(currentPage, location);
                }
                else
                {
                    await PatientVerification(currentPage, location, completion);
                }
            }, null));
        }

        /// <summary>
        /// On success this pops back to currentPage and then refreshes profile info under a loading
        /// bar. Otherwise it pops one page off App.Current.MainPage's navigation rather than
        /// currentPage's. Neither branch calls a completion callback.
        /// </summary>
        private static void AddPatient(Xamarin.Forms.Page currentPage, NorveNex.Models.Locations.Location location)
        {
            NorveNex.UI.ReusableControls.PatientSelection.AddPatientWizard.AddPatient(currentPage, location, async (addedPatient) =>
            {
                if (addedPatient == true)
                {
                    await Utilities.ContentPageUtilities.PopToPage(currentPage);
                    await Utilities.LoadingBarUtilities.ShowLoadingWhileDoing(async () =>
                    {
                        await NorveNex.Models.Patients.Profile.ProfileInfoManager.DownloadProfileInfo();
                    }, AppResources.LoadingMessage_PatientInfo);
                }
                else
                {
                    await App.Current.MainPage.Navigation.PopAsync();
                }
            });
        }

        private static async System.Threading.Tasks.Task PatientVerification(Xamarin.Forms.Page currentPage, NorveNex.Models.Locations.Location location, System.Action<NorveNex.Models.Locations.Location> completion)
        {
            // The verification page reports success and the RegistrationUser to use later. A
            // failure pops one page off currentPage's stack, which ends the flow.
            await currentPage.Navigation.PushAsync(new NorveNex.UI.ReusableControls.PatientSelection.PatientVerificationPage(AppResources.AddLocation_Desc, location, async (succeeded, newUser) =>
            {
                if (succeeded == true)
                {
                    await ShowTermsOfUse(currentPage, location, newUser, completion);
                }
                else
                {
                    await currentPage.Navigation.PopAsync();
                }
            }));
        }

        private static async System.Threading.Tasks.Task ShowTermsOfUse(Xamarin.Forms.Page currentPage, NorveNex.Models.Locations.Location location, NorveNex.Models.Registration.RegistrationUser newUser, System.Action<NorveNex.Models.Locations.Location> completion)
        {
            // The terms are requested for the selected location's identifier. On error only an
            // alert is shown, and the pushed pages stay on the stack.
            NorveNex.Models.GlobalID.LegalDocument legalDocument = await NorveNex.Models.ServiceRequests.Registration.GetCurrentTermsOfUseResponse.GetCurrentTermsOfUse(location.DataExchangeIdentifier);
            if (legalDocument.IsError)
            {
                await currentPage.DisplayAlert("Error", legalDocument.ErrorMessage, "OK");
            }
            else
            {
                // The document's ID is stored on the same newUser object that is passed on to
                // AddPharmacy. Accepting the document runs the lambda below.
                newUser.GlobalTermsOfUseID = legalDocument.ID;
                await currentPage.Navigation.PushAsync(
                    NorveNex.UI.LegalDocumentUI.LegalDocumentModal.Create(NorveNex.Models.GlobalID.LegalDocumentType.TermsOfUse, true, legalDocument.Content, async () =>
                    {
                        await AddPharmacy(currentPage, newUser, location, completion);
                    },
                    false));
            }
        }

        private static async System.Threading.Tasks.Task AddPharmacy(Xamarin.Forms.Page currentPage, NorveNex.Models.Registration.RegistrationUser newUser, NorveNex.Models.Locations.Location location, System.Action<NorveNex.Models.Locations.Location> completion)
        {
            await (Xamarin.Forms.DependencyService.Get<NorveNex.DependencyServices.ILoadingScreen>() as NorveNex.DependencyServices.ILoadingScreen).ShowLoadingScreen("Adding Pharmacy...");

            // The null-conditional chains mean a missing session, user data, PersonID or location
            // yields null arguments, which are passed to the request as they are.
            string patientId = NorveNex.Models.Security.User.UserSession.GetUserSession()?.UserData?.NorveNexPatientID;
            NorveNex.Models.ServiceRequests.BaseResponseJSONArray<NorveNex.Models.ServiceRequests.LocationServices.AddPatientPharmacyResponse> response = await NorveNex.Models.ServiceRequests.LocationServices.AddPatientLocationRequest.AddLocationToPatient(patientId, newUser?.PersonID?.ToString(), location?.DataExchangeIdentifier);

            await (Xamarin.Forms.DependencyService.Get<NorveNex.DependencyServices.ILoadingScreen>() as NorveNex.DependencyServices.ILoadingScreen).HideLoadingScreen();

            // On failure the alert is the only outcome: no page is popped and completion is not
            // invoked.
            if (response.IsError)
            {
                await currentPage.DisplayAlert("Error", response.ErrorMessage, "OK");
            }
            else
            {
                // A second loading screen covers the whole download, so the next request only
                // starts after the add has succeeded.
                await (Xamarin.Forms.DependencyService.Get<NorveNex.DependencyServices.ILoadingScreen>() as NorveNex.DependencyServices.ILoadingScreen).ShowLoadingScreen("Downloading Pharmacy Information...");
                await DownloadInfoFor(newUser?.PersonID?.ToString(), location?.DataExchangeIdentifier);
                await (Xamarin.Forms.DependencyService.Get<NorveNex.DependencyServices.ILoadingScreen>() as NorveNex.DependencyServices.ILoadingScreen).HideLoadingScreen();
                // The flow's pages are popped back to currentPage before completion receives the
                // added location.
                await Utilities.ContentPageUtilities.PopToPage(currentPage);
                completion?.Invoke(location);
            }
        }

        /// <summary>
        /// Settings are awaited first. The device status update is then called without awaiting it.
        /// The profile download, notification enrollment and message fetch run in order on a
        /// thread-pool task, which is awaited as a whole.
        /// </summary>
        private static async System.Threading.Tasks.Task DownloadInfoFor(string DorlarenPersonId, string DataExchangeIdentifier)
        {
            await NorveNex.Models.Settings.SettingsRequest.Settings();
            NorveNex.Models.Device.UpdateDeviceStatusInfoRequest.UpdateDeviceStatusInfo();
            await System.Threading.Tasks.Task.Run(async () =>
            {
                await NorveNex.Models.Patients.Profile.ProfileInfoManager.DownloadProfileInfo();
                NorveNex.Models.ServiceRequests.PushNotifications.EnrollNotificationRequest.EnrollNotifications();
                // Messages are fetched only for the given person and location identifier, which
                // can be null when the caller's values were missing.
                await NorveNex.Models.Messaging.SyncMessagesRequest.FetchRecentMessagesForPatient(DorlarenPersonId, DataExchangeIdentifier, true);
            });
        }
    }
}
