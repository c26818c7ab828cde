/*
 * Fetches the logged-in patient's dynamic profile by GET and returns its locations.
 * DynamicProfileRequest builds its URL from the session's patient ID. DynamicProfile passes that
 * request to ServiceRequestHandler.MakeServiceCall with no body and the caller's cancellation
 * token, and the reply is deserialized into DynamicProfileResponse.data.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NorveNex.Models.Headers;
using NorveNex.Models.Locations;
using NorveNex.Models.Security.User;

namespace NorveNex.Models.ServiceRequests
{
    public class DynamicProfileResponse : BaseResponse
    {
        public Data data { get; set; }

    }
    internal class DynamicProfileRequest : ServiceRequest
    {

        public override string Url
        {
            // The patient ID is read from the current session each time the URL is requested.
            get => $"{ServicesNorveNex.BaseUrl}/Patient/DynamicProfile/{UserSession.GetUserSession().UserData.NorveNexPatientID}/v2";
        }

        /// <summary>
        /// The logged form stops before the patient ID and the version segment.
        /// </summary>
        public override string LogFriendlyUrl => $"{ServicesNorveNex.BaseUrl}/Patient/DynamicProfile/";

        public override HttpMethod Method
        {
            get { return HttpMethod.Get; }
        }

        /// <summary>
        /// Created once per request instance and reused by every Headers read.
        /// </summary>
        private ServicesNorveNex service = new ServicesNorveNex();

        public override Dictionary<string, string> Headers
        {
            get => service.Headers;
        }

        public static async Task<DynamicProfileResponse> DynamicProfile(CancellationToken token = default(CancellationToken))
        {
            return await ServiceRequestHandler.MakeServiceCall<DynamicProfileResponse>(new DynamicProfileRequest(), null, null, null, token);
        }
    }
    public class Data
    {
        public Location[] locations { get; set; }
    }

}
