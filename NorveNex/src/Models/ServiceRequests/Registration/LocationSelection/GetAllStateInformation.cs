/*
 * Sends the GET for the list of states. The result is a JSON-array response of the State type from
 * NorveNex.Models.Registration.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.Registration;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Registration.LocationSelection
{
    /// <summary>
    /// GET Locations/States: the states that have pharmacies, each with its name and code.
    /// </summary>
    public class GetAllStateInformation : ServiceRequest
    {
        private Dictionary<string, string> headers;

        public override string Url => ServicesNorveNex.BaseUrl + "/Locations/States";

        /// <summary>
        /// The URL carries no identifier, so the log form is the URL itself.
        /// </summary>
        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method => HttpMethod.Get;

        /// <summary>
        /// The headers are built on the first read and cached in the field, so later reads on the
        /// same request return the same dictionary.
        /// </summary>
        public override Dictionary<string, string> Headers => headers ?? (headers = new ServicesNorveNex().Headers);

        public static async Task<BaseResponseJSONArray<State>> SendGetAllStateInformationRequest()
        {
            return await ServiceRequestHandler.MakeServiceCallJSONArray<State>(new GetAllStateInformation());
        }
    }
}
