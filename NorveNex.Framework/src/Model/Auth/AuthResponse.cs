/*
 * Result of an authentication call. Json.NET names the tokens access_token and refresh_token, and
 * the response also carries basic user details, a local-absence flag, and nullable user and
 * location group identifiers.
 */
using Newtonsoft.Json;
using System;
using System.Security;
using System.Security.Claims;
using System.Security.Principal;

namespace NorveNex.Framework.Model.Auth
{
    public class AuthResponse
    {
        public AuthResponse() { }
        [JsonProperty("access_token")]
        public String AccessToken { get; set; }
        [JsonProperty("refresh_token")]
        public String RefreshToken { get; set; }
        public Boolean IsUserAbsentLocally { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public String SMSPhoneNumber { get; set; }
        public Nullable<Guid> GlobalUserID { get; set; }
        public Nullable<Guid> LastLocationGroupID { get; set; }

        /// <summary>
        /// Lets code in this assembly build a response that holds only an access token; every other
        /// member keeps its default.
        /// </summary>
        internal AuthResponse(String accessToken)
        {
            this.AccessToken = accessToken;
        }
    }
}
