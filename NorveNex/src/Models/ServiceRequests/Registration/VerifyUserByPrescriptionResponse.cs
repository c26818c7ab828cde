/*
 * Asks the account service to match a person by last name, prescription number and birth date
 * within a data exchange. It returns the matched RegistrationUser wrapped in ResultListWithData.
 * The inputs go into an anonymous object posted through ServiceRequestHandler.MakeServiceCall.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.Registration;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Registration
{
    public class VerifyUserByPrescriptionResponse : ServiceRequest
    {
        public override string Url => ServicesNorveNex.BaseUrl + "/Account/VerifyUserByPrescription";
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Post;


        private ServicesNorveNex service = new ServicesNorveNex();
        public override Dictionary<string, string> Headers => service.Headers;

        /// <summary>
        /// rxNumber is sent as an integer and bornOn as the caller's string, unchanged, so the
        /// caller decides the date format.
        /// </summary>
        public static async Task<ResultListWithData<RegistrationUser>> VerifyUserByPrescription(string lastName, int rxNumber, string bornOn, string dataExchangeIdentifier)
        {
            var data = new
            {
                lastName = lastName,
                rxNumber = rxNumber,
                bornOn = bornOn,
                dataExchangeIdentifier = dataExchangeIdentifier
            };

            // The anonymous object's member names become the keys of the request data.
            return await ServiceRequestHandler.MakeServiceCall<ResultListWithData<RegistrationUser>>(new VerifyUserByPrescriptionResponse(), data);
        }
    }
}
