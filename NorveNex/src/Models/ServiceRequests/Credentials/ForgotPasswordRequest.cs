/*
 * Posts a username to the forgot-password endpoint and returns the service's BaseResponse
 * unchanged. Nothing local is read or updated.
 */
using System.Threading.Tasks;
using NorveNex.Models.Headers;
using System.Collections.Generic;
using System.Net.Http;

namespace NorveNex.Models.ServiceRequests.Credentials {
	public class ForgotPasswordRequest : ServiceRequest {
		public override string Url => $"{ServicesNorveNex.BaseUrl}/Account/ForgotPassword";

		public override string LogFriendlyUrl => Url;

		public override HttpMethod Method => HttpMethod.Post;

		
		public override Dictionary<string, string> Headers => new ServicesNorveNex ().Headers;

		/// <summary>
		/// The anonymous object sends a single Username field, named after the parameter.
		/// </summary>
		public static async Task<BaseResponse> PasswordRequest(string Username) {
			var requestData = new { Username };
			return await ServiceRequestHandler.MakeServiceCall<BaseResponse>(new ForgotPasswordRequest(), requestData);
		}
	}
}
