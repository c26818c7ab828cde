/*
 * Shows an onboarding wizard page that explains notification permission and routes the user's
 * choice into an enable path or a decline path. The first button records that permission was asked
 * and runs the native request. On Android, alerts are shown before the system prompt. When that
 * request does not end with notifications enabled, it hands off to DisableNotifications. Both
 * paths mark onboarding complete and invoke the completion callback. The enable path then fetches
 * the install id and syncs messages once, while the decline path starts the periodic message
 * check.
 */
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
        /// <summary>Whether the user was asked for notification permission before this page.</summary>
        public bool HasAskedBefore { get; }

        /// <summary>
        /// Shorthand overload: not asked before, no logout button, and the default resource prefix.
        /// </summary>
        public NotificationPermissions(bool hasBackButton, Action completion)
            : this(hasBackButton, false, false, completion)
        {
        }

        /// <summary>
        /// An explanation page (texts from the resource keys prefixed with resourceTypeName): its first
        /// button asks for the permission, its second declines; both then run the completion.
        /// </summary>
        public NotificationPermissions(bool hasBackButton, bool hasAskedBefore, bool hasLogoutButton, Action completion, string resourceTypeName = "Notification_Permissions")
            : base(resourceTypeName, new ExplanationContentArea(), hasBackButton)
        {
            HasAskedBefore = hasAskedBefore;
            if (hasLogoutButton)
            {
                Models.Utility.LoginUtilities.AddLogoutButtonIfNeeded(this);
            }
            ButtonClicked += (s, e) =>
            {
                // The ask is recorded before any alert or system prompt, so it is kept even if the
                // user then declines.
                new Models.Permissions.PermissionManager().NotificationPermissionsAsked();
                NativeNotificationPermissionRequest(s, e, completion);
            };
            // The second button skips the native request and goes straight to the decline path.
            Button2Clicked += async (s, e) => await DisableNotifications(completion);
        }

        /// <summary>
        /// Only notificationsEnabled decides the outcome; it starts false and is set only where the
        /// platform reports or grants permission.
        /// </summary>
        async void NativeNotificationPermissionRequest(object s, EventArgs e, Action completion)
        {
            bool notificationsEnabled = false;

            if(Device.RuntimePlatform == "Android")
            {
                // Show explanation pop-up
                bool response = await DisplayAlert(AppResources.Notification_Permission_Title, AppResources.Notification_Permission_Android_Message, AppResources.Enable, AppResources.Disable);

                // Example: the user taps Enable and the status is already Granted, so no further
                // prompt is shown and the flow goes straight to completion.
                if(response && await PermissionManager.GetNotificationStatus() == Mobile.XamarinLib.DevicePermissions.PermissionStatus.Granted)
                {
                    notificationsEnabled = true;
                }
                else if(response)
                {
                    // Tapping Cancel here leaves notificationsEnabled false, so the flow falls
                    // through to the decline path.
                    bool enable = await DisplayAlert(AppResources.Notification_Permissions_Enable_Notifications, AppResources.Notification_Permissions_Android_Explanation, AppResources.Enable, AppResources.Cancel);
                    if(enable)
                    {
                        notificationsEnabled = await PermissionManager.RequestNotificationPermission();
                        await Task.Delay(1);
                    }
                }
            }
            else
            {
                // Platforms other than Android get no explanation alert; the system request is
                // made directly.
                notificationsEnabled = await PermissionManager.RequestNotificationPermission();
            }

            // Tapping Disable in the first Android alert also lands here. DisableNotifications
            // completes onboarding and invokes completion itself, so completion runs once on
            // either branch.
            if(!notificationsEnabled)
            {
                await DisableNotifications(completion);
            }
            else
            {
                PermissionsController.CompleteOnboarding();

                completion?.Invoke();
            }

            // This runs after completion has been invoked. The install id is awaited before the
            // one-time message sync starts.
            await AppCenter.GetInstallIdAsync();
            SyncMessagesRequest.FetchAndSyncMessages(null, null, true, null);
        }

        /// <summary>
        /// Public, so it is also awaited directly by the second button. It shows a
        /// platform-specific explanation and then always completes onboarding.
        /// </summary>
        public async Task DisableNotifications(Action completion)
        {
            string explanation = AppResources.Notification_Permissions_Disable_Explanation;

            if (Device.RuntimePlatform == "Android")
            {
                // The Android message is the shared explanation followed by Android-specific text.
                bool disable = await DisplayAlert(AppResources.Notification_Permissions_Disable, explanation + AppResources.Notification_Permissions_Disable_Android, AppResources.Disable, AppResources.Cancel);
                if (disable)
                {
                    await PermissionManager.RequestNotificationPermission();
                    await Task.Delay(1);
                }
            }
            else
            {
                await DisplayAlert(AppResources.Notification_Permissions_Disable, explanation + AppResources.Notification_Permissions_Disable_iOS, AppResources.Okay);
            }

            // Reached whether the user confirmed or cancelled the alert above.
            PermissionsController.CompleteOnboarding();

            completion?.Invoke();

            // Only the decline path starts the periodic message check; the enable path instead
            // syncs messages once.
            NotificationService.CheckForNewMessagesEvery(1);
        }
    }
}
