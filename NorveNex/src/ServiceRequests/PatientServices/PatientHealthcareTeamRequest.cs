/*
 * Describes a GET call that returns the healthcare team of one patient as an array of
 * HealthcareTeamMember items. Send pairs a group owner ID with a patient ID, and
 * ServiceRequestHandler makes the call using this request's Url and Headers.
 */
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Headers;
using System.Net.Http;
using System.Collections.Generic;
using NorveNex.Models.Patients;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace NorveNex.ServiceRequests.PatientServices
{
	public class PatientHealthcareTeamRequest : ServiceRequest
	{
		private readonly string GroupOwnerID;
		private readonly string NorveNexPatientID;

		private Dictionary<string,string> headers;

		/// <summary>
		/// Both IDs go in the query; IDs "12" and "345" give BaseUrl +
		/// "/Provider/GetPrescribersPatient?GroupOwnerID=12&amp;NorveNexPatientID=345".
		/// </summary>
		public override string Url =>
			ServicesNorveNex.BaseUrl + "/Provider/GetPrescribersPatient?GroupOwnerID=" + GroupOwnerID + "&NorveNexPatientID=" + NorveNexPatientID;

		public override string LogFriendlyUrl =>
			ServicesNorveNex.BaseUrl + "/Provider/GetPrescribersPatient?GroupOwnerID=GroupOwnerID&NorveNexPatientID=NorveNexPatientID";

		public override HttpMethod Method => HttpMethod.Get;

		/// <summary>
		/// The first read copies the headers of a new ServicesNorveNex into the headers field, and
		/// later reads return that same dictionary.
		/// </summary>
		public override Dictionary<string, string> Headers {
			get {
				if (headers == null) {
					headers = new ServicesNorveNex().Headers;
				}
				return headers;
			}
		}

		public PatientHealthcareTeamRequest(string groupOwnerID, string norveNexPatientID)
		{
			GroupOwnerID = groupOwnerID;
			NorveNexPatientID = norveNexPatientID;
		}

		public static async Task<BaseResponseJSONArray<HealthcareTeamMember>> Send(string groupOwnerID, string norveNexPatientID, CancellationToken token = new CancellationToken())
		{
			return await ServiceRequestHandler.MakeServiceCallJSONArray<HealthcareTeamMember>(
				new PatientHealthcareTeamRequest(groupOwnerID, norveNexPatientID), null, null, token);
		}
	}
}
