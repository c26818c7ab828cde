/*
 * Holds the registration-lookup query and posts it to /Account/Registration/Lookup without a
 * token. RegistrationService.RegistrationLookup passes this instance itself as the body argument,
 * so its public properties carry the search values.
 */
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Headers;
using System.Net.Http;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;

namespace NorveNex.ServiceRequests.Registration
{
	public class RegistrationLookupRequest : ServiceRequest
	{
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string DateOfBirth { get; set; }

		public string CellPhoneNumber { get; set; }
		public string EmailAddress { get; set; }

		public Guid? LocationDEI { get; set; }
		public Guid? PioneerPersonID { get; set; }

		private Dictionary<string,string> headers;

		public override string Url => ServicesNorveNex.BaseUrl + "/Account/Registration/Lookup";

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

		public RegistrationLookupRequest(string firstName, string lastName, DateTime dateOfBirth, 
			string cellPhoneNumber, string emailAddress, Guid? locationDEI, Guid? pioneerPersonID)
		{
			// Json.NET writes the date as a quoted ISO string, and Replace strips the quotes. For
			// example, 4 May 1990 with Unspecified kind becomes "1990-05-04T00:00:00".
			var settings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.IsoDateFormat };
			string serializedDate = JsonConvert.SerializeObject(dateOfBirth, settings);

			FirstName = firstName;
			LastName = lastName;
			DateOfBirth = serializedDate.Replace("\"", "");
			CellPhoneNumber = cellPhoneNumber;
			EmailAddress = emailAddress;
			LocationDEI = locationDEI;
			PioneerPersonID = pioneerPersonID;
		}
	}
}
