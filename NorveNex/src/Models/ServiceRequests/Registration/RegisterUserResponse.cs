using NorveNex.Models.Headers;
using NorveNex.Models.Registration;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Registration
{
    public class RegisterUserResponse : ServiceRequest
    {
        public override string Url => ServicesNorveNex.BaseUrl + "/Account/RegisterUser";
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Post;


        private ServicesNorveNex service = new ServicesNorveNex();
        public override Dictionary<string, string> Headers => service.Headers;

        

        public static async Task<ResultListWithData<RegUserResult>> RegisterUser(RegistrationUser user)
        {
			//websrvice will assume if SMSPhone provided, SMSPhoneOptIn = true
			//which is bad if we didn't collect the field and defaulted it to ""
			if (user.SMSPhone == "") { user.SMSPhone = null; }

			return await ServiceRequestHandler.MakeServiceCall<ResultListWithData<RegUserResult>>(new RegisterUserResponse(), user);
        }
    }
}
