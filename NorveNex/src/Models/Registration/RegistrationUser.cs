/*
 * Accumulates what is known about a person as they move through registration. This covers
 * verification inputs such as the Rx number or registration code, last name and birth date, the
 * identifiers found for the person, the chosen username and password, security answers and status
 * flags. Two helper checks decide when enough fields are present for identity verification and for
 * account creation, and a copy constructor lets a step work on a duplicate. Most values are
 * nullable, so an unset field can be told apart from a zero or empty one.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace NorveNex.Models.Registration
{
    public class RegistrationUser
    {
        #region Properties

        //IVE
        public string RegistrationCode { get; set; }

        //IVE
        public string StateCode { get; set; }

        //IVE
        public string City { get; set; }

        //IVE
        public DateTime? BornOn { get; set; }

        //IVE
        public int? RxNumber { get; set; }

        //IVE
        public Guid? NorveNexPatientID { get; set; }           
        
        //IVE --- Terms of Service
        public int? GlobalTermsOfUseID { get; set; }

        //IV (new Account or New Link to existing) or CV (Modify existing account)
        public string Username { get; set; }

        //(IVE)
        public string LegacyUsername { get; set; }

        //IVE OR
        public Guid? PersonID { get; set; }

        //IVE --- datex.Identity
        public Guid? DataExchangeIdentifier { get; set; }

        //IVE --- datex.Identity
        public Guid? AuthenticationLocationID { get; set; }

        //IVE
        public string EmailAddress { get; set; }

        //IVE (SMS number)
        public string SMSPhone { get; set; }

        //IVE --- patx.Patient
        public string LastName { get; set; }

        //V
        public string FirstName { get; set; }

        //IVE
        public bool IsNorveNexLegacyAccount { get; set; }
        
        //IVE
        public bool IsUsernameValid { get; set; }

        //IVE
        public bool IsUsernameAvailable { get; set; }

        //IVE
        public bool ForceNewAccount { get; set; }

        
        #endregion

        #region Our New Global user ID
        /// <summary>
        /// Our new Global user ID
        /// </summary>
        public Guid? GlobalUserID { get; set; }

        /// <summary>
        /// Flag if new Global Id
        /// </summary>
        public bool NewGlobalID { get; set; }
        #endregion

        //CV --- username/password combo for this person
        public string Password { get; set; }
        
        /// <summary>
        /// Unlike AccountDetails, which holds SecurityQuestionUserGID entries, this holds question
        /// and answer pairs.
        /// </summary>
        public List<SecurityQuestionAnswerReqGID> SecurityQuestions { get; set; }

        // CV
        public string ConfirmPassword { get; set; }

        #region Helper Methods

        /// <summary>
        /// Check to see if we have the required fields needed to get login details as well as activate SMS flag.
        /// </summary>
        /// <returns>bool</returns>
        public bool IsValidForIdentityVerify()
        {
            // True only with an Rx number above 0 or a non-empty registration code, plus a
            // non-empty DataExchangeIdentifier, a non-empty last name and a birth date. For
            // example, RxNumber 0 with code "AB12" and the rest present passes, while RxNumber 0
            // with an empty code fails whatever else is set.
            return
                ((RxNumber.HasValue && RxNumber.Value > 0) || !string.IsNullOrEmpty(RegistrationCode)) &&
                DataExchangeIdentifier.HasValue && DataExchangeIdentifier.Value != Guid.Empty &&
                !(string.IsNullOrEmpty(LastName) || BornOn == null);
        }

        /// <summary>
        /// Check to see if we have the required fields needed to create account
        /// </summary>
        public bool IsValidForRegistration()
        {
            // Comparisons on the nullable GUIDs are lifted, so a null ID fails the != null test
            // and an empty one fails the Guid.Empty test. RxNumber, the registration code, SMS
            // phone and security questions are not checked here.
            return
                DataExchangeIdentifier != null &&
                DataExchangeIdentifier != Guid.Empty &&
                AuthenticationLocationID != null &&
                AuthenticationLocationID != Guid.Empty &&
                PersonID != null &&
                PersonID != Guid.Empty &&
                !string.IsNullOrEmpty(EmailAddress) &&
                !string.IsNullOrEmpty(LastName) &&
                !string.IsNullOrEmpty(FirstName) &&
                !(BornOn == null || string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password));
        }
        #endregion

        public RegistrationUser()
        {
        }

        public RegistrationUser(RegistrationUser copyFrom)
        {
            // A null source leaves every property at its default instead of throwing.
            if (copyFrom == null) return;
            this.RegistrationCode = copyFrom.RegistrationCode;
            this.NorveNexPatientID = copyFrom.NorveNexPatientID;
            this.StateCode = copyFrom.StateCode;
            this.City = copyFrom.City;
            this.BornOn = copyFrom.BornOn;
            this.RxNumber = copyFrom.RxNumber;
            this.GlobalTermsOfUseID = copyFrom.GlobalTermsOfUseID;
            this.Username = copyFrom.Username;
            this.LegacyUsername = copyFrom.LegacyUsername;
            this.PersonID = copyFrom.PersonID;
            this.DataExchangeIdentifier = copyFrom.DataExchangeIdentifier;
            this.AuthenticationLocationID = copyFrom.AuthenticationLocationID;
            this.EmailAddress = copyFrom.EmailAddress;
            this.SMSPhone = copyFrom.SMSPhone;
            this.LastName = copyFrom.LastName;
            this.FirstName = copyFrom.FirstName;
            this.IsNorveNexLegacyAccount = copyFrom.IsNorveNexLegacyAccount;
            this.IsUsernameValid = copyFrom.IsUsernameValid;
            this.IsUsernameAvailable = copyFrom.IsUsernameAvailable;
            this.ForceNewAccount = copyFrom.ForceNewAccount;
            this.GlobalUserID = copyFrom.GlobalUserID;
            this.NewGlobalID = copyFrom.NewGlobalID;
            this.Password = copyFrom.Password;
            // Copies the list into a new one, so adding or removing entries on one instance does
            // not change the other; ConfirmPassword is the one property not carried over, so it
            // stays null on the copy.
            this.SecurityQuestions = copyFrom.SecurityQuestions == null
                ? null
                : new List<SecurityQuestionAnswerReqGID>(copyFrom.SecurityQuestions);
        }
    }
}
