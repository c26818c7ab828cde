/*
 * Asks the service for a medication image by GET and returns the reply as a BaseResponseString.
 * SendGetItemImageRequest puts the code in a parameter dictionary. It passes that dictionary, with
 * no body, to ServiceRequestHandler.MakeStringServiceCall together with a new request object.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using NorveNex.Models.Headers;

namespace NorveNex.Models.ServiceRequests
{
    /// <summary>
    /// Requests the image of a medication by its NDC
    /// </summary>
    public class GetItemImage : ServiceRequest
    {
        public override string Url
        {
            get => ServicesNorveNex.BaseUrl + "/Patient/GetMedicationImage";
        }

        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method
        {
            get { return HttpMethod.Get; }
        }

        public override Dictionary<string, string> Headers
        {
            get
            {
                // A new header set is built on every read of this property.
                var serviceHeaders = new ServicesNorveNex();
                return serviceHeaders.Headers;
            }
        }

        public static async Task<BaseResponseString> SendGetItemImageRequest(string ndc)
        {
            // The code goes in as the only entry, under the key "ndc", and null is passed for the
            // body.
            var parameters = new Dictionary<string, string>
            {
                {"ndc", ndc}
            };

            GetItemImage request = new GetItemImage();
            BaseResponseString response = await ServiceRequestHandler.MakeStringServiceCall(request, null, parameters);
            return response;
        }
    }
}
