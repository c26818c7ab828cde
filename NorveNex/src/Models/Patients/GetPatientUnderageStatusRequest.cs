/*
 * Fetches an underage status for each stored patient from the messaging service and saves the
 * results to the local Realm store, no more often than a set interval. GetAndSaveUnderageStatuses
 * reads all Patient records. GetPatientUnderageStatus sends them as identifier pairs in a POST
 * through ServiceRequestHandler, using this request's URL, method and JWT headers. The returned
 * status list is then added or updated in Realm. A static timestamp, shared by all calls, decides
 * when a refresh is due.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Settings;
using NorveNex;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Realms;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NorveNex.Models.Patients
{
    public class GetPatientUnderageStatusResponse : BaseResponse
    {
        #region Response Properties

        public IList<PatientUnderageStatus> PatientUnderageStatusList { get; set; }

        #endregion
    }

    public class GetPatientUnderageStatusRequest : ServiceRequest
    {
        #region Service Request Properties


        /// <summary>
        /// This value is read as minutes, so a refresh happens once more than 24 minutes have
        /// passed.
        /// </summary>
        private const int RefreshTime = 24;
        /// <summary>
        /// This starts at DateTime.MinValue, so the first call in a process always refreshes. It is
        /// not persisted, so each restart refreshes again.
        /// </summary>
        private static DateTime timeOfLastUpdate;

        public override string Url =>
          MessagingNorveNex.BaseUrl + "/GetPatientUnderageStatus";

        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method => HttpMethod.Post;

        public override Dictionary<string, string> Headers =>
            new MessagingNorveNex(MessagingNorveNex.AuthenticationType.JWT)
            .Headers;
        #endregion

        #region Request Helpers
        public static async Task<GetPatientUnderageStatusResponse> GetPatientUnderageStatus(IList<Patient> patients)
        {
            List<object> patientsAndDeOid = new List<object>();

            foreach (var patient in patients)
            {
                // Each patient adds one object pairing its data exchange identifier with its
                // person ID, and an empty patient list sends an empty array.
                patientsAndDeOid.Add(
                    new
                    {
                        DataExchangeIdentifierID = patient.DataExchangeIdentifier,
                        PioneerPersonID = patient.PioneerPersonID
                    });
            }

            var requestPostBody = new
            {
                PatientAndDataExchangeIdentifier = patientsAndDeOid
            };

            var response = await ServiceRequestHandler.MakeServiceCall<GetPatientUnderageStatusResponse>(new GetPatientUnderageStatusRequest(),
                requestPostBody);

            return response;
        }

        public static async Task GetAndSaveUnderageStatuses()
        {
            TimeSpan timeSinceLastUpdate = DateTime.Now - timeOfLastUpdate;
            System.Console.WriteLine(timeSinceLastUpdate);
            if (timeSinceLastUpdate > TimeSpan.FromMinutes(RefreshTime))
            {
                RealmManager.AddOrUpdate((await GetPatientUnderageStatus(RealmManager.All<Patient>().ToList())).PatientUnderageStatusList);
                // This is set only after the save returns, so if the call or save throws, the next
                // call tries again.
                timeOfLastUpdate = DateTime.Now;
            }
        }

        #endregion
    }
}
