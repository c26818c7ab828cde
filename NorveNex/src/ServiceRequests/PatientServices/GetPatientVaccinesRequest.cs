/*
 * Fetches a patient's vaccines as a JSON array from a URL with the group owner in its path and the
 * patient in its query. The log form of the URL swaps both IDs for their names.
 */
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Headers;
using System.Net.Http;
using System.Collections.Generic;
using NorveNex.Models.Patients;
using System.Threading;
using System.Threading.Tasks;

namespace NorveNex.ServiceRequests.PatientServices
{
	public class GetPatientVaccinesRequest : ServiceRequest
	{
		private readonly string GroupOwnerID;
		private readonly string NorveNexPatientID;

		private Dictionary<string,string> headers;

		/// <summary>
		/// A null ID leaves an empty path segment or an empty query value.
		/// </summary>
		public override string Url =>
			ServicesNorveNex.BaseUrl + "/Patients/" + GroupOwnerID + "/Vaccines?norveNexPatientID=" + NorveNexPatientID;

		public override string LogFriendlyUrl => ServicesNorveNex.BaseUrl + "/Patients/GroupOwnerID/Vaccines?norveNexPatientID=NorveNexPatientID";

		public override HttpMethod Method => HttpMethod.Get;

		public override Dictionary<string, string> Headers {
			get {
				if (headers == null) {
					headers = new ServicesNorveNex().Headers;
				}
				return headers;
			}
		}

		public GetPatientVaccinesRequest(string groupOwnerID, string norveNexPatientID)
		{
			GroupOwnerID = groupOwnerID;
			NorveNexPatientID = norveNexPatientID;
		}

		// The patient's group owner is read from Realm, as the profile download does
		public static async Task<BaseResponseJSONArray<Vaccine>> GetPatientVaccines(string norveNexPatientID, CancellationToken token = new CancellationToken())
		{
			var patient = Patient.GetPatientByNorveNexPatientID(norveNexPatientID);
			// When the patient is not found locally, or has no group owner, the patient ID itself
			// is used as the group owner.
			return await ServiceRequestHandler.MakeServiceCallJSONArray<Vaccine>(
				new GetPatientVaccinesRequest(patient?.GroupOwnerID ?? norveNexPatientID, norveNexPatientID), null, null, token);
		}
	}
}
