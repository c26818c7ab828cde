/*
 * Adds nothing to BaseResponse; LegalDocument derives from it to share that response shape.
 */
using NorveNex.Models.GlobalID;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.ServiceRequests.Legal;


namespace NorveNex.Models.GlobalID
{
    public class GlobalIDBase : BaseResponse
    {
    }
}
