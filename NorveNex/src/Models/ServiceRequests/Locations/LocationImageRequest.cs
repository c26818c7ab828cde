/*
 * Fetches a location image as bytes. The image is addressed by a data exchange identifier placed
 * in the URL path. Callers go through the static GetLocationImage, since the constructor is
 * private. The log URLs replace the identifier with a placeholder.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.Security.User;
using Serilog;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Locations
{
    public class LocationImageRequest : ServiceRequest
    {
        private string DataExchangeIdentifier { get; set; }

        public override string LogFriendlyUrl => $"{ServicesNorveNex.BaseUrl}/image/Location/<DataExchangeIdentifier>";

        /// <summary>
        /// Gives the masked URL without needing an instance. It must stay in step with
        /// LogFriendlyUrl.
        /// </summary>
        public static string GetLogFriendlyUrl()
        {
            return $"{ServicesNorveNex.BaseUrl}/image/Location/<DataExchangeIdentifier>";
        }

        private readonly ServicesNorveNex service = new ServicesNorveNex();

        private LocationImageRequest(string DEID)
        {
            // A null or empty identifier is only logged, not rejected. The request still goes out,
            // with a URL ending in "/image/Location/".
            if (String.IsNullOrEmpty(DEID))
            {
                Log.Information("DEI was null when trying to get location image. Details: {@Details}", new
                {
                    CreatedDateTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm tt")
                });
            }

            DataExchangeIdentifier = DEID;
        }

        public override string Url => $"{ServicesNorveNex.BaseUrl}/image/Location/{DataExchangeIdentifier}";

        public override HttpMethod Method => HttpMethod.Get;

        /// <summary>
        /// Headers are read from a ServicesNorveNex created once per request instance.
        /// </summary>
        public override Dictionary<string, string> Headers => service.Headers;

        public static async Task<BaseResponseByteArray> GetLocationImage(string DEID)
        {
            return await ServiceRequestHandler.MakeByteArrayServiceCall(new LocationImageRequest(DEID));
        }
    }
}
