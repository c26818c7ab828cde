/*
 * Describes a user: identity, account type, roles, global permission Guids, per-location
 * permissions grouped by data exchange identifier, status flags, timestamps and contact details.
 * It has no behavior, and its collections are exposed as IEnumerable that stays null until set.
 */
using NorveNex.Framework.Model.Location;
using NorveNex.Framework.Model.General;
using System;
using System.Collections.Generic;

namespace NorveNex.Framework.Model.Account
{
    public class UserResult
    {
        /// <summary>
        /// A public field rather than a property, unlike every other member here.
        /// </summary>
        public IEnumerable<Phone> ValidationPhoneNumbers;
        public Guid GlobalUserID { get; set; }
        public string Username { get; set; }
        public AccountType AccountType { get; set; }
        public IEnumerable<UserRole> Roles { get; set; }
        public IEnumerable<Guid> GlobalPermissions { get; set; }
        public IEnumerable <LocationPermissionsResult> Locations { get; set; }
        public Boolean IsActive { get; set; }
        public  Boolean IsDeleted { get; set; }
        public Boolean TermsAcceptanceRequired { get; set; }
        public Boolean SMSTermsAcceptanceRequired { get; set; }
        public Boolean PasswordExpired { get; set; }
        /// <summary>
        /// Not nullable, so an unset value is DateTimeOffset.MinValue, unlike the nullable login
        /// and pending-delete timestamps below.
        /// </summary>
        public DateTimeOffset PasswordExpiredOn { get; set; }
        public DateTimeOffset? LastLoginOn { get; set; }
        public DateTimeOffset? LastSessionLoginOn { get; set; }
        public DateTimeOffset? PendingDeleteStartOn { get; set; }
        public int UserHasLoggedIn { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public String PreferredName { get; set; }
        public String EmailAddress { get; set; }
        public String SMSPhone { get; set; }
        /// <summary>
        /// Each of these role-specific identifiers is nullable, so a user may carry none, one or
        /// several of them.
        /// </summary>
        public Nullable<Guid> NorveNexPatientID { get; set; }
        public Nullable<Guid> NorveNexPrescriberID { get; set; }
        public Nullable<Guid> NorveNexPharmacistID { get; set; }
        public Nullable<Guid> PrimaryDataExchangeIdentifier { get; set; }
    }
}
