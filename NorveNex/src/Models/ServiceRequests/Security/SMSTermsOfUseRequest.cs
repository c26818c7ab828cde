/*
 * Records the user's choice on the SMS terms of use. It combines the first stored AccountUser's
 * GlobalUserID with the primary location's identifiers and posts the terms ID and the opt value.
 * Whatever the outcome, it then updates the local LastTermsAccepted record for SMS terms.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.Locations;
using NorveNex.Models.Security;
using NorveNex.Models.Security.User;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Security
{
    public class SMSTermsOfUseRequest : ServiceRequest
    {
        public override string Url => $"{ServicesNorveNex.BaseUrl}/Account/Legal/SmsTermsOfUse/Audit";

        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method => HttpMethod.Post;

        public override Dictionary<string, string> Headers => new ServicesNorveNex().Headers;

        public static async Task<AdvancedResponse<int>> AcceptSMSTermsOfUseRequest(int smsTermsID, int optIn = 1)
        {
            // Expects a stored AccountUser and a primary location. Both are read before the
            // request is built.
            var UserID = RealmManager.All<AccountUser>().ToList().FirstOrDefault().GlobalUserID;
            var PrimaryLocation = LocationManager.GetPrimaryLocation();
            var PioneerPersonID = PrimaryLocation.PioneerPersonID;
            var LocationDEI = PrimaryLocation.DataExchangeIdentifier;

            var RequestBody = new
            {
                Opt = optIn,
                GlobalUserID = UserID,
                PioneerPersonID,
                DataExchangeIdentifier = LocationDEI,
                TermsID = smsTermsID,
                Display = true,
            };

            var responseContent = await ServiceRequestHandler.MakeServiceCall<AdvancedResponse<int>>(new SMSTermsOfUseRequest(), RequestBody);

            // Write changes to the object in the realm DB.
            LastTermsAccepted.UpdateTermsInRealm(TermsOfUseType.SMSTerms, smsTermsID, responseContent.IsSuccessful);

            return responseContent;
        }
    }
}
