/*
 * Describes a POST to /Users/GlobalIDUser that creates an account from an email address and a
 * patient ID. Unlike CreateNorveNexPatientRequest and the lookup and validation requests, it
 * leaves IncludeToken as the base class defines it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;

namespace NorveNex.ServiceRequests.Registration
{
	public class AccountCreateRequest : ServiceRequest
	{

		private Dictionary<string, string> headers;

		public override string Url
		{
			get { return ServicesNorveNex.BaseUrl + "/Users/GlobalIDUser"; }
		}

		public override string LogFriendlyUrl { get { return Url; } }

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

		/// <summary>
		/// The two values go in an anonymous body, and the call returns a plain BaseResponse.
		/// </summary>
		public static async Task<BaseResponse> SendCreateAccount(string emailAddress, string norveNexPatientID, CancellationToken token = new CancellationToken())
		{
			var body = new
			{
				EmailAddress = emailAddress,
				NorveNexPatientID = norveNexPatientID
			};

			return await ServiceRequestHandler.MakeServiceCall<BaseResponse>(
				 new AccountCreateRequest(), body, null, null, token);
		}
	}
}
