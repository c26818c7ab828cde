/*
 * Login or registration input. Json.NET reads and writes OfflineAccess as offline_access, and the
 * two nullable Guids add optional context to the credentials.
 */
using Newtonsoft.Json;
using System;

namespace NorveNex.Framework.Model.Auth
{
    public class AuthRequest
    {
        public String Email { get; set; }
        public String Password { get; set; }
        [JsonProperty("offline_access")]
        public bool OfflineAccess { get; set; }
        public Guid? DataExchangeIdentifier { get; set; }
        public Guid? PersonID { get; set; }
        public bool IsRegistration { get; set; }
    }
}
