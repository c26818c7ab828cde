using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using NorveNex.DependencyServices;
using NorveNex.Models.Patients;
using NorveNex.UI.Medication;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using NorveNex.Models.Messaging;
using NorveNex.UI.Wizards;

namespace NorveNex.UI.Onboarding
{
    public class NotificationPermissions : BaseWizardPage
    {
        async void NativeNotificationPermissionRequest(object s, EventArgs e, Action completion)
        {
            bool notificationsEnabled = false;

            if(Device.RuntimePlatform == "Android")
            {
                // Show explanation pop-up
                bool response = await DisplayAlert(AppResources.Notification_Permission_Title, AppResources.Notification_Permission_Android_Message, AppResources.Enable, AppResources.Disable);

                if(response && await PermissionManager.GetNotificationStatus() == Mobile.XamarinLib.DevicePermissions.PermissionStatus.Granted)
                {
                    notificationsEnabled = true;
                }
                else if(response)
                {
                    bool enable = await DisplayAlert(AppResources.Notification_Permissions_Enable_Notifications, AppResources.Notification_Permissions_Android_Explanation, AppResources.Enable, AppResources.Cancel);
                    if(enable)
                    {
                        notificationsEnabled = await DependencyService.Get<IPermissions>().RequestNotificationPermission();
                        await Task.Delay(1);
                    }
                }
            }
            else
            {
                notificationsEnabled = await DependencyService.Get<IPermissions>().RequestNotificationPermission();
            }

            if(!notificationsEnabled)
            {
                await DisableNotifications(completion);
            }
            else
            {
                PermissionsController.CompleteOnboarding();

                completion?.Invoke();
            }

            await AppCenter.GetInstallIdAsync();
            SyncMessagesRequest.FetchAndSyncMessages(null, null, true, null);
        }

        public async Task DisableNotifications(Action completion)
        {
            string explanation = AppResources.Notification_Permissions_Disable_Explanation;

            if (Device.RuntimePlatform == "Android")
            {
                bool disable = await DisplayAlert(AppResources.Notification_Permissions_Disable, explanation + AppResources.Notification_Permissions_Disable_Android, AppResources.Disable, AppResources.Cancel);
                if (disable)
                {
                    await DependencyService.Get<IPermissions>().RequestNotificationPermission();
                    await Task.Delay(1);
                }
            }
            else
            {
                await DisplayAlert(AppResources.Notification_Permissions_Disable, explanation + AppResources.Notification_Permissions_Disable_iOS, AppResources.Okay);
            }

            PermissionsController.CompleteOnboarding();

            completion?.Invoke();

            NotificationService.CheckForNewMessagesEvery(1);
        }
    }
}
