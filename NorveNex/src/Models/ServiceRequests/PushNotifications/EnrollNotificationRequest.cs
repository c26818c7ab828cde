/*
 * Registers and unregisters this device for push notifications. EnrollNotifications gathers one
 * person id per stored location, device and screen details, and the current notification token,
 * then POSTs them with JWT headers. It skips the call when there is no token and logs the details
 * when the service reports an error. UnenrollNotificationsFor(Location) unenrolls only when no
 * other stored location shares the removed location's person id, and it POSTs the person and
 * device ids with shared-key headers.
 */
using NorveNex.Models;
using NorveNex.Models.Device;
using NorveNex.Models.Headers;
using NorveNex.Models.Locations;
using NorveNex.Models.Patients;
using NorveNex.Models.Security.User;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Location = NorveNex.Models.Locations.Location;

namespace NorveNex.Models.ServiceRequests.PushNotifications
{
	public class EnrollNotificationResponse : BaseResponse
	{
		public List<NotificationTokenUpdated> NotificationTokensUpdated { get; set; }
	}

	public class NotificationTokenUpdated
	{
		public Guid NotificationTokenID { get; set; }
		public Guid PioneerPersonID { get; set; }
		public Guid DeviceID { get; set; }
	}

	public class EnrollNotificationRequest : ServiceRequest
	{
		public static bool HasSuccessfullyEnrolledSinceStartup = false;

		public override string Url => MessagingNorveNex.BaseUrl + "/EnrollNotificationV2";

		public override string LogFriendlyUrl => Url;

		public override HttpMethod Method => HttpMethod.Post;

		public override Dictionary<string, string> Headers => new MessagingNorveNex(MessagingNorveNex.AuthenticationType.JWT).Headers;

		public static async Task<EnrollNotificationResponse> EnrollNotifications()
		{
			// The list gets one entry per location, so duplicates are kept when locations share a
			// person. When an id does not parse, TryParse leaves it as Guid.Empty and that value
			// is still added.
			List<Guid> PrimaryPatientPersonId = new List<Guid>();
			List<Location> allLocations = await LocationManager.GetAllLocationsAsync();
			// A null location list gives zero iterations, so an empty person list is sent.
			foreach (Location loc in allLocations ?? new List<Location>())
			{
				Guid.TryParse(loc.PioneerPersonID, out Guid id); // the account's patient record at this pharmacy, as UnenrollNotificationsFor sends it
				PrimaryPatientPersonId.Add(id);
			}

			// get os type
			int OSType = (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android) ? (int)Settings.DeviceOSType.Android : (int)Settings.DeviceOSType.IOS;

			double screenWidth = 0;
			double screenHeight = 0;
			double screenDensity = 0;
			// The display info is read on the main thread. Because the call is awaited, the three
			// locals are filled before the body below uses them.
			await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => {
				screenWidth = DeviceDisplay.MainDisplayInfo.Height;
				screenHeight = DeviceDisplay.MainDisplayInfo.Width;
				screenDensity = DeviceDisplay.MainDisplayInfo.Density;
			});

			// The anonymous object's property names and nesting become the JSON the messaging
			// service receives.
			var messagingNorveNexDataObject = new
			{
				NotificationToken = new
				{
					AppShellIDPackageID = AppInfo.PackageName,
					Token = NotificationServiceToken.CurrentToken,
					AppShellIosToken = AppCenterManager.GetAppID(),
					OSType = OSType,
					DeviceID = UserSession.GetUserSession()?.DeviceID, // get the current DeviceID from UserSession, do not use Preferences (stale device id)
					AppTypeleIDApplicationType = (byte)3, // App Type ID 3
					AppVersion = VersionTracking.CurrentVersion,
					ScreenHeight = screenHeight,
					ScreenWidth = screenWidth,
					ImageHeight = screenHeight,
					ImageWidth = screenWidth,
					PixelDensity = screenDensity,
					DeviceName = DeviceInfo.Name,
					DeviceModelNumber = DeviceInfo.Model,
					DeviceManufacturer = DeviceInfo.Platform.ToString(),
					DeviceOSVersion = DeviceInfo.VersionString
				},
				PatientPersonIDList = PrimaryPatientPersonId
			};

			// With no token there is nothing to enroll, so no call is made.
			if (messagingNorveNexDataObject.NotificationToken.Token != null)
			{
				var response = await ServiceRequestHandler.MakeServiceCall<EnrollNotificationResponse>(new EnrollNotificationRequest(), messagingNorveNexDataObject);

				if (response.IsError)
				{
					// Every field falls back to a fixed text, so the structured log never holds a
					// null. allLocations is null-checked here because it may be null.
					var error = new
					{
						ErrorMessage = response.ErrorMessage ?? "Error Message was null",
						ErrorAdditionalText = response.ErrorTextAdditional ?? "Error Text Additional was null",
						PrimaryPatients = PrimaryPatientPersonId.Count.ToString(),
						LocationsAvailable = allLocations?.Count.ToString() ?? "No Locations were available"
					};
					Log.Error("EnrollNotification Failed. Details: {@Details}", error);
				}

				// A failed response is returned to the caller as well, after logging.
				return response;
			}
			else
			{
				// Only ErrorTextAdditional is set on this local response; IsError is not set here.
				return new EnrollNotificationResponse()
				{
					ErrorTextAdditional = "Enrollment not attempted due to NotificationToken.Token being null"
				};
			}
		}
	}

	public class UnenrollNotificationResponse : BaseResponse
	{
		public bool Successful { get; set; }
	}

	public class UnenrollNotificationRequest : ServiceRequest
	{
		public override string Url => MessagingNorveNex.BaseUrl + $"/UnenrollNotification";
		public override string LogFriendlyUrl => Url;

		public override HttpMethod Method => HttpMethod.Post;

		public override Dictionary<string, string> Headers => new MessagingNorveNex(MessagingNorveNex.AuthenticationType.SharedKey).Headers;


        /// <summary>
        /// Example: locations A and B share person id P but have different QuariDorLocationID
        /// values. Removing A finds B, so an empty response comes back and no call is made. Only
        /// when no other location with P remains are notifications for P unenrolled. The location
        /// being removed is skipped by the id comparison, so it may still be in the store.
        /// </summary>
        public static async Task<UnenrollNotificationResponse> UnenrollNotificationsFor(Location location)
        {
            // check if any other locations exist for this pharmacy
            // if more exist, do not continue with unenrollment since we are removing a single location
            // else proceed and unenroll everything since the pharmacy has been removed entirely (all locations)
            foreach (var loc in RealmManager.All<Location>().ToList())
            {
                if (loc.PioneerPersonID == location.PioneerPersonID && loc.QuariDorLocationID != location.QuariDorLocationID)
                {
                    return new UnenrollNotificationResponse();
                }
            }

            // The session must exist, or this throws.
            return await UnenrollNotificationsFor(UserSession.GetUserSession().DeviceID, location.PioneerPersonID);
        }

		/// <summary>
		/// This overload takes raw ids and calls the service directly without the shared-location
		/// check. It uses shared-key headers, not the JWT headers used for enrollment.
		/// </summary>
		public static async Task<UnenrollNotificationResponse> UnenrollNotificationsFor(string DeviceID, string PioneerPersonID)
		{
			var messagingNorveNexDataObject = new
			{
				NotificationToken = new
				{
					PatientPersonId = PioneerPersonID,
					DeviceId = DeviceID
				}
			};

			return await ServiceRequestHandler.MakeServiceCall<UnenrollNotificationResponse>(new UnenrollNotificationRequest(), messagingNorveNexDataObject);
		}
	}
}
