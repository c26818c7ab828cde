/*
 * Holds the registration code and the matching identifiers for the POST to
 * /Account/RegistrationCode/validate, sent without a token. RegistrationService.ValidateCode
 * passes this instance as the body.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.ServiceRequests.Registration.ValidationCode
{
	public class ValidateCodeRequest : ServiceRequest
	{
		private Dictionary<string, string> headers;

		/// <summary>
		/// The properties are get-only, so the constructor sets them once.
		/// </summary>
		public Guid PersonID { get; }
		public Guid DataExchangeIdentifier { get; }
		public int? SmsTermsID { get; }
		public string RegistrationCode { get; }
		public Guid? PatientPhoneID { get; }

		public override string Url => ServicesNorveNex.BaseUrl + "/Account/RegistrationCode/validate";

		public override string LogFriendlyUrl => Url;

		public override HttpMethod Method => HttpMethod.Post;

		public override Dictionary<string, string> Headers
		{
			get
			{
				if (headers == null)
				{
					headers = new ServicesNorveNex().Headers;
				}
				return headers;
			}
		}

		public override bool IncludeToken
		{
			get { return false; }
		}

		/// <summary>
		/// As in SendValidationCodeRequest, the data-exchange ID is the first argument and the
		/// person ID the second.
		/// </summary>
		public ValidateCodeRequest(Guid dataExchangeIdentifier, Guid personId, int? smsTermsID, string registrationCode, Guid? patientPhoneId)
		{
			PatientPhoneID = patientPhoneId;
			DataExchangeIdentifier = dataExchangeIdentifier;
			PersonID = personId;
			SmsTermsID = smsTermsID;
			RegistrationCode = registrationCode;
		}
	}
}
