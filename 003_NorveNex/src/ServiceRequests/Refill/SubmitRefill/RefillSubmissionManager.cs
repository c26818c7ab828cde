using System.Threading.Tasks;
using NorveNex.UI.Refill;

namespace NorveNex.ServiceRequests.Refill.SubmitRefill
{
    // Declared for the refill workflow; its members are written with the refill jobs.
    public static class RefillSubmissionManager
    {
        public static Task<RefillSubmissionResult> SubmitRefill(RefillRequestInfo refillRequestInfo)
        {
            return Task.FromResult(new RefillSubmissionResult());
        }
    }

    public class RefillSubmissionResult : NorveNex.Models.ServiceRequests.BaseResponse
    {
    }
}
