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

        /// <summary>
        /// Takes up a hosted (browser) sign-in. A new login result's tokens become the session; with no
        /// result (null) the session already held is used, e.g. after the registration wizard linked a
        /// pharmacy patient to the signed-in account. Then the NorveNex token and, when refreshUserInfo,
        /// the account's user data are fetched for it; when showHome, the sign-in continues with the
        /// initial download and Home as a password login does.
        /// </summary>
        public static async Task ProcessLoginResult(IdentityModel.OidcClient.LoginResult loginResult, bool showHome, bool refreshUserInfo)
        {
            if (loginResult != null && !loginResult.IsError)
            {
                Models.Security.User.UserSession.SetUserSession(new Models.Security.User.UserSession { Token = loginResult.AccessToken, IdentityToken = loginResult.IdentityToken });
                Models.Security.RefreshToken.Save(loginResult.RefreshToken);
            }

            await NorveNex.ServiceRequests.TokenManager.GetAndStoreNorveNexToken();

            if (refreshUserInfo)
            {
                await GetUserInfoRequest.GetUserInfo();
            }

            if (showHome)
            {
                await LoginUtilities.SettingsPinCreation(AppResources.LoadingMessage_DownloadingAccountInfo);
            }
        }

        #endregion
    }
}
