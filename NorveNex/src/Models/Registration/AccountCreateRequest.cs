/*
 * Describes the POST that creates a user account. It carries credentials, registration code,
 * person and data exchange IDs, name, birth date, SMS phone, email, the SMS terms and terms of use
 * IDs, and legacy account details. Everything is set through one constructor, after which the
 * headers come from a ServicesNorveNex instance. The URL is rebuilt from the static base URL on
 * each read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.Models.Registration
{
    /// <summary>
    /// Request Object for create new accoun API call
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class AccountCreateRequest : ServiceRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string RegistrationCode { get; set; }
        public Guid PersonID { get; set; }
        public Guid? DataExchangeIdentifier { get; set; }
        /// <summary>
        /// The constructor has no parameter for this, so it stays null unless it is set after
        /// construction.
        /// </summary>
        public Guid? AuthenticationLocationID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime BornOn { get; set; }
        public string SMSPhone { get; set; }
        public string EmailAddress { get; set; }
        public int SmsTermsID { get; set; }
        public int TermsOfUseID { get; set; }
        public bool IsNorveNexLegacyAccount { get; set; }
        public string LegacyUsername { get; set; }
        /// <summary>
        /// Always true; it has no setter, so every request built from this class carries the same
        /// value.
        /// </summary>
        public bool ReturnAdvancedResponse => true;

        private Dictionary<string, string> _headers = new Dictionary<string, string>();
        public override string Url => ServicesNorveNex.BaseUrl + "/users";
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Post;
        public override Dictionary<string, string> Headers => _headers;

        /// <summary>
        /// dataExchangeIdentifier is a non-nullable Guid, so DataExchangeIdentifier always has a
        /// value after construction, though that value may be Guid.Empty; dateOfBirth is stored as
        /// BornOn.
        /// </summary>
        public AccountCreateRequest(string username,
                                    string password,
                                    string registrationCode,
                                    Guid personID,
                                    Guid dataExchangeIdentifier,
                                    string firstName,
                                    string lastName,
                                    DateTime dateOfBirth,
                                    string smsPhone,
                                    string emailAddress,
                                    int smsTermsID,
                                    int termsOfUseID,
                                    bool isNorveNexLegacyAccount,
                                    string legacyUsername)
        {
            Username = username;
            Password = password;
            RegistrationCode = registrationCode;
            PersonID = personID;
            DataExchangeIdentifier = dataExchangeIdentifier;
            FirstName = firstName;
            LastName = lastName;
            BornOn = dateOfBirth;
            SMSPhone = smsPhone;
            EmailAddress = emailAddress;
            SmsTermsID = smsTermsID;
            TermsOfUseID = termsOfUseID;
            IsNorveNexLegacyAccount = isNorveNexLegacyAccount;
            LegacyUsername = legacyUsername;

            var headers = new ServicesNorveNex();
            // Replaces the empty dictionary from the field initializer, so the headers are those
            // of this ServicesNorveNex instance.
            _headers = headers.Headers;
        }
    }
}
