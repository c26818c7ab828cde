using System;
using System.Linq;
using System.Threading.Tasks;
using Mobile.XamarinLib.LocalAuthentication;
using Realms;
using Xamarin.Forms;

namespace NorveNex.Models.Security
{
	[Preserve(AllMembers = true)]
	public class AuthenticationSettings : RealmObject
	{
		#region Private Properties

		private static AuthenticationType _currentAuthenticationType = AuthenticationType.NotSet;

		private static AuthenticationSettings CurrentInstance
		{
			get
			{				
				// We do a query, in case a sync has overwritten our instance:
				var realmQuery = RealmManager.All<AuthenticationSettings>();

				if(realmQuery.Any())
				{
					return realmQuery.First();
				}
				else
				{
					AuthenticationSettings newAuthSettings = null;
					Action createNewAuthSettings = () =>
					{
						newAuthSettings = new AuthenticationSettings
						{
							AuthenticationTypeInt = (int)AuthenticationType.None                                                     
						};
						RealmManager.AddOrUpdate(newAuthSettings);
					};

					// Inside a transaction already?  Don't call write.
					if(RealmManager.Realm.IsInTransaction)
					{
						createNewAuthSettings();
					}
					else
					{
						RealmManager.Write(() =>
						{
							createNewAuthSettings();
						});
					}

					return newAuthSettings;
				}
			}
		}

		#endregion

		#region Public Methods

		public static void Reset()
		{
			_currentAuthenticationType = AuthenticationType.NotSet;

			RealmManager.RemoveAll<AuthenticationSettings>(false);
		}

		public static void SetAuthenticationType(AuthenticationType newType)
		{
			_currentAuthenticationType = newType;

			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				RealmManager.Write(() =>
				{
					// NOTE:  The authentication type has to be in realm, so it
					// can be synced.  Because authentication is based on both
					// the phone AND the database, it needs to be part of the database.
					CurrentInstance.AuthenticationTypeInt = (int)newType;
				});
			});
		}

		public static async Task<AuthenticationType> GetAuthenticationType()
		{
			if(_currentAuthenticationType == AuthenticationType.NotSet)
			{
				_currentAuthenticationType = (AuthenticationType)CurrentInstance.AuthenticationTypeInt;
			}

			var availability = await Authentication.GetAvailabilityAsync(false);

			if(_currentAuthenticationType == AuthenticationType.BioAuthentication && availability != BiometricAvailability.Available)
			{
				SetAuthenticationType(AuthenticationType.None);
			}

			return _currentAuthenticationType;
		}

		#endregion

		#region Realm Variables

		[Preserve]
		int AuthenticationTypeInt {get;set;}

		#endregion
	}
}
