/*
 * Builds the request that asks the account service to send a validation code. Unlike the
 * registration requests, this object carries its own data as public properties, and the
 * constructor fills them. Optional values fall back to the current AccountUser.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.Security.User;
using NorveNex.Models.Settings;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace NorveNex.Models.ServiceRequests.ValidationCode
{
    public class SendValidationCodeRequest : ServiceRequest
    {
        public override string Url => ServicesNorveNex.BaseUrl + "/Account/validationcode/send/v1";
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Post;

        /// <summary>
        /// Starts as an empty dictionary and is replaced at the end of the constructor by the
        /// service's headers.
        /// </summary>
        private Dictionary<string, string> _headers = new Dictionary<string, string>();
        public override Dictionary<string, string> Headers => _headers;

        public Guid PersonID { get; set; }

        public Guid DataExchangeIdentifier { get; set; }

        public string GlobalUserID { get; set; }

        public string Username { get; set; }

        public ContactPreference? ContactPreference { get; set; }
        public string PatientPhoneID { get; set; }

        public int? SmsTermsID { get; set; }

        public string EmailAddress { get; set; }

        /// <summary>
        /// Always true; there is no setter.
        /// </summary>
        public bool ReturnAdvancedResponse => true;

        public SendValidationCodeRequest(Guid dataExchangeIdentifier, Guid personID, SmsTerms smsTerms, ContactPreference? contactPreference = null, string emailAddress = null, string patientPhoneID = null, Guid? globalUserID = null, string username = null)
        {
            PersonID = personID;
            DataExchangeIdentifier = dataExchangeIdentifier;
            SmsTermsID = smsTerms.SmsTermsID;

            // An empty or null email leaves EmailAddress null rather than setting it to an empty
            // string.
            if (!string.IsNullOrEmpty(emailAddress))
            {
                EmailAddress = emailAddress;
            }

            // Without a value, ContactPreference stays null.
            if (contactPreference.HasValue)
            {
                ContactPreference = contactPreference.Value;
            }

            PatientPhoneID = patientPhoneID;
            // The explicit ID wins, then the current user's ID. If globalUserID is null and no
            // user is signed in, GlobalUserID is null.
            GlobalUserID = globalUserID?.ToString() ?? AccountUser.Current?.GlobalUserID.ToString();
            Username = username ?? AccountUser.Current?.UserName;

            // Headers are taken last, after all data properties are set.
            var service = new ServicesNorveNex();
            _headers = service.Headers;
        }
    }
}
