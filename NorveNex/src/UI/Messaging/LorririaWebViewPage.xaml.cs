/*
 * Shows a web view page that opens the Lorriria site with the app's current session. The
 * constructor builds the page URL once from the session access token, refresh token, client id and
 * realm. LaunchLorriria retries a user mapping call when the last recorded attempt failed, then
 * pushes the page. While the page is on screen, Android resizes the window for the soft keyboard
 * instead of panning.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.Models.Messaging;
using NorveNex.Models.ServiceRequests;
using NorveNex.ServiceRequests;
using NorveNex.ServiceRequests.Messaging;
using NorveNex.UI.ReusableControls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Messaging
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LorririaWebViewPage : EVVORIOThemedContentPage
    {
        private const string Mode = "Patient";

        public LorririaWebViewPage()
        {
            InitializeComponent();
            
            // The URL is fixed at construction, so a token renewed while the page is open does not
            // reach the web view; both tokens travel as query parameters.
            webView.Source =
                $"{BaseURLManager.Lorriria}?viewMode={Mode}&access_token={Models.Security.User.UserSession.GetSessionToken()}&client_id={TokenManager.ClientId}&realm={TokenManager.Realm}&refresh_token={Models.Security.RefreshToken.Get()}";

        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            if(Device.RuntimePlatform == Device.Android)
                Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);

        }

        /// <summary>
        /// Pan mode is restored on leaving, because the setting applies to the whole application
        /// and not only to this page.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            
            if(Device.RuntimePlatform == Device.Android)
                Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan);
        }

        public static async Task LaunchLorriria()
        {
            try
            {
                var lastLorririaUserMappingResult = RealmManager.All<LastLorririaUserMappingResult>().FirstOrDefault();
                // With no stored mapping result the comparison is null == false, which is false,
                // so the mapping call runs only after a recorded failure.
                if (lastLorririaUserMappingResult?.CallMadeSuccessfully == false)
                {
                    // The call is not awaited, so navigation does not wait for it.
                    LorririaMapUsersRequest.PutLorririaMapUsers();   
                }
                
                await App.Current.MainPage.Navigation.PushAsync(new LorririaWebViewPage());
            }
            catch (Exception e)
            {
                // Any exception from the lookup or the navigation is shown to the user as an alert
                // with its message.
                await App.Current.MainPage.DisplayAlert(AppResources.Error, e.Message, AppResources.Dismiss);
            }
        }
    }
}
