/*
 * Fetches the rules the registration screens use to check user input with a GET to the account
 * service, and deserializes them into UserDataValidationSettingsResponse. ValidationEntry holds
 * one rule, a validation type ID, a regex and two messages. GetValidationSettings sends no body
 * and returns the whole settings object in one call.
 */
using NorveNex.Models.Headers;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorveNex.Models.ServiceRequests.Registration
{
    public class UserDataValidationSettingsResponse : BaseResponse
    {
        /// <summary>
        /// Each of these collections can hold several ValidationEntry rules for the same field.
        /// </summary>
        public IEnumerable<ValidationEntry> PasswordValidators { get; set; }
        public IEnumerable<ValidationEntry> UsernameValidators { get; set; }
        public IEnumerable<ValidationEntry> EmailValidators { get; set; }
        public IEnumerable<ValidationEntry> SecQuestionValidators { get; set; }
        public IEnumerable<ValidationEntry> SecAnswerValidators { get; set; }
        /// <summary>
        /// These are single values rather than entry lists: a length limit, plus one regex each for
        /// email and phone.
        /// </summary>
        public int MaxEmailLength { get; set; }
        public string RegexEmail { get; set; }
        public string RegexPhone { get; set; }
        public IEnumerable<string> SecurityQuestionsAddedLegend { get; set; }
        /// <summary>
        /// Used together with SecurityQuestionsAddedLegend, which lists strings rather than rules.
        /// </summary>
        public int SecurityQuestionCount { get; set; }
        /// <summary>
        /// Both an absolute oldest birth date and a minimum age are provided, so a birth date can
        /// be bounded at both ends.
        /// </summary>
        public DateTime UserOldestDateOfBirth { get; set; }
        public int MinimumUserAge { get; set; }

    }

    public class ValidationEntry
    {
        /// <summary>
        /// Public fields rather than properties, unlike the response class above.
        /// </summary>
        public int ValidationTypeID;
        public string Regex;
        public string UserMessage;
        public string ErrorMessage;
    }

    public class UserDataValidationSettingsRequest: ServiceRequest
    {
        public override string Url => ServicesNorveNex.BaseUrl + "/Account/GetUserDataValidationSettings";
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Get;


        private ServicesNorveNex service = new ServicesNorveNex();
        public override Dictionary<string, string> Headers => service.Headers;

        public static async Task<UserDataValidationSettingsResponse> GetValidationSettings()
        {
            return await ServiceRequestHandler.MakeServiceCall<UserDataValidationSettingsResponse>(new UserDataValidationSettingsRequest(),null);
        }
    }
}
