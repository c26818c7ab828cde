/*
 * Builds the GET request for a city's locations. The static sender puts the state code and city
 * into a query dictionary. The handler then appends them to the /Locations URL and parses the JSON
 * array answer into Location objects.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.Locations;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Registration.LocationSelection
{
    /// <summary>
    /// GET Locations?stateCode=&amp;city=: the pharmacies of a city.
    /// </summary>
    public class GetLocationInformationByCityAndStateCode : ServiceRequest
    {
        private Dictionary<string, string> headers;

        public override string Url => ServicesNorveNex.BaseUrl + "/Locations";

        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method => HttpMethod.Get;

        /// <summary>
        /// Headers are made on first read and reused for later reads on the same request object.
        /// </summary>
        public override Dictionary<string, string> Headers => headers ?? (headers = new ServicesNorveNex().Headers);

        public static async Task<BaseResponseJSONArray<Location>> SendGetLocationInformationByCityAndStateCode(string stateCode, string city)
        {
            var parameters = new Dictionary<string, string> { { "stateCode", stateCode }, { "city", city } };
            return await ServiceRequestHandler.MakeServiceCallJSONArray<Location>(new GetLocationInformationByCityAndStateCode(), null, parameters);
        }
    }
}
