/*
 * Builds the POST request that asks the account service whether a registration username is free,
 * and the response that reports availability with an allocation token. The constructor copies its
 * arguments into the properties and takes its headers from a new ServicesNorveNex instance.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.Models.Registration
{
    public class UsernameValidationRequest : ServiceRequest
    {
        public Guid? DataExchangeIdentifier { get; set; }
        public Guid? PersonID { get; set; }
        public string RegistrationCode { get; set; }
        public string Username { get; set; }
        public string EmailAddress { get; set; }
        public string SMSPhone { get; set; }

        /// <summary>
        /// Built from ServicesNorveNex.BaseUrl on each read, so a later change to the base URL
        /// applies to this request.
        /// </summary>
        public override string Url => ServicesNorveNex.BaseUrl + "/Account/CheckRegistrationUsername";
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Post;

        /// <summary>
        /// Starts empty and is replaced in the constructor, so Headers returns the Headers of a
        /// fresh ServicesNorveNex.
        /// </summary>
        private Dictionary<string, string> _headers = new Dictionary<string, string>();
        public override Dictionary<string, string> Headers => _headers;

        public UsernameValidationRequest(Guid? dataExchangeIdentifier,
                                         Guid? personID,
                                         string registrationCode,
                                         string username,
                                         string emailAddress,
                                         string smsPhoneNumber)
        {
            DataExchangeIdentifier = dataExchangeIdentifier;
            PersonID = personID;
            RegistrationCode = registrationCode;
            Username = username;
            EmailAddress = emailAddress;
            SMSPhone = smsPhoneNumber;
            
            var headers = new ServicesNorveNex();
            _headers = headers.Headers;
        }
    }

    public class UsernameValidationResponse
    {
        public bool IsAvailable { get; set; }

        /// <summary>
        /// Not nullable, so it holds Guid.Empty unless a value is set.
        /// </summary>
        public Guid UsernameAllocationToken { get; set; }
    }
}
