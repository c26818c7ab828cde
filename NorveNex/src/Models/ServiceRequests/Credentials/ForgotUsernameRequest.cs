/*
 * Posts an email address to the forgot-username endpoint and returns the BaseResponse as received.
 * No local state is touched.
 */
using System.Threading.Tasks;
using NorveNex.Models.Headers;
using System.Collections.Generic;
using System.Net.Http;

namespace NorveNex.Models.ServiceRequests.Credentials {
	public class ForgotUsernameRequest : ServiceRequest{
		public override string Url => $"{ServicesNorveNex.BaseUrl}/Account/ForgotUsername";

		public override string LogFriendlyUrl => Url;

		public override HttpMethod Method => HttpMethod.Post;

		public override Dictionary<string, string> Headers => new ServicesNorveNex ().Headers;

		/// <summary>
		/// The body's field name EmailAddress comes from the parameter name, so renaming the
		/// parameter changes the JSON.
		/// </summary>
		public static async Task<BaseResponse> RequestUsername(string EmailAddress) {
			var requestData = new { EmailAddress };
			return await ServiceRequestHandler.MakeServiceCall<BaseResponse>(new ForgotUsernameRequest(), requestData);
		}
	}
}
