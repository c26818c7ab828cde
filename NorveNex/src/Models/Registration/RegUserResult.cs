/*
 * Narrower view of a RegistrationUser that holds only identifiers, username, email, first name and
 * the username and global ID flags. The copying constructor leaves out the password, security
 * questions, birth date and last name, so this object can be passed on without those values.
 */
using System;
using Newtonsoft.Json;

namespace NorveNex.Models.Registration
{
    // ReSharper disable once InconsistentNaming
    public class RegUserResult
    {
        #region Public Properties

        //V-IVE
        public Guid? GlobalUserID { get; set; }

        //V-IVE
        public string Username { get; set; }

        //V-IVE
        public string EmailAddress { get; set; }

        //V-IVE
        public Guid? DataExchangeIdentifier { get; set; }

        //V-IVE
        public Guid? AuthenticationLocationID { get; set; }

        //V-IVE
        public Guid? PersonID { get; set; }

        //V-IVE
        public string FirstName { get; set; }

        //V-IVE
        public Guid? NorveNexPatientID { get; set; }

        //V-IVE
        public bool NewGlobalID { get; set; }

        //V-IVE
        public bool IsUsernameValid { get; set; }

        //V-IVE
        public bool IsUsernameAvailable { get; set; }

        #endregion

        public RegUserResult() { }

        /// <summary>
        /// Reads every field of regUser without a null check, so the argument must not be null;
        /// nullable IDs stay null when the source has none.
        /// </summary>
        public RegUserResult(RegistrationUser regUser)
        {
            this.GlobalUserID = regUser.GlobalUserID;
            this.Username = regUser.Username;
            this.EmailAddress = regUser.EmailAddress;
            this.DataExchangeIdentifier = regUser.DataExchangeIdentifier;
            this.AuthenticationLocationID = regUser.AuthenticationLocationID;
            this.PersonID = regUser.PersonID;
            this.FirstName = regUser.FirstName;
            this.NorveNexPatientID = regUser.NorveNexPatientID;
            this.NewGlobalID = regUser.NewGlobalID;
            this.IsUsernameValid = regUser.IsUsernameValid;
            this.IsUsernameAvailable = regUser.IsUsernameAvailable;
        }
    }

    
}
