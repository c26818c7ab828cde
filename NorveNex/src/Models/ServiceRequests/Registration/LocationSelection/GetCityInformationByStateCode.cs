/*
 * Sends the GET for the city names of one state and returns them as a JSON array of strings. The
 * state code is escaped into the path.
 */
using NorveNex.Models.Headers;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Registration.LocationSelection
{
    /// <summary>
    /// GET Locations/States/{stateCode}/Cities: the names of the cities of a state that have pharmacies.
    /// </summary>
    public class GetCityInformationByStateCode : ServiceRequest
    {
        private readonly string StateCode;

        private Dictionary<string, string> headers;

        /// <summary>
        /// EscapeDataString percent-encodes reserved characters, so "N Y" becomes N%20Y. A null
        /// code becomes empty, which gives /Locations/States//Cities.
        /// </summary>
        public override string Url => ServicesNorveNex.BaseUrl + "/Locations/States/" + Uri.EscapeDataString(StateCode ?? "") + "/Cities";

        /// <summary>
        /// The log URL is the full URL, so it includes the state code.
        /// </summary>
        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method => HttpMethod.Get;

        /// <summary>
        /// The headers are built on the first read and reused by this request object afterwards.
        /// </summary>
        public override Dictionary<string, string> Headers => headers ?? (headers = new ServicesNorveNex().Headers);

        public GetCityInformationByStateCode(string stateCode)
        {
            StateCode = stateCode;
        }

        public static async Task<BaseResponseJSONArray<string>> SendGetCityInformationByStateCode(string stateCode)
        {
            return await ServiceRequestHandler.MakeServiceCallJSONArray<string>(new GetCityInformationByStateCode(stateCode));
        }
    }
}
