/*
 * Fetches and accepts legal documents through ServiceRequestHandler. The document type is sent as
 * its integer value in string form. If the token is already cancelled, the method returns null
 * without making a call.
 */
using System.Threading;
using System.Threading.Tasks;
using NorveNex.ServiceRequests.Account;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.ServiceRequests.Legal;

namespace NorveNex.Models.GlobalID
{
    public class LegalDocument : GlobalIDBase
    {
        public static string UrlPath => "Mobile/Legal/";

        public int? ID { get; set; }
        public string Content { get; set; }
        public bool UserAcceptanceRequired { get; set; }

        public static async Task<LegalDocument> GetLegalDocument(LegalDocumentType type, CancellationToken token)
        {
            if (token.IsCancellationRequested) { return null; }

            // A type whose integer value is 2 becomes the request argument "2".
            return await ServiceRequestHandler.MakeServiceCall<LegalDocument>(new LegalGetServiceRequest(((int)type).ToString()), token: token);
        }

        public static async Task<LegalAcceptResponseData> AcceptLegalDocument(LegalDocumentType type, int legalDocumentID, bool scrolledToBottom, CancellationToken token)
        {
            // An anonymous object passed to MakeServiceCall as the request data. Its property
            // names come from the parameter names, so renaming a parameter renames the property.
            var requestData = new { legalDocumentID, scrolledToBottom };
            if (token.IsCancellationRequested) { return null; }
            return await ServiceRequestHandler.MakeServiceCall<LegalAcceptResponseData>(new LegalPostServiceRequest(((int)type).ToString()), requestData, token: token);
        }

        public class LegalAcceptResponseData : BaseResponse
        {
            public bool Successful { get; set; }
            public string Message { get; set; }
        }
    }
}
