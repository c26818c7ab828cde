/*
 * Describes a POST to the password update endpoint that carries the username, a validation code
 * and the new password, with headers taken from a ServicesNorveNex instance.
 */
using NorveNex.Models.ServiceRequests;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using NorveNex.Models.Headers;
using System.Net.Http;

namespace NorveNex.Models.Registration
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class UpdatePasswordRequest : ServiceRequest
    {
        public String Username { get; set; }
        public String ValidationCode { get; set; }
        public String Password { get; set; }

        private Dictionary<string, string> _headers = new Dictionary<string, string>();
        /// <summary>
        /// Built from the static base URL on every read, so a later change to the base URL is
        /// picked up.
        /// </summary>
        public override string Url => ServicesNorveNex.BaseUrl + "/Account/Password/Update";
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Post;
        public override Dictionary<string, string> Headers => _headers;

        public UpdatePasswordRequest(string username, string validationCode, string password)
        {
            Username = username;
            ValidationCode = validationCode;
            Password = password;
            var headers = new ServicesNorveNex();
            // Replaces the empty dictionary set by the field initializer with the headers of this
            // new ServicesNorveNex instance.
            _headers = headers.Headers;
        }
    }
}
