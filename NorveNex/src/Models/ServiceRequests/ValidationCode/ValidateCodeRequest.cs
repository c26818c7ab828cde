/*
 * Builds the request that checks a registration code the user entered against the account service.
 * The constructor copies its arguments into public properties, and user identity falls back to the
 * current AccountUser. Its shape is close to SendValidationCodeRequest, but here PatientPhoneID is
 * a Guid? rather than a string.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using NorveNex.Models.Headers;
using NorveNex.Models.Security.User;
using NorveNex.Models.Settings;

namespace NorveNex.Models.ServiceRequests.ValidationCode
{
    public class ValidateCodeRequest : ServiceRequest
    {
        public override string Url => ServicesNorveNex.BaseUrl + "/Account/RegistrationCode/validate";
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Post;

        /// <summary>
        /// Empty until the constructor replaces it with the service headers.
        /// </summary>
        private Dictionary<string, string> _headers = new Dictionary<string, string>();
        public override Dictionary<string, string> Headers => _headers;

        public Guid PersonID { get; set; }
        public string GlobalUserID { get; set; }

        public Guid DataExchangeIdentifier { get; set; }

        public Guid? AuthenticationLocationID { get; set; }

        public int? SmsTermsID { get; set; }

        /// <summary>
        /// Always true; there is no setter.
        /// </summary>
        public bool ReturnAdvancedResponse => true;

        public string RegistrationCode { get; set; }
        public Guid? PatientPhoneID { get; set; }
        public string UserName { get; set; }

        public ValidateCodeRequest(Guid dataExchangeIdentifier, Guid personID, SmsTerms smsTerms, string registrationCode, Guid? patientPhoneID = null, Guid? locationID = null, string username = null, string globalUserId = null)
        {
            // The explicit username or ID wins, then the signed-in user's. Both fall back to null
            // when there is no current user.
            UserName = username ?? AccountUser.Current?.UserName;
            GlobalUserID = globalUserId ?? AccountUser.Current?.GlobalUserID;
            PatientPhoneID = patientPhoneID;
            DataExchangeIdentifier = dataExchangeIdentifier;
            PersonID = personID;
            // The locationID argument is stored under the name AuthenticationLocationID.
            AuthenticationLocationID = locationID;
            // A null smsTerms is tolerated and leaves SmsTermsID null, unlike
            // SendValidationCodeRequest, which reads smsTerms.SmsTermsID directly.
            SmsTermsID = smsTerms?.SmsTermsID;
            RegistrationCode = registrationCode;

            var service = new ServicesNorveNex();
            _headers = service.Headers;
        }
    }
}
