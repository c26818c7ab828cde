/*
 * Shows the account settings list: navigation entries that push other pages, plus four permission
 * switches. The switches are refreshed from the device's permission status each time the page
 * appears and each time the App sends "OnResume". When the user flips a switch, ProcessToggle
 * reads the current status first. If the status is already known, it sends the user to the app's
 * system settings; otherwise it asks the device for the permission.
 */
using System;

using Xamarin.Forms;
using Telerik.XamarinForms.ConversationalUI;
using NorveNex.UI.ReusableControls;
using System.Threading.Tasks;
using NorveNex.DependencyServices;
using NorveNex.UI.ReusableControls.ButtonList;
using NorveNex.UI.UIStandards;
using Mobile.XamarinLib.DevicePermissions;
using Realms;

using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : EVVORIOThemedContentPage
    {
        #pragma warning disable IDE1006 // Naming Styles
        /// <summary>
        /// ProcessToggle casts these values straight to the library's Permission enum, so each
        /// number must equal the value of the matching library member. Notifications is never cast;
        /// it goes through PermissionManager instead.
        /// </summary>
        private enum Permission
        {
            Notifications = 0,
            Camera = 2,
            Photos = 7,
            Contacts = 3
        }
        #pragma warning restore IDE1006 // Naming Styles
        /// <summary>
        /// Counts calls to DebugMenu and goes back to zero every tenth call.
        /// </summary>
        int debugMenuCounter;
        private EVVORIOButtonCell[] settingsButtonList;
        private EVVORIOButtonCell NotificationPermissionToggle;
        private EVVORIOButtonCell PhotoPermissionToggle;
        private EVVORIOButtonCell CameraPermissionToggle;
        private EVVORIOButtonCell ContactsPermissionToggle;

        public SettingsPage()
        {
            InitializeComponent();
            // Must run before DisplayButtons, because it fills settingsButtonList, which is null
            // until then.
            PopulateButtonList();
            buttonList.DisplayButtons(settingsButtonList);
            BackgroundColor = buttonList.BackgroundColor;
            // The user may change permissions in system settings while the app is in the
            // background, so the switches are re-read when the app resumes.
            MessagingCenter.Subscribe<App>(this, "OnResume", (sender) =>
            {
                RefreshToggles();
            });
        }

        private void PopulateButtonList()
        {
            NotificationPermissionToggle = new EVVORIOButtonCell("Enable Notifications", true, null,
                async (switchOn) =>
                {
                    // Polling for new messages starts only when ProcessToggle returns true for the
                    // notification switch.
                    bool result = await ProcessToggle(switchOn, Permission.Notifications);
                    if (result)
                    {
                        NotificationService.CheckForNewMessagesEvery(1);
                    }
                    return result;
                });
            PhotoPermissionToggle = new EVVORIOButtonCell("Enable Photo Access", true, null,
                async (switchOn) =>
                {
                    return await ProcessToggle(switchOn, Permission.Photos);
                });
            CameraPermissionToggle = new EVVORIOButtonCell("Enable Camera Access", true, null,
                async (switchOn) =>
                {
                    return await ProcessToggle(switchOn, Permission.Camera);
                });
            ContactsPermissionToggle = new EVVORIOButtonCell("Enable Contacts Access", true, null,
                async (switchOn) =>
                {
                    return await ProcessToggle(switchOn, Permission.Contacts);
                });

            settingsButtonList = new[] {
                new EVVORIOButtonCell ("Manage Patients", false, async () => {
                    // A location has to be chosen first; the patients page is pushed from the
                    // callback with that location.
                    await ExistingLocationSelectionPage.ChooseLocation(Navigation, (location) =>
                    {
                        Navigation.PushAsync (new ManagePharmaciesAndPatients (ManageTypeEnum.ManageType.FamilyMember, location));
                    }, AppResources.LocationSelectionPage_ManagePatients_InstructionText);
                }, null),
                new EVVORIOButtonCell ("Manage Pharmacies", false, () => {
                    Navigation.PushAsync (new ManagePharmaciesAndPatients (ManageTypeEnum.ManageType.Pharmacy));
                }, null),
                NotificationPermissionToggle,
                PhotoPermissionToggle,
                CameraPermissionToggle,
                ContactsPermissionToggle,
                new EVVORIOButtonCell ("Delete Account", false, () => {
                    Navigation.PushAsync (new DeleteAccountPage ());
                }, null),
                new EVVORIOButtonCell ("Change Password", false, () => {
                    Navigation.PushAsync (new ChangePasswordPage ());
                }, null),
                new EVVORIOButtonCell ("Change Email", false, () => {
                    Navigation.PushAsync (new ChangeEmailPage ());
                }, null),
                new EVVORIOButtonCell ("Logout", false, () => {
                    Navigation.PushAsync (new LogoutConfirmationPage ());
                }, null),

            };
        }
        /// <summary>
        /// Sets each switch to true only when its permission status is Granted. Notifications are
        /// read through PermissionManager; the other three go through Permissions.CheckPermission.
        /// </summary>
        private async void RefreshToggles()
        {
            NotificationPermissionToggle.SetToggleWithoutAction(await PermissionManager.GetNotificationStatus() == Mobile.XamarinLib.DevicePermissions.PermissionStatus.Granted);
            PhotoPermissionToggle.SetToggleWithoutAction(await Permissions.CheckPermission(Mobile.XamarinLib.DevicePermissions.Permission.Photos) == Mobile.XamarinLib.DevicePermissions.PermissionStatus.Granted);
            CameraPermissionToggle.SetToggleWithoutAction(await Permissions.CheckPermission(Mobile.XamarinLib.DevicePermissions.Permission.Camera) == Mobile.XamarinLib.DevicePermissions.PermissionStatus.Granted);
            ContactsPermissionToggle.SetToggleWithoutAction(await Permissions.CheckPermission(Mobile.XamarinLib.DevicePermissions.Permission.Contacts) == Mobile.XamarinLib.DevicePermissions.PermissionStatus.Granted);
        }

        private async Task<bool> ProcessToggle(bool switchOn, Permission permission)
        {
            Mobile.XamarinLib.DevicePermissions.PermissionStatus status;
            // Notification status comes from its own API. Every other value is cast to the library
            // enum by its number.
            if (permission == Permission.Notifications)
            {
                status = await PermissionManager.GetNotificationStatus();
            }
            else
            {
                status = await Mobile.XamarinLib.DevicePermissions.Permissions.CheckPermission((Mobile.XamarinLib.DevicePermissions.Permission)permission);
            }
            // Any status other than Unknown means the app cannot change the permission itself. The
            // user is offered the app's settings page instead, and the method returns the opposite
            // of switchOn. For example, switching on while the status is Granted returns false.
            if(status != Mobile.XamarinLib.DevicePermissions.PermissionStatus.Unknown)
            {
                bool success = await DisplayAlert("Warning",
                    "To change this, you must go to the settings for NorveNex. Would you like to do that now?", 
                    "Yes", "No");
                if (success) 
                {
                    Mobile.XamarinLib.DevicePermissions.Permissions.OpenAppSettings();
                }
                return switchOn == false;
            }
            if (switchOn)
            {
                // Reached only when the status is Unknown and the user is switching on. The method
                // returns true only if the request comes back Granted.
                if (permission != Permission.Notifications)
                {
                    if ((await Mobile.XamarinLib.DevicePermissions.Permissions.RequestPermission((Mobile.XamarinLib.DevicePermissions.Permission)permission)) == Mobile.XamarinLib.DevicePermissions.PermissionStatus.Granted)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    return await PermissionManager.RequestNotificationPermission();
                }
            }
            // Unknown status and switching off: nothing is requested, and false is returned.
            return switchOn;
        }

        protected override void OnAppearing()
        {
            // RefreshToggles is async void and is not awaited, so the bar colors below are set
            // before the switches update.
            RefreshToggles();
            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = ColorConstants.NavigationBarPrimaryColor;
            ((NavigationPage)Application.Current.MainPage).BarTextColor = ColorConstants.NavigationBarGrayColor;
            // Colors the separator to match the list background, so the separator blends into the
            // list.
            navBarSeparator.Color = buttonList.BackgroundColor;
        }

        async void DebugMenu(object sender, EventArgs args)
        {
            debugMenuCounter++;
            // Only the tenth call shows the alert. The counter is reset before the alert is
            // awaited, so the next cycle starts from zero.
            if (debugMenuCounter == 10)
            {
                debugMenuCounter = 0;
                await DisplayAlert("Debug Menu", "Do you wish to crash the app?", "Crash!", "Cancel");
            }
        }
    }
}
