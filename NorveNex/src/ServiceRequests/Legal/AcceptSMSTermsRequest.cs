/*
 * Posts the SMS-terms acceptance and turns every failure into one generic error that can be
 * displayed. The request object doubles as the JSON body, so its public properties, including
 * ReturnAdvancedResponse, are serialized by Json.NET. A failure comes back as the same
 * AdvancedResponse with a localized title, message and OK button, whether the error handler
 * catches it or it is thrown.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NorveNex.Framework;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;
using Serilog;

namespace NorveNex.ServiceRequests.Legal
{
    /// <summary>
    /// POST Account/Legal/SmsTerms/Accept: records that the patient (pharmacy person record at a
    /// location) accepted the SMS terms for the chosen phone number, before a validation code is sent.
    /// </summary>
    public class AcceptSMSTermsRequest : ServiceRequest
    {
        public override string Url => ServicesNorveNex.BaseUrl + "/Account/Legal/SmsTerms/Accept";
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Post;

        /// <summary>
        /// Headers are made once, when the request object is constructed.
        /// </summary>
        private readonly Dictionary<string, string> _headers = new ServicesNorveNex().Headers;
        public override Dictionary<string, string> Headers => _headers;

        public string PioneerPersonID { get; set; }

        public string DataExchangeIdentifier { get; set; }

        public string PatientPhoneID { get; set; }

        public int? SmsTermsID { get; set; }

        /// <summary>
        /// Always true; as a public property it goes out as part of the serialized body.
        /// </summary>
        public bool ReturnAdvancedResponse => true;

        public AcceptSMSTermsRequest(string pioneerPersonID, string dataExchangeIdentifier, string patientPhoneID, int? smsTermsID)
        {
            PioneerPersonID = pioneerPersonID;
            DataExchangeIdentifier = dataExchangeIdentifier;
            PatientPhoneID = patientPhoneID;
            SmsTermsID = smsTermsID;
        }

        /// <summary>
        /// The error handler given to MakeServiceCall ignores the exception, response and body, so
        /// the server's own error text never reaches the caller.
        /// </summary>
        public static async Task<AdvancedResponse<ServiceResult?>> AcceptSMSTerms(string pioneerPersonID, string dataExchangeIdentifier, string patientPhoneID, int? smsTermsID, CancellationToken token = default(CancellationToken))
        {
            var request = new AcceptSMSTermsRequest(pioneerPersonID, dataExchangeIdentifier, patientPhoneID, smsTermsID);
            try
            {
                return await ServiceRequestHandler.MakeServiceCall<AdvancedResponse<ServiceResult?>>(request, request, null,
                    (exception, response, content) => GenericError(), token);
            }
            catch (Exception e)
            {
                // Covers anything thrown outside Send's own catch; it is logged as an error and
                // answered with the same generic response.
                Log.Error(e, "Unexpected exception in AcceptSMSTermsRequest");
                return GenericError();
            }
        }

        static AdvancedResponse<ServiceResult?> GenericError() => new AdvancedResponse<ServiceResult?>
        {
            CancelButtonText = AppResources.StandardButtons_Ok,
            DisplayErrorTitle = AppResources.Service_GenericErrorTitle,
            DisplayErrorMessage = AppResources.Service_GenericErrorMessage
        };
    }
}
