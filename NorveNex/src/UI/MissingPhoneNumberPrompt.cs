/*
 * Pushes a wizard page for a user whose cell phone number is missing or wrong. The page offers two
 * actions: calling the primary location, or retrying to fetch the account's validation phone
 * numbers. NoPhoneNumber and WrongPhoneNumber differ only in the page-type string they pass to
 * Prompt. On retry, a logged-in user goes through GetUserInfo; anyone else goes through
 * RetryRegistrationLookup, which uses the fields held on the shared RegistrationController
 * instance. Both paths hand the phone number list to the caller's completion, or show an error
 * alert instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.DependencyServices;
using NorveNex.Models;
using NorveNex.Models.Locations;
using NorveNex.Models.Registration;
using NorveNex.Models.ServiceRequests.Security;
using NorveNex.Models.Utility;
using NorveNex.UI.Registration.OnboardingWizard;
using NorveNex.UI.UIStandards;
using NorveNex.UI.Wizards;
using Xamarin.Forms;

namespace NorveNex.UI
{
    public static class MissingPhoneNumberPrompt
    {
        public const string NO_CELL_PHONE_PAGE_TYPE = "NoCellPhonePage";
        public const string WRONG_NUMBER_PAGE_TYPE = "WrongNumberPage";

        public static async Task NoPhoneNumber(Action<List<ValidationPhoneNumber>> completion, bool hasBackButton = true, bool hasLogoutButton = false)
        {
            await Prompt(NO_CELL_PHONE_PAGE_TYPE, completion, hasBackButton, hasLogoutButton);
        }

        public static async Task WrongPhoneNumber(Action<List<ValidationPhoneNumber>> completion, bool hasBackButton = true, bool hasLogoutButton = false)
        {
            await Prompt(WRONG_NUMBER_PAGE_TYPE, completion, hasBackButton, hasLogoutButton);
        }

        private static async Task Prompt(string baseWizardTitle, Action<List<ValidationPhoneNumber>> completion, bool hasBackButton = true, bool hasLogoutButton = false)
        {
            // The page-type string becomes the wizard page's title argument. The first button
            // always dials the primary location through CallPharmacy.
            var page = new BaseWizardPage(baseWizardTitle, new ExplanationContentArea(), hasBackButton);
            page.ButtonClicked += CallPharmacy;
            page.Button2BackgroudColor = ColorConstants.ButtonPrimaryColor7;
            // The async lambda runs as an event handler, so exceptions thrown by either path are
            // not returned to Prompt's caller. Prompt completes as soon as the page is pushed.
            page.Button2Clicked += async (object s, BaseWizardPageButtonClickEventArgs e) =>
            {
                if (AccountManager.UserIsLoggedIn)//if user is logged in, this person had an account before, so check their credentials again
                    await GetUserInfo(completion);
                else
                    await RetryRegistrationLookup(completion);//if user is not logged in, this person had to register for an account, so check with registrationlookup
            };
            if (hasLogoutButton)
                LoginUtilities.AddLogoutButtonIfNeeded(page);

            await App.Current.MainPage.Navigation.PushAsync(page);
        }

        private static async Task RetryRegistrationLookup(Action<List<ValidationPhoneNumber>> completion)
        {
            // The loading screen supplies the cancellation token passed to the lookup. The
            // registration fields must be filled beforehand; DateOfBirth.Value throws if it has no
            // value.
            await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(AppResources.LoadingMessage_CheckingAccountInfo,
                async (token) =>
                {
                    RegistrationController reg = RegistrationController.RegistrationControllerInstance;

                    var result = await RegistrationService.RegistrationLookup(new RegistrationLookupRequest(reg.FirstName, reg.LastName, reg.DateOfBirth.Value, reg.CellPhoneNumber, reg.EmailAddress, reg.LocationDEI, reg.PioneerPersonID), token);

                    await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                    // When HandleResponse returns true, the response has already been dealt with
                    // and nothing more runs. Its action retries the lookup recursively unless
                    // didPopWaitTimeSecondsPage returns true. That call gets the first stacked
                    // BaseWizardPage whose ResourceTypeName is PatientInformationExplanationPage,
                    // or null if there is none.
                    if (await result.HandleResponse(App.Current.MainPage, null, LoginUtilities.GenerateActionHandler<RegistrationLookupResponse>(async () =>
                            {
                                if (!await LoginUtilities.didPopWaitTimeSecondsPage(App.Current.MainPage.Navigation.NavigationStack.ToList().Where(p => p is BaseWizardPage && ((BaseWizardPage)p).ResourceTypeName == "PatientInformationExplanationPage").FirstOrDefault()))
                                    await RetryRegistrationLookup(completion);

                            })))
                        return;

                    var resp = result.Result;
                    if (resp == null)
                        return;

                    // Only AccountAlreadyExists carries phone numbers. Any other response type is
                    // reported as a failed account check.
                    if (resp.ResponseType == RegistrationLookupResponseType.AccountAlreadyExists)
                    {
                        // A null list shows the no-number error. An empty list is still passed to
                        // completion, unlike in GetUserInfo, which requires at least one entry.
                        List<ValidationPhoneNumber> phonenumbers = resp?.ValidationPhoneNumbers;

                        if (phonenumbers != null)
                            completion?.Invoke(phonenumbers);
                        else
                            await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Errors_NoPhoneNumberReturned, AppResources.Okay);
                    }
                    else
                    {
                        await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Errors_AccountCheckFailed, AppResources.Okay);
                    }
                });

        }

        /// <summary>
        /// Declared async void because it is attached directly as the page's ButtonClicked handler.
        /// The location's extension is dialed together with its number.
        /// </summary>
        private static async void CallPharmacy(object sender, BaseWizardPageButtonClickEventArgs args)
        {
            Location location = LocationManager.GetPrimaryLocation();

            // A missing primary location and a blank phone number both fall through to the same
            // error alert.
            if (!string.IsNullOrEmpty(location?.PhoneNumber))
            {
                await PhoneNumberUtilities.CallPhoneNumber(location.PhoneNumber, location.PhoneExtension);
            }
            else
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Errors_LocationPhoneNotFound, AppResources.Okay);
            }
        }

        private static async System.Threading.Tasks.Task GetUserInfo(Action<List<ValidationPhoneNumber>> completed)
        {
            GetUserInfoResponse response = null;

            // Set by the cancel callback. A cancelled check skips both hiding the loading screen
            // here and every alert below, and completion is not called.
            bool userCanceled = false;

            await DependencyService.Get<ILoadingScreen>().PerformCancellableTask(AppResources.LoadingMessage_CheckingAccountInfo, async (ct) =>
            {
                response = await GetUserInfoRequest.GetUserInfo(ct);
            }, () => {
                userCanceled = true;
            });

            if (!userCanceled)
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

            if (response == null || response.IsError || userCanceled)
            {
                if (!userCanceled)
                {
                    // With no response at all, the generic account-check message is shown;
                    // otherwise the server's own error text is shown.
                    var errorMessage = response != null ? response.ErrorMessage : AppResources.Errors_AccountCheckFailed;
                    await App.Current.MainPage.DisplayAlert(AppResources.Error, errorMessage, AppResources.Okay);
                }
            }
            else
            {
                // Completion runs only when at least one validation number exists. A null or empty
                // list shows the no-number error.
                if (response?.AccountUser?.ValidationPhoneNumbers != null && response?.AccountUser?.ValidationPhoneNumbers?.Count > 0)//only if we have ValidationPhoneNumbers, will we show this page at all
                {
                    completed?.Invoke(response?.AccountUser?.ValidationPhoneNumbers);
                }
                else//their validations kept saying no phone numbers, so server must really really not have any
                    await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Errors_NoPhoneNumberReturned, AppResources.Okay);

            }
        }

    }
}
