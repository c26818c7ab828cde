/*
 * Removes a patient from the logged-in user's group with a DELETE. The owner id comes from the
 * session and the removed patient's id is passed in, and both go into the URL path. No body is
 * passed to the service call.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.Patients;
using NorveNex.Models.Security.User;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.PatientServices
{
	public class RemovePatientResponseInfo
	{
		private string GroupOwnerID { get; set; }
		private int NoOfMembers { get; set; }
	}

	public class RemovePatientRequest : ServiceRequest
	{
		/// <summary>
		/// These fields are set only by the object initializer in PatientDelete. Url reads them, so
		/// they must be filled before the call.
		/// </summary>
		private string PatientNorveNexIDOwner;
		private string NorveNexPatientIDForAction;

		public override string LogFriendlyUrl => ServicesNorveNex.BaseUrl + $"/patient/group/Owner/<PatientNorveNexIDOwner>/Patient/<NorveNexPatientIDForAction>";

		public override string Url => ServicesNorveNex.BaseUrl + $"/patient/group/Owner/{PatientNorveNexIDOwner}/Patient/{NorveNexPatientIDForAction}";

		public override HttpMethod Method => HttpMethod.Delete;

		public override Dictionary<string, string> Headers => new ServicesNorveNex().Headers;

		public static async Task<ResultListWithData<RemovePatientResponseInfo>> PatientDelete(string NorveNexPatientID)
		{
			var request = new RemovePatientRequest()
			{
				NorveNexPatientIDForAction = NorveNexPatientID,
				PatientNorveNexIDOwner = UserSession.GetUserSession().UserData.NorveNexPatientID
			};

			return await ServiceRequestHandler.MakeServiceCall<ResultListWithData<RemovePatientResponseInfo>>(request);
		}
	}
}
