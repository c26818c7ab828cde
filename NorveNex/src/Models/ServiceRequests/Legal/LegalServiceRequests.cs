/*
 * Builds requests for the legal endpoints. The base class joins a caller-supplied path under
 * /Mobile/Legal/. The two subclasses differ only in sending GET or POST.
 */
using NorveNex.Models.Headers;
using System.Collections.Generic;
using System.Net.Http;

namespace NorveNex.Models.ServiceRequests.Legal
{
    public abstract class LegalServiceRequest : ServiceRequest
    {
        /// <summary>
        /// Get-only. The value is fixed once in the constructor, not recomputed on each read as in
        /// the other requests.
        /// </summary>
        public override string Url { get; } 

        public override string LogFriendlyUrl => Url;

        public override Dictionary<string, string> Headers { get; } 

        public LegalServiceRequest(string urlPath)
        {
            // urlPath is appended as given, with no encoding or slash handling.
            Url = $"{ServicesNorveNex.BaseUrl}/Mobile/Legal/{urlPath}";
            // Headers are read once at construction, so later changes to ServicesNorveNex headers
            // do not reach this request.
            var headers = new ServicesNorveNex().Headers;
            Headers = headers;
        }
    }

    public class LegalGetServiceRequest : LegalServiceRequest
    {
        public override HttpMethod Method => HttpMethod.Get;

        public LegalGetServiceRequest(string urlPath) : base(urlPath) { }
    }

    public class LegalPostServiceRequest : LegalServiceRequest
    {
        public override HttpMethod Method => HttpMethod.Post;

        public LegalPostServiceRequest(string urlPath) : base(urlPath) { }
    }
}
