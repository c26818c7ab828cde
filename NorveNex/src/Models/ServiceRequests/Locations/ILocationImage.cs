/*
 * Contract for fetching a location's image bytes by its data exchange identifier.
 */
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Locations
{
    public interface ILocationImage
    {
        Task<BaseResponseByteArray> Get(string dataExchangeIdentifier);
    }
}
