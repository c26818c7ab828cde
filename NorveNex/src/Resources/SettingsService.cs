/*
 * Builds and sends the POST to /Mobile/VersionSettings, which returns a pharmacy's SMS terms and
 * the app-version check together. Create fills the body from the pharmacy identifier, the phone
 * number and the version ID of the first stored LatestVersionInfo. SettingsService posts that body
 * and reads the JSON answer as an AdvancedResponse of MobileVersionSettingResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NorveNex.Framework.Model.Mobile;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Settings;

namespace NorveNex.Resources
{
    /// <summary>
    /// The pharmacy's SMS terms and the app-version check for a phone number at a pharmacy.
    /// </summary>
    public class MobileVersionSettingResult
    {
        public SmsTerms SmsTerms { get; set; }

        public Models.Settings.VersionCheckResult VersionCheckResult { get; set; }
    }

    public class MobileSettingsServiceRequest : ServiceRequest
    {
        readonly ServicesNorveNex service = new ServicesNorveNex();

        public override string Url => ServicesNorveNex.BaseUrl + "/Mobile/VersionSettings";

        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method => HttpMethod.Post;

        public override Dictionary<string, string> Headers => service.Headers;

        public MobileVersionSettingsRequest Body { get; private set; }

        /// <summary>
        /// Nothing here is awaited; the Task comes from Task.FromResult. With no LatestVersionInfo
        /// in Realm, LastShowedVersionPromptForVersionID is sent as null.
        /// </summary>
        public static Task<MobileSettingsServiceRequest> Create(Guid? dataExchangeIdentifier, string phoneNumber)
        {
            var latestVersion = RealmManager.All<LatestVersionInfo>().FirstOrDefault();
            return Task.FromResult(new MobileSettingsServiceRequest
            {
                Body = new MobileVersionSettingsRequest
                {
                    DataExchangeIdentifier = dataExchangeIdentifier,
                    PhoneNumber = phoneNumber,
                    VersionCheckModel = new VersionCheckBindingModelV2 { LastShowedVersionPromptForVersionID = latestVersion?.LatestVersionIDGuid }
                }
            });
        }
    }

    public static class SettingsService
    {
        public static Task<AdvancedResponse<MobileVersionSettingResult>> MobileVersionSettingsGet(MobileSettingsServiceRequest request, CancellationToken token)
        {
            // The request's Body is passed as the data, so Send serializes that object, not the
            // request, as the JSON content.
            return ServiceRequestHandler.MakeServiceCall<AdvancedResponse<MobileVersionSettingResult>>(request, request.Body, token: token);
        }
    }
}
