/*
 * Answers and requests the app's Android runtime permissions for the shared code. The status
 * properties check permissions against MainActivity. On Android 13 and higher, photos are checked
 * through the media-images permission and storage always counts as granted. Gallery and
 * notification requests go straight to MainActivity with a request code and wait on the completion
 * source it holds; other permissions go through the DevicePermissions library.
 * ConvertToAndroidPermission turns the app's permission enum into the Android names the direct
 * requests use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Content.PM;
using Xamarin.Forms.Platform.Android;
using NorveNex.DependencyServices;
using PermissionStatus = Mobile.XamarinLib.DevicePermissions.PermissionStatus;


namespace NorveNex.Droid.Dependencies
{
	public class Permissions : IPermissions
	{
		/// <summary>
		/// Whether the device runs Android 13 (Tiramisu) or higher; the version check runs once, on
		/// the first read of Value, and the status, request and mapping code all reuse it.
		/// </summary>
		private readonly Lazy<bool> _isAndroid13OrHigher;

		public Permissions()
		{
			_isAndroid13OrHigher = new Lazy<bool>(() => (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu));
		}
		public Mobile.XamarinLib.DevicePermissions.PermissionStatus NotificationStatus
        {
            get
            {
                // On Android 6 (M) notifications count as granted without asking the notification
                // manager; on every other version the answer is whether the user has notifications
                // for this app switched on.
                if (Build.VERSION.SdkInt == BuildVersionCodes.M)
                    return PermissionStatus.Granted;
                else
                {
                    if (NotificationManager.FromContext(MainActivity.Instance).AreNotificationsEnabled())
                      return PermissionStatus.Granted;
                  
                    return PermissionStatus.Denied;
                }
                
            }
        }
        public Mobile.XamarinLib.DevicePermissions.PermissionStatus CameraStatus
        {
            get
            {
                return (ContextCompat.CheckSelfPermission(NorveNex.Droid.MainActivity.Instance, Android.Manifest.Permission.Camera) == Android.Content.PM.Permission.Granted)
                    ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
        }
        public Mobile.XamarinLib.DevicePermissions.PermissionStatus PhotoStatus
        {
            get
            {
	            // From Android 13 photos have their own permission, ReadMediaImages; below that,
	            // photos are covered by the storage permission, so the answer comes from
	            // StorageStatus.
	            if (_isAndroid13OrHigher.Value)
		        {
			        return (ContextCompat.CheckSelfPermission(NorveNex.Droid.MainActivity.Instance, Android.Manifest.Permission.ReadMediaImages) == Android.Content.PM.Permission.Granted)
	                    ? PermissionStatus.Granted : PermissionStatus.Denied;
                    
		        }

	            return StorageStatus;
            }
        }
        public Mobile.XamarinLib.DevicePermissions.PermissionStatus ContactsStatus
        {
            get
            {
                return (ContextCompat.CheckSelfPermission(NorveNex.Droid.MainActivity.Instance, Android.Manifest.Permission.ReadContacts) == Android.Content.PM.Permission.Granted)
                    ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
        }
        public Mobile.XamarinLib.DevicePermissions.PermissionStatus StorageStatus
        {
            get
            {
	            if (_isAndroid13OrHigher.Value)
		        {
					return PermissionStatus.Granted;
		        }

                return (ContextCompat.CheckSelfPermission(NorveNex.Droid.MainActivity.Instance, Android.Manifest.Permission.ReadExternalStorage) == Android.Content.PM.Permission.Granted)
                    ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
        }

        public async Task<bool?> RequestPermission(NorveNex.Models.Permissions.DevicePermission permission, bool provisional = false)
        {
            switch (permission)
            {
                // Gallery and Notifications each get their own request code so MainActivity can
                // tell the answers apart; the result is whatever value MainActivity sets on the
                // pending task.
                case NorveNex.Models.Permissions.DevicePermission.Gallery:
                    return await RequestPermission(new string[] {ConvertToAndroidPermission(permission)}, MainActivity.PermissionRequestId);
	            case NorveNex.Models.Permissions.DevicePermission.Notifications:
		            return await RequestPermission(new string[] {ConvertToAndroidPermission(permission)}, MainActivity.NotificationSettingsId);
	            
                case NorveNex.Models.Permissions.DevicePermission.Storage:
		            // On Android 13 and higher this returns true without a prompt, matching
		            // StorageStatus; below 13 it falls through to the library like any other
		            // permission.
		            if (_isAndroid13OrHigher.Value)
			            return true;
		            
                    goto default;
                
                default:

                    // The app's DevicePermission is cast by number to the library's Permission, so
                    // the two enums must give each member the same value; only a Granted status
                    // counts as true.
                    var status = await Mobile.XamarinLib.DevicePermissions.Permissions.RequestPermission((Mobile.XamarinLib.DevicePermissions.Permission)permission);
                    return status == PermissionStatus.Granted;
            }
        }
        
        /// <summary>
        /// Shows the system permission dialog and then replaces MainActivity's shared completion
        /// source with a new one. The returned task finishes only when a result is set on that
        /// source, so only one request can be pending at a time.
        /// </summary>
        private Task<bool?> RequestPermission(string[] permissions, int requestCode)
        {
            MainActivity.Instance.RequestPermissions(permissions, requestCode);
            
            MainActivity.Instance.PermissionRequestTaskCompletionSource = new TaskCompletionSource<bool?>();
            
            return MainActivity.Instance.PermissionRequestTaskCompletionSource.Task;
        }

        public async Task<bool> RequestPermissions(List<NorveNex.Models.Permissions.DevicePermission> permissions)
        {
            if (permissions == null)
                return false;
            
	        bool permissionsAsked = false;
	        if (_isAndroid13OrHigher.Value)
	        {
		        permissions.Remove(NorveNex.Models.Permissions.DevicePermission.Storage);	//DevicePermissions library will think we have Storage access due to us being Android 13+, so we need to remove it so Gallery will work
		        if (permissions.Contains(NorveNex.Models.Permissions.DevicePermission.Gallery))
		        {
					// Example on Android 13: [Camera, Storage, Gallery] is now [Camera, Gallery],
					// which maps to CAMERA and READ_MEDIA_IMAGES, and both are asked in one
					// dialog. Members with no mapping give null and are dropped, and the caller's
					// own list has lost Storage.
					var permissionsToAsk = permissions.Select(ConvertToAndroidPermission).Where(p => !string.IsNullOrWhiteSpace(p)).ToArray();
					var result = await RequestPermission(permissionsToAsk, MainActivity.PermissionRequestId);
					// True for any answer MainActivity sets, granted or not, and false only for
					// null; a Notifications member here goes through this direct request, not the
					// library.
					return result.HasValue;
		        }
	        }
			
	        //Notifications rely on custom NotificationSettingsId permissions but we need to go through DevicePermissions library to set user's default settings for Notifications when they accept
	        if (permissions.Any())
	        {
		        // This runs below Android 13, or on 13 and higher when Gallery was not in the
		        // list. The library prompts for each remaining member after the same numeric cast,
		        // and its answers are ignored, so the result only says whether anything was asked.
		        permissionsAsked = true;
                var permissionArray = (from p in permissions 
	                                   select (Mobile.XamarinLib.DevicePermissions.Permission) p)
					                               .ToArray();
                
                await Mobile.XamarinLib.DevicePermissions.Permissions.RequestPermissions(permissionArray);
	        }
            
            return permissionsAsked;
        }
        
        public void OpenSettings()    //Deeplink prompts, users must manually turn on from Settings
        {
            // Opens this app's page in system settings. NoHistory and ExcludeFromRecents keep that
            // screen out of the back stack and the recent-apps list, and OpenSettingsId lets
            // MainActivity spot the return in its activity result.
            Intent permIntent = new Intent();
            permIntent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
            permIntent.AddCategory(Intent.CategoryDefault);
            permIntent.SetData(Android.Net.Uri.Parse("package:" + NorveNex.Droid.MainActivity.Instance.PackageName));
            permIntent.AddFlags(ActivityFlags.NoHistory);
            permIntent.AddFlags(ActivityFlags.ExcludeFromRecents);
            NorveNex.Droid.MainActivity.Instance.StartActivityForResult(permIntent, NorveNex.Droid.MainActivity.OpenSettingsId);
        }

        /// <summary>
        /// Gallery's Android name depends on the version; any member not listed gives null.
        /// </summary>
        private string ConvertToAndroidPermission(NorveNex.Models.Permissions.DevicePermission permission)
        {
            switch (permission)
            {
                case NorveNex.Models.Permissions.DevicePermission.Camera:
                    return Android.Manifest.Permission.Camera;
                case NorveNex.Models.Permissions.DevicePermission.Contacts:
                    return Android.Manifest.Permission.ReadContacts;
                case NorveNex.Models.Permissions.DevicePermission.Notifications:
                    return Android.Manifest.Permission.PostNotifications;
                case NorveNex.Models.Permissions.DevicePermission.Storage:
                    return Android.Manifest.Permission.ReadExternalStorage;
                case NorveNex.Models.Permissions.DevicePermission.Gallery:
	                return _isAndroid13OrHigher.Value ? Android.Manifest.Permission.ReadMediaImages : Android.Manifest.Permission.ReadExternalStorage;
                default:
                    return null;
            }
        }
    }
}
