/*
 * Signs the user out: Logout records an onboarding audit event, resets navigation to a fresh
 * MainMenu, logs the caller, and then wipes local user data. This order takes the old pages off
 * the stack before their data is removed. DeleteAccountAsync sends the delete request and logs out
 * only if that call does not throw.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using NorveNex.ServiceRequests.Account;
using NorveNex.DependencyServices;
using NorveNex.Models.Security.User;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Device;
using NorveNex.Models.Locations;
using NorveNex.Models.Medication;
using NorveNex.Models.Security;
using NorveNex.UI;
using Serilog;
using Xamarin.Forms;

namespace NorveNex.Models
{
    class AccountManager
    {
        /// <summary>
        /// Recomputed from the current session on every read, not cached.
        /// </summary>
        public static bool UserIsLoggedIn => UserSession.GetUserSession() != null;

        /// <summary>
        /// The compiler fills method with the caller's name, so a call from DeleteAccountAsync logs
        /// From: DeleteAccountAsync.
        /// </summary>
        public static async Task Logout([CallerMemberName] string method = "", LogoutNavigateToPage navigateTo = LogoutNavigateToPage.MainMenu)
        {
            AuditOnboardingEventRequest.AuditOnboardingEvent(OnboardingEvent.NavigateToLogin);
            await PopToLoginPage();
            Log.Information("AccountManager.Logout Called, From: {method}", method);
            PerformLogoutDataOps();
        }

        static async Task PopToLoginPage()
        {
            INavigation navigation = App.Current.MainPage.Navigation;
            // Despite its name, this is the top page (index Count - 1). With a stack [A, B, C],
            // the loop removes A and B, MainMenu is inserted before C, and PopAsync leaves
            // [MainMenu]. An empty stack makes ElementAt throw.
            Page firstPageInStack = navigation.NavigationStack.ElementAt(navigation.NavigationStack.Count - 1);
            while (navigation.NavigationStack.ElementAt(0) != firstPageInStack)
            {
                navigation.RemovePage(navigation.NavigationStack.ElementAt(0));
            }
            Page loginPage = new MainMenu(false); //login required = false
            navigation.InsertPageBefore(loginPage, firstPageInStack);
            await navigation.PopAsync();
        }

        public static void PerformLogoutDataOps()
        {
            try
            {
                // A failure here is only written to the console, so the local wipe below still
                // runs.
                UpdateDeviceStatusInfoRequest.UpdateDeviceStatusInfo(true); //Indicate via service the device is logged out
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            };
            PIN.ClearPIN();
            AuthenticationSettings.Reset();
            LocationManager.RemoveLocationImages();
            MedicationDetail.RemoveMedicationImages();
            Messaging.Attachment.DeleteAttachmentsFromDisk();
            UserSession.WipeUserSession();
            DependencyService.Get<ILocalNotificationService>().RemoveLocalNotifications();
            AppCenter.SetUserId(DeviceID.GetDeviceID());
            RealmManager.RemoveAll(false);
        }

        public static async Task DeleteAccountAsync()
        {
            await DeleteAccount.SendRequest();
            await Logout();
        }
    }
}
