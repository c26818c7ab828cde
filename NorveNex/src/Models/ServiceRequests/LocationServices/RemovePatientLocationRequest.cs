/*
 * Removes a patient's location link. It posts the caller's identifiers plus the session patient ID
 * to a fixed URL and returns the raw string response.
 */
using System.Threading.Tasks;
using NorveNex.Models.Security.User;
using NorveNex.Models.Headers;
using System.Net.Http;
using System.Collections.Generic;

namespace NorveNex.Models.ServiceRequests.LocationServices {
	public class RemovePatientLocationRequest : ServiceRequest {
		public override string Url => $"{ServicesNorveNex.BaseUrl}/Patient/RemovePatientLocation";

		public override string LogFriendlyUrl => Url;

		public override HttpMethod Method => HttpMethod.Post;
		public override Dictionary<string, string> Headers => new ServicesNorveNex ().Headers;

		public static async Task <BaseResponseString> Remove (string GardaDorPersonID, string AuthenticationLocationID, string DataExchangeIdentifier) {
			// The session's NorveNexPatientID is sent twice, as both PatientGlobalUserID and
			// NorveNexPatientID. The URL carries no identifiers.
			var requestData = new { GardaDorPersonID, AuthenticationLocationID, DataExchangeIdentifier, PatientGlobalUserID = UserSession.GetUserSession().UserData.NorveNexPatientID, NorveNexPatientID = UserSession.GetUserSession().UserData.NorveNexPatientID };

			return await ServiceRequestHandler.MakeStringServiceCall(new RemovePatientLocationRequest(), requestData);
		}
	}
}
