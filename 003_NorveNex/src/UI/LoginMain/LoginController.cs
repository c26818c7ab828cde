/*
 * Opens the sign-in page, either as a page handed back to the caller or pushed onto the current
 * navigation stack, and checks a username and password against the service inside a cancellable
 * loading screen. If the user cancels, cached Realm data is removed and the result is ignored.
 * Otherwise the loading screen is hidden and the response, together with the password, is passed
 * to LoginUtilities.CheckLoginResponse.
 */
using NorveNex.UI.LoginMain;
using System.Threading.Tasks;
using Xamarin.Forms;
using Serilog;
using System;
using Xamarin.Essentials;
using NorveNex.Models.ServiceRequests.Security;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Utility;
using NorveNex.DependencyServices;
using Realms;
using NorveNex.UI.Profile;

namespace NorveNex.UI.LoginMain
{
    public class LoginController
    {
        public static string PageName { get { return "LoginPage"; } }

        public Page GetLoginPage(string username = null)
        {
            return new Login(username);
        }

        #region Navigation
        public async Task ShowLogin(string username=null)
        {         
            await App.Current.MainPage.Navigation.PushAsync(new Login(username));
        }
        #endregion
        #region User Authentication  

        public async Task CheckUsersCredentials(string usernameText, string passwordText)
        {
            // Set only by the cancel callback; when it is true, the response is never checked.
            var userCanceled = false;
            // Starts as an empty result so it is not null even if the request delegate never
            // assigns it.
            var response = new AuthenticationResult();

            await DependencyService.Get<ILoadingScreen>().PerformCancellableTask("Signing In...", async ct =>
            {
                response = await ValidateCredentialsRequest.ValidateCredentials(usernameText, passwordText, ct);
            }, () =>
            {
                RealmManager.RemoveAll(false);
                userCanceled = true;
            });

            if (!userCanceled)
            {
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                await LoginUtilities.CheckLoginResponse(response, passwordText);
            }
        }

        #endregion
    }
}
