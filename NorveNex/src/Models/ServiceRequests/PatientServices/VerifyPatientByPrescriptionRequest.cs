/*
 * Verifies a patient against a prescription. It POSTs the last name, Rx number, birth date and
 * pharmacy data exchange identifier, together with the logged-in user's patient id, and reads
 * account and username details back into VerifyPatientData. The URL holds no identifiers, so the
 * logged URL is the same as Url.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.Security.User;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.PatientServices
{
	public class VerifyPatientData
	{
		public string GlobalUserID { get; set; }
		public string Username { get; set; }
		public string EmailAddress { get; set; }
		public string DataExchangeIdentifier { get; set; }
		public string AuthenticationLocationID { get; set; }
		public string PersonID { get; set; }
		public string FirstName { get; set; }
		public string NorveNexPatientID { get; set; }
		/// <summary>
		/// These flags come from the service and are only carried here; nothing in this class sets
		/// them.
		/// </summary>
		public bool NewGlobalID { get; set; }
		public bool IsUsernameValid { get; set; }
		public bool IsUsernameAvailable { get; set; }
	}

	public class VerifyPatientByPrescriptionRequest : ServiceRequest
	{
		public override string Url => ServicesNorveNex.BaseUrl + $"/Account/VerifyPatientByPrescription";

		public override string LogFriendlyUrl => Url;

		public override HttpMethod Method => HttpMethod.Post;

		public override Dictionary<string, string> Headers => new ServicesNorveNex().Headers;

		public static async Task<ResultListWithData<VerifyPatientData>> VerifyPatient(string LastName, int? RxNumber, DateTime? DateOfBirth, string DataExchangeIdentifier)
		{
			// The serialized field names differ from the parameter names (DEIdentifier, BirthDate,
			// NorveNexPatientIDRequest), so they must stay as written. A null RxNumber or
			// DateOfBirth is sent as null. The session must exist, or this throws before the call.
			var verifyRxForPatientDTO = new
			{
				DEIdentifier = DataExchangeIdentifier,
				RxNumber = RxNumber,
				LastName = LastName,
				BirthDate = DateOfBirth,
				NorveNexPatientIDRequest = UserSession.GetUserSession().UserData.NorveNexPatientID
			};

			return await ServiceRequestHandler.MakeServiceCall<ResultListWithData<VerifyPatientData>>(new VerifyPatientByPrescriptionRequest(), verifyRxForPatientDTO);
		}
	}
}
