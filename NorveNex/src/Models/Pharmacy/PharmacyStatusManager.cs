/*
 * Builds the GET request for one pharmacy's status, with its GUID in the path. The request is sent
 * through ServiceRequestHandler.MakeServiceCall, and the task is returned without being awaited.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.Models.Pharmacy
{
    /// <summary>
    /// Asks the services for a pharmacy's open/closed status (GET /pharmacy/{DEI}/status). A failed call
    /// gives a response with IsError set and no TemporarilyClosed value.
    /// </summary>
    public static class PharmacyStatusManager
    {
        public static Task<LocationStatus> getLocationStatus(Guid dataExchangeIdentifier)
        {
            return ServiceRequestHandler.MakeServiceCall<LocationStatus>(new LocationStatusRequest(dataExchangeIdentifier));
        }

        class LocationStatusRequest : ServiceRequest
        {
            readonly Guid dataExchangeIdentifier;

            public LocationStatusRequest(Guid dataExchangeIdentifier)
            {
                this.dataExchangeIdentifier = dataExchangeIdentifier;
            }

            /// <summary>
            /// The GUID is interpolated in its default hyphenated form. The log form swaps it for a
            /// placeholder so that the identifier does not appear in logs.
            /// </summary>
            public override string Url => ServicesNorveNex.BaseUrl + $"/pharmacy/{dataExchangeIdentifier}/status";

            public override string LogFriendlyUrl => ServicesNorveNex.BaseUrl + "/pharmacy/<DEI>/status";

            public override HttpMethod Method => HttpMethod.Get;

            /// <summary>
            /// A new ConsolidatedViewHeaders is built each time Headers is read.
            /// </summary>
            public override Dictionary<string, string> Headers => new ConsolidatedViewHeaders().Headers;
        }
    }
}
