/*
 * Requests the list of security questions from the account service and returns them as a
 * JSON-array response of SecurityQuestion items.
 */
using NorveNex.Models.GlobalID;
using NorveNex.Models.Headers;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Registration
{
    /// <summary>
    /// One question as the service returns it, an integer ID and its display text.
    /// </summary>
    public class SecurityQuestion
    {
        public int SecurityQuestionID { get; set; }
        public string Text { get; set; }
    }

    public class GetSecurityQuestionsRequest : ServiceRequest
    {
        public override string Url => ServicesNorveNex.BaseUrl + "/Account/GetSecurityQuestions";
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Post;


        private ServicesNorveNex service = new ServicesNorveNex();
        public override Dictionary<string, string> Headers => service.Headers;

        public static async Task<BaseResponseJSONArray<SecurityQuestion>> GetSecurityQuestions()
        {
            // Uses MakeServiceCallJSONArray rather than MakeServiceCall because the response is an
            // array. No request data is sent, even though the method is POST.
            return await ServiceRequestHandler.MakeServiceCallJSONArray<SecurityQuestion>(new GetSecurityQuestionsRequest(), null);
        }
    }
}
