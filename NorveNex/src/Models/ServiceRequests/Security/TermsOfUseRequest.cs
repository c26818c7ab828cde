using NorveNex.Models.Headers;
using NorveNex.Models.Security;
using NorveNex.Models.Security.User;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Security
{
    public class TermsOfUseRequest : ServiceRequest
    {
        public override string Url => $"{ServicesNorveNex.BaseUrl}/Account/Legal/TermsOfUse";

        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method => HttpMethod.Post;

        public override Dictionary<string, string> Headers => service.Headers;

        private ServicesNorveNex service = new ServicesNorveNex();

        //This will accept the users terms of use version, but then mark it as the most recent
        public static async Task<BaseResponse> AcceptTermsOfUseRequest(int legalDocumentID, bool scrolledToBottom)
        {
            var requestData = new { LegalDocumentID = legalDocumentID, ScrolledToBottom = scrolledToBottom };

            var responseObj = await ServiceRequestHandler.MakeStringServiceCall(new TermsOfUseRequest(), requestData);

            // Write changes to the object in the realm DB.
            LastTermsAccepted.UpdateTermsInRealm(TermsOfUseType.TermsOfUse, legalDocumentID, !responseObj.IsError);

            return responseObj;
        }
    }
}
