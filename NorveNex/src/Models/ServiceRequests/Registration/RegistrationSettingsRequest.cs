using NorveNex.Models.Headers;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace NorveNex.Models.ServiceRequests.Registration
{
    /// <summary>
    /// GET Account/Registration/Settings: the validation rules, terms of use, SMS terms and code settings
    /// the registration wizards use. Sent before sign-in, so without a session token.
    /// </summary>
    public class RegistrationSettingsRequest : ServiceRequest
    {
        private readonly string SmsPhone;

        private Dictionary<string, string> headers;

        public override string Url => ServicesNorveNex.BaseUrl + "/Account/Registration/Settings"
            + (string.IsNullOrEmpty(SmsPhone) ? "" : "?smsPhone=" + Uri.EscapeDataString(SmsPhone));

        public override string LogFriendlyUrl => ServicesNorveNex.BaseUrl + "/Account/Registration/Settings";

        public override HttpMethod Method => HttpMethod.Get;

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

        public override bool IncludeToken => false;

        public RegistrationSettingsRequest(string smsPhone)
        {
            SmsPhone = smsPhone;
        }
    }
}
