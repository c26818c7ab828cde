/*
 * Adds a patient to the logged-in user's patient group. The POST goes to a URL that holds the
 * logged-in user's NorveNex patient id, and the body pairs that owner id with the new patient's
 * ids and last name. Each request builds its headers from its own ServicesNorveNex instance.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.Patients;
using NorveNex.Models.Security.User;
using Serilog;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.PatientServices
{
	public class AddPatientResponseInfo
	{
		private string GroupOwnerID { get; set; }
		private int NoOfMembers { get; set; }
	}

	public class AddPatientRequest : ServiceRequest
	{
		/// <summary>
		/// The null-conditional chain leaves the id segment empty when there is no session.
		/// AddPatient itself dereferences the session directly.
		/// </summary>
		public override string Url => ServicesNorveNex.BaseUrl + $"/Patient/group/Owner/{UserSession.GetUserSession()?.UserData?.NorveNexPatientID}";

		public override string LogFriendlyUrl => ServicesNorveNex.BaseUrl + $"/Patient/group/Owner/<norvenexPatientID>";

		public override HttpMethod Method => HttpMethod.Post;

		public override Dictionary<string, string> Headers => service.Headers;

		private ServicesNorveNex service = new ServicesNorveNex();

		public static async Task<ResultListWithData<AddPatientResponseInfo>> AddPatient(string LastName, string NewPatientNorveNexPatientID, string NewPatientPioneerPersonID, string DataExchangeIdentifier)
		{
			// This needs a session with UserData set; otherwise it throws before any request is
			// made.
			var loggedInNorveNexPatientID = UserSession.GetUserSession().UserData.NorveNexPatientID;

			// The property names of this anonymous object are the field names the service
			// receives, so renaming one changes the request.
			var patientObject = new
			{
				LastName = LastName,
				PatientNorveNexID = NewPatientNorveNexPatientID,
				PatientIDOwner = loggedInNorveNexPatientID,
				PatientPersonId = NewPatientPioneerPersonID,
				DataExchangeIdentifier = DataExchangeIdentifier
			};

			return await ServiceRequestHandler.MakeServiceCall<ResultListWithData<AddPatientResponseInfo>>(new AddPatientRequest(), patientObject);
		}
	}
}
