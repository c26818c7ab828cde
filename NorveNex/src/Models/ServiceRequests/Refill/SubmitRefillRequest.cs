/*
 * Submits refill requests. SendSubmitRefillRequest turns a RefillRequestInfo into one
 * RefillRequest per selected medication, each with a single detail entry. It POSTs the list with
 * the device id to a URL that holds the logged-in user's patient id and expects a JSON array of
 * TrackingNumber. After the call it logs a diagnostic summary: location, distribution method,
 * medication and patient counts, and whether the location's primary patient is among the selected
 * patients, with error details added on failure.
 */
using NorveNex.Framework.Model.Refill;
using NorveNex.Models;
using NorveNex.Models.Headers;
using NorveNex.Models.Patients;
using NorveNex.Models.Security.User;
using NorveNex.ServiceRequests.Refill.GetRefills;
using NorveNex.UI.Refill;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Refill
{
    public class SubmitRefillRequest : ServiceRequest
    {
        /// <summary>
        /// This is read from the session when the request is constructed, so constructing a
        /// SubmitRefillRequest needs a logged-in session. With id "abc" the URL becomes BaseUrl +
        /// "/refill/abc/v1".
        /// </summary>
        private readonly string groupOwnerId = UserSession.GetUserSession().UserData.NorveNexPatientID;
        private readonly string version = "1";

        public override string Url => ServicesNorveNex.BaseUrl + $"/refill/" + groupOwnerId + $"/v" + version;

        public override string LogFriendlyUrl => ServicesNorveNex.BaseUrl + $"/refill/<groupOwnerId>/v<version>";

        public override HttpMethod Method => HttpMethod.Post;

        public override Dictionary<string, string> Headers => new PatientPortal().Headers;

        public static async Task<BaseResponseJSONArray<TrackingNumber>> SendSubmitRefillRequest(RefillRequestInfo refillRequestInfo)
        {
            // GetMedicationRequestList runs before the service call. A malformed id therefore
            // throws here, and nothing is sent.
            var submitRefillDTO = new RefillRequestList<RefillRequest>()
            {
                CreatedByDeviceID = UserSession.GetUserSession().DeviceID,
                Requests = GetMedicationRequestList(refillRequestInfo)
            };

            var service = new SubmitRefillRequest();
            var result = await ServiceRequestHandler.MakeServiceCallJSONArray<TrackingNumber>(service, submitRefillDTO);

            // get data for diagnostics
            List<string> distinctPatientIds = refillRequestInfo.MedsToRefill.Select(x => x.PatientPersonID).Distinct().ToList();
            // If the location has no primary patient this is null. Contains(null) is then true
            // only when a selected medication has a null PatientPersonID.
            var selectedPatientPioneerPersonId = Patient.GetPrimaryPatientByDataExchangeIdentifierID(
                refillRequestInfo.Location.DataExchangeIdentifier)?.PioneerPersonID;
            // The failure branch runs only for a non-null result that reports IsError; every other
            // case logs the success message.
            if (result != null && result.IsError)
            {
                Log.Information("REFILL : Submit Refill Call Failed. Details: {@Details}",
                    new
                    {
                        DEI = refillRequestInfo.Location.DataExchangeIdentifier ?? "DEI was null",
                        DistributionMethod = refillRequestInfo.ChosenDistributionMethod.ToString() ?? "Distribution Method was null",
                        SelectedRxsCount = refillRequestInfo.MedsToRefill.Count().ToString(),
                        DistinctPatientCount = distinctPatientIds.Count().ToString(),
                        IsActivelySelectedPatient = distinctPatientIds.Contains(selectedPatientPioneerPersonId).ToString(),
                        ErrorCode = result.ErrorCodes?.ToString() ?? "Error Codes was null",
                        ErrorMessage = result.ErrorMessage ?? "Error Message was null",
                        ErrorAdditionalText = result.ErrorTextAdditional ?? "Error Text Additional was null",
                    });
            }
            else
            {
                Log.Information("REFILL : Submit Refill Call Succeeded. Details: {@Details}",
                    new
                    {
                        DEI = refillRequestInfo.Location.DataExchangeIdentifier ?? "DEI was null",
                        DistributionMethod = refillRequestInfo.ChosenDistributionMethod.ToString() ?? "Distribution Method was null",
                        SelectedRxsCount = refillRequestInfo.MedsToRefill.Count().ToString(),
                        DistinctPatientCount = distinctPatientIds.Count().ToString(),
                        IsActivelySelectedPatient = distinctPatientIds.Contains(selectedPatientPioneerPersonId).ToString(),
                    });
            }

            return result;
        }

        /// <summary>
        /// Location, distribution method, pickup option, pickup date and comment are copied into
        /// every request. The Guid constructor throws on a null or non-GUID string, so each
        /// NorveNexPatientID, the location's DataExchangeIdentifier and each RxID must hold a GUID.
        /// </summary>
        private static List<RefillRequest> GetMedicationRequestList(RefillRequestInfo refillRequestInfo)
        {
            var listOfMedicationRequests = new List<RefillRequest>();
            foreach (RefillPrescriptionInfo medication in refillRequestInfo.MedsToRefill)
            {
                listOfMedicationRequests.Add(new RefillRequest()
                {
                    NorveNexPatientID = new Guid(medication.NorveNexPatientID),
                    DataExchangeIdentifier = new Guid(refillRequestInfo.Location.DataExchangeIdentifier),
                    RequestIdentifier = medication.RxID,
                    ConveyanceType = refillRequestInfo.ChosenDistributionMethod,
                    UserPickupTimeOption = refillRequestInfo.UserPickupTimeType,
                    PickupLaterDate = refillRequestInfo.PickupTime,
                    Comments = refillRequestInfo.Comment,
                    DetailList = GetRefillRequestDetailsList(medication)
                });
            }

            return listOfMedicationRequests;
        }

        private static List<RefillRequestDetail> GetRefillRequestDetailsList(RefillPrescriptionInfo medication)
        {
            // Each medication maps to exactly one detail, pairing its parsed RxID with its Rx
            // number.
            return new List<RefillRequestDetail>
            {
                new RefillRequestDetail()
                {
                    GardaDorID = new Guid(medication.RxID),
                    RxNumber = medication.RxNumber
                }
            };
        }
    }
}
