/*
 * Links a pharmacy location to a patient. AddLocationToPatient puts the patient ID into the URL
 * path and the person and exchange identifiers into the body. It then parses the reply as a JSON
 * array of AddPatientPharmacyResponse items.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.Security.User;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.LocationServices
{
    public class AddPatientPharmacyResponse
    {
        public string PatientPersonID;
        public string DataExchangeIdentifier;
        public string AuthenticationLocationID;
    }

    public class AddPatientLocationRequest : ServiceRequest
    {
        /// <summary>
        /// Set by AddLocationToPatient after construction. Url depends on it being assigned before
        /// the call is made.
        /// </summary>
        private string norveNexPatientID;

        public override string Url => ServicesNorveNex.BaseUrl + "/Patient/" + norveNexPatientID + "/Location";

        /// <summary>
        /// Masks the patient ID so it does not appear in logs.
        /// </summary>
        public override string LogFriendlyUrl => ServicesNorveNex.BaseUrl + "/Patient/<norvenexPatientID>/Location";

        public override HttpMethod Method => HttpMethod.Post;

        public override Dictionary<string, string> Headers => new ServicesNorveNex ().Headers;

        public static async Task<BaseResponseJSONArray<AddPatientPharmacyResponse>> AddLocationToPatient(string NorveNexPatientID, string GardaDorPersonID, string DataExchangeIdentifier)
        {
            var request = new AddPatientLocationRequest();
            request.norveNexPatientID = NorveNexPatientID;

            // PatientGlobalUserID comes from the current session's NorveNexPatientID, not from the
            // NorveNexPatientID argument used in the URL.
            var requestData = new { GardaDorPersonID, DataExchangeIdentifier, PatientGlobalUserID = UserSession.GetUserSession().UserData.NorveNexPatientID };

            return await ServiceRequestHandler.MakeServiceCallJSONArray<AddPatientPharmacyResponse>(request, requestData);
        }
    }

}
