/*
 * Describes the POST to /Patients that creates a NorveNex patient from person, data-exchange,
 * name, birth-date and phone values. The ID the service returns is read back through
 * CreateNorveNexPatientResponse.
 */
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Headers;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System;

namespace NorveNex.ServiceRequests.Registration
{
	/// <summary>
	/// This adds NorveNexPatientID to BaseResponse as a public field.
	/// </summary>
	public class CreateNorveNexPatientResponse : BaseResponse
	{
		public string NorveNexPatientID;
	}

	public class CreateNorveNexPatientRequest : ServiceRequest
	{
		private Dictionary<string,string> headers;

		public override string Url => ServicesNorveNex.BaseUrl + "/Patients";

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

		/// <summary>
		/// Returning false here sets this call apart from those that include the token, such as
		/// AccountCreateRequest.
		/// </summary>
		public override bool IncludeToken {
			get { return false; }
		}

		public static async Task<CreateNorveNexPatientResponse> SendCreateNorveNexPatient(
			string personID,
			string dataExchangeIdentifier,
			string firstName,
			string lastName,
			DateTime bornOn,
			string phoneID,
			CancellationToken token = new CancellationToken()) {

			// BornOn is passed as a DateTime. RegistrationLookupRequest, by contrast, formats its
			// date into a string first.
			var body = new {
				PersonID = personID,
				DataExchangeIdentifier = dataExchangeIdentifier,
				FirstName = firstName,
				LastName = lastName,
				BornOn = bornOn,
                PhoneID = phoneID
			};

			return await ServiceRequestHandler.MakeServiceCall<CreateNorveNexPatientResponse>(
				new CreateNorveNexPatientRequest(), body, null, null, token);
		}
	}
}
