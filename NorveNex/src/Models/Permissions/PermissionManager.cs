/*
 * Wraps the platform permission service to report permission states, request permissions and
 * decide when to prompt for notifications again; the service is fetched from the Xamarin.Forms
 * DependencyService on first use. The last notification prompt time lives in a Realm
 * OnboardingStatus row that ShouldAskForNotificationPermissions reads and
 * NotificationPermissionsAsked writes, so the latter belongs after a prompt is shown. Once the
 * notification status changes, NotificationPermissionsUpdated enrolls for push and refreshes
 * device status, depending on which kinds of locations exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mobile.XamarinLib.DevicePermissions;
using NorveNex.DependencyServices;
using NorveNex.Models.Device;
using NorveNex.Models.Locations;
using NorveNex.Models.ServiceRequests.PushNotifications;
using NorveNex.Models.Settings;
using NorveNex.ServiceRequests.PushNotifications;
using Xamarin.Forms;

namespace NorveNex.Models.Permissions
{
    public class PermissionManager
    {
        /// <summary>
        /// Minimum days since the last recorded ask before ShouldAskForNotificationPermissions
        /// returns true again.
        /// </summary>
        private const int DaysBetweenAsk = 30;
        private readonly Lazy<IPermissions> _permission = new Lazy<IPermissions>(() =>
            DependencyService.Get<IPermissions>());

        public PermissionStatus NotificationStatus => _permission.Value.NotificationStatus;

        /// <summary>
        /// Restricted counts as granted for notifications only; every other permission requires
        /// Granted.
        /// </summary>
        public bool NotificationsGranted => NotificationStatus == PermissionStatus.Granted ||
                                            NotificationStatus == PermissionStatus.Restricted;

        public PermissionStatus CameraStatus => _permission.Value.CameraStatus;

        public bool CameraGranted => CameraStatus == PermissionStatus.Granted;

        public PermissionStatus PhotoStatus => _permission.Value.PhotoStatus;

        public bool PhotosGranted => PhotoStatus == PermissionStatus.Granted;

        public PermissionStatus ContactsStatus => _permission.Value.ContactsStatus;

        public bool ContactsGranted => ContactsStatus == PermissionStatus.Granted;

        public PermissionStatus StorageStatus => _permission.Value.StorageStatus;

        public bool StorageGranted => StorageStatus == PermissionStatus.Granted;

        public Task<bool?> RequestPermission(DevicePermission permission, bool provisional = false) => _permission.Value.RequestPermission(permission, provisional);

        /// <summary>
        /// Returns whether the dialogs were shown. Notifications are requested alone with
        /// provisional set, then the remaining permissions together, and Notifications is removed
        /// from the caller's list. Example: [Notifications] with a null result returns false, while
        /// [Notifications, Camera] returns true whatever the notification result, because the
        /// second block overwrites the flag.
        /// </summary>
        public async Task<bool> RequestPermissions(List<DevicePermission> permissions)
        {
            if (permissions == null) return false;

            var didShowAllDialogsToUser = false;

            if (permissions.Contains(DevicePermission.Notifications))
            {
                permissions.Remove(DevicePermission.Notifications);
                didShowAllDialogsToUser = (await RequestPermission(DevicePermission.Notifications, true)).HasValue;
            }

            if (permissions.Any())
            {
                await _permission.Value.RequestPermissions(permissions);
                didShowAllDialogsToUser = true;
            }

            return didShowAllDialogsToUser;
        }

        public void OpenSettings() => _permission.Value.OpenSettings();

        /// <summary>
        /// Determines if we should display the iOS prompt for notification permissions
        /// </summary>
        /// <param name="hasAskedBefore">If true, the app has already asked the user for notification perms</param>
        /// <param name="alwaysAsk">If true, it will fire regardless of how long ago the last ask happened</param>
        /// <param name="allowRestricted">If true, will not ask again in the case the device is restricted</param>
        /// <returns>False if we should not show the prompt, or the permission is granted or restricted</returns>
        public bool ShouldAskForNotificationPermissions(out bool hasAskedBefore, bool alwaysAsk = false, bool allowRestricted = true)
        {
            var onboardingStatus = RealmManager.All<OnboardingStatus>().FirstOrDefault();
            hasAskedBefore = onboardingStatus?.NotificationPermissionLastAsked != null;

            // If we are granted, or restricted and that is allowed, don't ask user
            var status = NotificationStatus;
            // && binds tighter than ||, so Restricted returns false only when allowRestricted is
            // true.
            if (status == PermissionStatus.Granted || allowRestricted && status == PermissionStatus.Restricted)
            {
                return false;
            }

            // Past this point hasAskedBefore is true, so onboardingStatus and its date are
            // non-null on the line below.
            if (alwaysAsk || !hasAskedBefore)
            {
                return true;
            }

            // Strictly greater than 30 days: asked 31 days ago returns true, asked exactly 30 days
            // ago returns false.
            return DateTimeOffset.Now - onboardingStatus.NotificationPermissionLastAsked.Value > TimeSpan.FromDays(DaysBetweenAsk);
        }

        public void NotificationPermissionsAsked()
        {
            var realm = RealmManager.Realm;
            // When no row exists a new unmanaged object is created, and its Realm stays null until
            // it is added.
            var onBoarding = realm.All<OnboardingStatus>().ToList().FirstOrDefault() ?? new OnboardingStatus();

            // Adding the row and setting the timestamp share one write transaction, which Realm
            // requires for changing managed objects.
            realm.Write(() =>
            {
                if (onBoarding.Realm == null)
                {
                    realm.Add(onBoarding);
                }

                onBoarding.NotificationPermissionLastAsked = DateTimeOffset.Now;
            });
        }

        public async Task NotificationPermissionsUpdated()
        {
            if (NotificationsGranted)
            {
                // if notifications are allowed
                if (LocationManager.AtLeastOneLegacyMessaging())
                {
                    await EnrollNotificationRequest.EnrollNotifications();
                }

                if (LocationManager.AtLeastOneLorriria())
                {
                    await LorririaEnrollNotificationRequest.EnrollForLorririaNotifications();
                }
            }

            // Runs whether or not notifications are granted, so device status is refreshed after
            // both a grant and a refusal.
            if (LocationManager.AtLeastOneLegacyMessaging())
            {
                await UpdateDeviceStatusInfoRequest.UpdateDeviceStatusInfo(false);
            }
        }
    }
}
