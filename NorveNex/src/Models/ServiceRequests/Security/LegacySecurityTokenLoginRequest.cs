using System.Threading.Tasks;
using NorveNex.Models.Headers;
using NorveNex.Models.Security;
using System.Net.Http;
using System.Collections.Generic;
using NorveNex;
using System;

namespace NorveNex.Models.ServiceRequests.Security {
	// Never instantiate this directly. 
	public class LegacySecurityTokenLoginRequest : ServiceRequest {
		public override string Url => $"{ServicesNorveNex.BaseUrl}/app/legacytoken";

		public override string LogFriendlyUrl => Url;

		public override HttpMethod Method => HttpMethod.Post;
		public override Dictionary<string, string> Headers => service.Headers;
		
		public static async Task<AuthenticationResult> LegacySecurityTokenLogin (object securityToken) {
			var loginResult = await ServiceRequestHandler.MakeServiceCall<AuthenticationResult>(new LegacySecurityTokenLoginRequest(), securityToken);
			// Make sure to properly set userSession after you make a create session call. Keep it clean.
			ValidateCredentialsRequest.ProcessAuthenticationResult(loginResult);

			return loginResult;
		}

		ServicesNorveNex service = new ServicesNorveNex();
	}
}
