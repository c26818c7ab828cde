/*
 * Fetches the current terms-of-use legal document with a GET to the account service and returns it
 * as a LegalDocument. The static GetCurrentTermsOfUse builds a parameter dictionary and passes it
 * to ServiceRequestHandler.MakeServiceCall with a null body.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.GlobalID;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace NorveNex.Models.ServiceRequests.Registration
{
    public class GetCurrentTermsOfUseResponse : ServiceRequest
    {
        public override string Url => ServicesNorveNex.BaseUrl + "/Account/Legal/TermsOfUse";
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Get;

        private ServicesNorveNex service = new ServicesNorveNex();
        public override Dictionary<string, string> Headers => service.Headers;

        public static async Task<LegalDocument> GetCurrentTermsOfUse(string dataExchangeIdentifier)
        {
            // Only dataExchangeIdentifier varies per call, because the terms and privacy link
            // values are fixed strings.
            var parameters = new Dictionary<string, string> {
                { "termsLink", "https://patient.pharmacy.example/TermsOfUse" },
                { "privacyLink", "https://patient.pharmacy.example/PrivacyPolicy" },
                { "dataExchangeIdentifier", dataExchangeIdentifier }
            };

            // The null second argument means no request body is sent, and the parameters go in the
            // third argument instead.
            return await ServiceRequestHandler.MakeServiceCall<LegalDocument>(new GetCurrentTermsOfUseResponse(), null, parameters);
        }
    }
}
