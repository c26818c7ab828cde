/*
 * Fetches a pharmacy location's image bytes by data exchange identifier, returning the request
 * task without awaiting it.
 */
using System.Threading.Tasks;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.Models.ServiceRequests.Locations
{
    public class LocationImage : ILocationImage
    {
        public Task<BaseResponseByteArray> Get(string dataExchangeIdentifier) 
            => LocationImageRequest.GetLocationImage(dataExchangeIdentifier);
    }
}
