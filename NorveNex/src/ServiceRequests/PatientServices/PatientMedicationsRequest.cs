/*
 * Describes a POST that returns a patient's medications as an array of MedicationInformation
 * items. The IDs and an optional date range travel in the body instead of the URL. Send builds the
 * request and passes its Body to ServiceRequestHandler.
 */
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Headers;
using System.Net.Http;
using System.Collections.Generic;
using NorveNex.Models.Medication;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorveNex.ServiceRequests.PatientServices
{
	public class PatientMedicationsRequest : ServiceRequest
	{
		private readonly string GroupOwnerID;
		private readonly string NorveNexPatientID;
		private readonly DateTimeOffset? StartDate;
		private readonly DateTimeOffset? EndDate;

		private Dictionary<string,string> headers;

		public override string Url => ServicesNorveNex.BaseUrl + "/Patient/GetNorveNexPatientMedications";

		/// <summary>
		/// The URL contains no IDs, so the log form is simply Url.
		/// </summary>
		public override string LogFriendlyUrl => Url;

		public override HttpMethod Method => HttpMethod.Post;

		public override Dictionary<string, string> Headers {
			get {
				if (headers == null) {
					headers = new ServicesNorveNex().Headers;
				}
				return headers;
			}
		}

		public PatientMedicationsRequest(string groupOwnerID, string norveNexPatientID, DateTimeOffset? startDate, DateTimeOffset? endDate)
		{
			GroupOwnerID = groupOwnerID;
			NorveNexPatientID = norveNexPatientID;
			StartDate = startDate;
			EndDate = endDate;
		}
		/// <summary>
		/// Each read builds a new anonymous object. Null dates stay null, and GetAllMeds is always
		/// sent as true.
		/// </summary>
		public object Body => new
		{
            GroupOwnerID,
            NorveNexPatientID,
            StartDate,
            EndDate,
            GetAllMeds = true
        };

		/// <summary>
		/// Both dates default to null, so a caller can omit the range.
		/// </summary>
		public static async Task<BaseResponseJSONArray<MedicationInformation>> Send(string groupOwnerID, string norveNexPatientID, DateTimeOffset? startDate = null, DateTimeOffset? endDate = null, CancellationToken token = new CancellationToken())
        {
            var request = new PatientMedicationsRequest(groupOwnerID, norveNexPatientID, startDate, endDate);
            return await ServiceRequestHandler.MakeServiceCallJSONArray<MedicationInformation>(request, request.Body, null, token);
        }
    }
}
