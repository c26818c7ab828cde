/*
 * Holds the values for /Account/ValidationCode/Send/v2, a POST made without a token. Through
 * RegistrationService.RequestRegistrationCode, this instance itself is the body.
 */
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Headers;
using System.Net.Http;
using System.Collections.Generic;
using NorveNex.Framework;
using System;

namespace NorveNex.ServiceRequests.Registration.ValidationCode
{
	public class SendValidationCodeRequest : ServiceRequest
	{
		private Dictionary<string, string> headers;

		public Guid PersonID { get; set; }
		public Guid DataExchangeIdentifier { get; set; }
		public ContactPreference? ContactPreference { get; set; }
		public string PatientPhoneID { get; set; }
		public int? SmsTermsID { get; set; }
		/// <summary>
		/// The getter always returns true, and the property has no setter.
		/// </summary>
		public bool ReturnAdvancedResponse { get { return true; } }

		public override string Url => ServicesNorveNex.BaseUrl + "/Account/ValidationCode/Send/v2";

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

		public override bool IncludeToken {
			get { return false; }
		}

		/// <summary>
		/// The data-exchange ID comes before the person ID here. ContactPreference is always set to
		/// SMSPhone, whatever the caller wants. PatientPhoneID is a string, whereas
		/// ValidateCodeRequest takes a Guid?.
		/// </summary>
		public SendValidationCodeRequest(Guid dataExchangeIdentifier, Guid personID, int? smsTermsID, string patientPhoneID)
		{
			PersonID = personID;
			DataExchangeIdentifier = dataExchangeIdentifier;
			SmsTermsID = smsTermsID;
			ContactPreference = NorveNex.ServiceRequests.Registration.ValidationCode.ContactPreference.SMSPhone;
			PatientPhoneID = patientPhoneID;
        }
	}
}
