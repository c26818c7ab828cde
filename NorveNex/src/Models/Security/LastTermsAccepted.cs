/*
 * Keeps one Realm record of the latest terms-of-use and SMS-terms IDs the current person accepted,
 * each with a flag saying whether the accept call succeeded. RefreshLastTerms binds the record to
 * the signed-in AccountUser, records terms the session no longer requires, then resends any accept
 * call still flagged as failed.
 */
using System.Linq;
using NorveNex.Models.ServiceRequests.Security;
using NorveNex.Models.Security.User;
using Realms;

namespace NorveNex.Models.Security
{
	[Preserve(AllMembers = true)]
	public class LastTermsAccepted : RealmObject
	{
		/// <summary>
		/// Every instance defaults to key 1, so AddOrUpdate replaces the single stored row rather
		/// than adding another.
		/// </summary>
		[PrimaryKey]
		[Preserve]
		public int PrimaryKey { get; set; } = 1;

		[Preserve]
		public string PrimaryPersonID { get; set; }

		[Preserve]
		public int? LastSMSTermsAcceptedID { get; set; }
		[Preserve]
		public bool AcceptSMSTermsCallMadeSuccessfully { get; set; }

		[Preserve]
		public int? LastTermsAcceptedID { get; set; }
		[Preserve]
		public bool AcceptTermsCallMadeSuccessfully { get; set; }

		/// <summary>
		/// Null until a row is stored; RetryAcceptanceCallsIfNeeded reads it without a null check.
		/// </summary>
		public static LastTermsAccepted Current => RealmManager.All<LastTermsAccepted>().FirstOrDefault();

		//To determine if:
		//1) We need to update the LastTermsAccepted table
		//2) If accept call succeeded, NEVER send an extra accept.
		public static void RefreshLastTerms(int TermsOfUseID, int SmsTermsID)
		{
			var primaryPersonID = RealmManager.All<LastTermsAccepted>().FirstOrDefault()?.PrimaryPersonID;
			var accountUserPersonId = RealmManager.All<AccountUser>().FirstOrDefault().PrimaryPersonID;

			// A different person, or no row at all while the account user ID is set, discards the
			// old record so acceptances never carry over between people.
			if(primaryPersonID != accountUserPersonId)
			{
				RealmManager.RemoveAll<LastTermsAccepted>(false);
				RealmManager.AddOrUpdate<LastTermsAccepted>(
					new LastTermsAccepted { PrimaryPersonID = accountUserPersonId }
				);
			}

			UpdateIfNeeded(
				TermsOfUseID,
				SmsTermsID
			);

			RetryAcceptanceCallsIfNeeded();
		}

		/// <summary>
		/// Terms the session says need no acceptance are stored as accepted with a successful call,
		/// so the retry step will not resend them.
		/// </summary>
		public static void UpdateIfNeeded(int TermsOfUseID, int SmsTermsOfUseID)
		{
			if (!UserSession.GetUserSession().UserData.TermsAcceptanceRequired)
			{
				UpdateTermsInRealm(
					TermsOfUseType.TermsOfUse,
					TermsOfUseID,
					true,
					AccountUser.Current.PrimaryPersonID
				);
			}

			if (!UserSession.GetUserSession().UserData.SMSTermsAcceptanceRequired)
			{
				UpdateTermsInRealm(
					TermsOfUseType.SMSTerms,
					SmsTermsOfUseID,
					true,
					AccountUser.Current.PrimaryPersonID
				);
			}
		}


		public static void RetryAcceptanceCallsIfNeeded()
		{
			// Only positive IDs are resent, so the 0 that UpdateTermsInRealm writes for a missing
			// ID is skipped.
			if (!Current.AcceptTermsCallMadeSuccessfully &&
				Current.LastTermsAcceptedID is int value &&
				value > 0)
			{
				TermsOfUseRequest.AcceptTermsOfUseRequest((int)Current.LastTermsAcceptedID, true);
			}

			if (!Current.AcceptSMSTermsCallMadeSuccessfully &&
				Current.LastSMSTermsAcceptedID is int value2  &&
				value2 > 0)
			{
				SMSTermsOfUseRequest.AcceptSMSTermsOfUseRequest((int)Current.LastSMSTermsAcceptedID, 1);
			}
		}

		/// <summary>
		/// Builds an unmanaged copy of the stored row (null IDs become 0), changes only the chosen
		/// terms type, then upserts it over key 1. For example, stored SMS ID 5 with success plus a
		/// TermsOfUse call with 7 and true gives terms ID 7 with success and SMS ID 5 unchanged.
		/// </summary>
		public static void UpdateTermsInRealm(TermsOfUseType termsToUpdate, int value, bool acceptWasSuccessful, string primaryPersonID = null)
		{
			var lastTermsAccepted = RealmManager.All<LastTermsAccepted>().ToList().FirstOrDefault();

			var termsAccepted = new LastTermsAccepted { PrimaryPersonID = primaryPersonID };

			if (lastTermsAccepted != null)
			{
				termsAccepted.LastSMSTermsAcceptedID = lastTermsAccepted.LastSMSTermsAcceptedID ?? 0;
				termsAccepted.AcceptSMSTermsCallMadeSuccessfully = lastTermsAccepted.AcceptSMSTermsCallMadeSuccessfully;
				termsAccepted.LastTermsAcceptedID = lastTermsAccepted.LastTermsAcceptedID ?? 0;
				termsAccepted.AcceptTermsCallMadeSuccessfully = lastTermsAccepted.AcceptTermsCallMadeSuccessfully;
				if (primaryPersonID != null)
				{
					termsAccepted.PrimaryPersonID = primaryPersonID;
				}
				else
				{
					termsAccepted.PrimaryPersonID = lastTermsAccepted?.PrimaryPersonID;
				}
			}

			switch (termsToUpdate)
			{
				case TermsOfUseType.SMSTerms:
					termsAccepted.LastSMSTermsAcceptedID = value;
					termsAccepted.AcceptSMSTermsCallMadeSuccessfully = acceptWasSuccessful;
					break;
				case TermsOfUseType.TermsOfUse:
					termsAccepted.LastTermsAcceptedID = value;
					termsAccepted.AcceptTermsCallMadeSuccessfully = acceptWasSuccessful;
					break;
			}

			RealmManager.AddOrUpdate<LastTermsAccepted>(termsAccepted);
		}
	}
}
