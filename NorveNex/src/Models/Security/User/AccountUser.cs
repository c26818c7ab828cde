/*
 * Holds the signed-in account's profile, role, permission, terms and login-timing fields as a
 * Realm object that is stored as the UserData of the single UserSession. The static Current
 * property reads and writes through UserSession.GetUserSession, so it returns null, and ignores
 * assignments, whenever no session exists. The SMS phone number is kept in a private persisted
 * property and reaches JSON under the name SMSPhone only through PersistentSMSPhone, whose setter
 * will not overwrite a stored number with an empty one.
 */
using System;
using System.Collections.Generic;
using Realms;
using NorveNex.Models.ServiceRequests.Security;

namespace NorveNex.Models.Security.User
{
    #region Custom Object Definition

    /// <summary>
    /// Preserve with all members set keeps the linker from stripping the properties that Realm and
    /// JSON reach only through reflection.
    /// </summary>
    [Realms.Preserve(true, false)]
    public class AccountUser : RealmObject
    {
        #region Static Methods

        public static AccountUser Current {
            get {
                return UserSession.GetUserSession ()?.UserData;
            }
            set {
                // When no session is stored, the assignment is discarded rather than creating one,
                // so a session must first be set through UserSession.SetUserSession.
                if (UserSession.GetUserSession() != null) {
                    UserSession.GetUserSession().UserData = value;
                }
            }
        }

        #endregion

        #region Instance Props

        [Realms.Preserve]
        public string GlobalUserID { get; set; }

        [Realms.Preserve]
        public string UserName { get; set; }

        [Realms.Preserve]
        public string FirstName { get; set; }

        [Realms.Preserve]
        public string LastName { get; set; }

        [Realms.Preserve]
        public string EmailAddress { get; set; }

        /// <summary>
        /// Private, so callers and the JSON serializer go through PersistentSMSPhone and its
        /// no-clearing rule.
        /// </summary>
        [Realms.Preserve]
        private string SMSPhone { get; set; }

        [Newtonsoft.Json.JsonProperty("SMSPhone")]
        public string PersistentSMSPhone {
            get {
                return SMSPhone;
            }
            set {
                // don't allow this to be cleared out if it has already been populated -- this will cause it to be for a phone number
                // that makes it useful in the app
                if (!string.IsNullOrEmpty(value) || string.IsNullOrEmpty(SMSPhone)) {
                    SMSPhone = value;
                }
            }
        }

        /// <summary>
        /// Realm ignores this list, so it lives only on the in-memory object and is not saved with
        /// the session.
        /// </summary>
        [Realms.Ignored]
        public List<NorveNex.Models.ServiceRequests.Security.ValidationPhoneNumber> ValidationPhoneNumbers { get; set; }

        public List<LocationPermissions> Locations { get; }

        [Realms.Preserve]
        public DateTimeOffset PasswordExpiredOn { get; set; }


        public IEnumerable<string> GlobalPermissions { get; }

        [Realms.Preserve]
        public bool PasswordExpired { get; set; }

        [Realms.Preserve]
        public string SessionID { get; set; }

        public string PrimaryAuthenticationLocationID { get; set; }

        [Realms.Preserve]
        public int AccountType { get; set; }

        [Realms.Preserve]
        public string PreferredName { get; set; }

        [Realms.Preserve]
        public int EntityStatus { get; set; }

        [Realms.Preserve]
        public string NorveNexPatientID { get; set; }

        [Realms.Preserve]
        public string NorveNexPrescriberID { get; set; }

        [Realms.Preserve]
        public string NorveNexPharmacistID { get; set; }

        [Realms.Preserve]
        public string PrimaryPersonID { get; set; }

        [Realms.Preserve]
        public string PrimaryDataExchangeIdentifier { get; set; }

        [Realms.Preserve]
        public string LastLocationGroupID { get; set; }

        [Realms.Preserve]
        public bool TermsAcceptanceRequired { get; set; }

        [Realms.Preserve]
        public bool SMSTermsAcceptanceRequired { get; set; }

        public IEnumerable<UserRole> Roles { get; }

        [Realms.Preserve]
        public string CurrentTermsOfUseID { get; set; }

        [Realms.Preserve]
        public DateTimeOffset? CurrentTermsAgreedOn { get; set; }


        [Realms.Preserve]
        public DateTimeOffset? LastLoginOn { get; set; }

        /// <summary>
        ///     use this to get the last session login time since a new login is called if the session ID was created more than 60
        ///     minutes ago
        /// </summary>
        /// <value>The last session login on.</value>
        [Realms.Preserve]
        public DateTimeOffset? LastSessionLoginOn { get; set; }

        [Realms.Preserve]
        public DateTimeOffset? LockedOutOn { get; set; }

        #endregion
    }

    #endregion
}
