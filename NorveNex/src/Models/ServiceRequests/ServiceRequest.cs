/*
 * Base contract for every outgoing call: each subclass supplies its address, a loggable address,
 * an HTTP method and headers. Token use defaults to on, and a new KeycloakAuthTokenInfo is built
 * from IncludeToken on every read.
 */
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace NorveNex.Models.ServiceRequests
{
    public abstract class ServiceRequest
    {
        [JsonIgnore]
        public abstract string Url { get; }

        public abstract string LogFriendlyUrl { get; }

        [JsonIgnore]
        public abstract HttpMethod Method { get; }

        [JsonIgnore]
        public abstract Dictionary<string, string> Headers { get; }

        [JsonIgnore]
        public virtual bool IncludeToken => true;

        [JsonIgnore]
        public virtual NorveNex.ServiceRequests.KeycloakAuthTokenInfo KeycloakAuthToken => new NorveNex.ServiceRequests.KeycloakAuthTokenInfo(IncludeToken);
    }
}
