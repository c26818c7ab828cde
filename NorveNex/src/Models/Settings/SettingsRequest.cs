/*
 * Declares the settings answer and the request that fetches it from /Mobile/Settings. The
 * interface method only performs the HTTP call, while the static Settings delegates to AppLoader
 * rather than calling it directly.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;
using NorveNex.ServiceRequests.PatientServices;

namespace NorveNex.Models.Settings
{
    /// <summary>
    /// GroupOwnerID is nullable, so the answer may leave it out.
    /// </summary>
    public class SettingsResponse : BaseResponse
    {
        public Guid? GroupOwnerID { get; set; }

        public List<PatientResponse> Patients { get; set; }

        public LatestVersionInfo LatestVersionInfo { get; set; }
    }

    /// <summary>
    /// The account's settings: its group owner, patients and the latest app version.
    /// </summary>
    public class SettingsRequest : ServiceRequest, ISettingsRequest
    {
        readonly ServicesNorveNex service = new ServicesNorveNex();

        public override string Url => ServicesNorveNex.BaseUrl + "/Mobile/Settings";

        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method => HttpMethod.Get;

        /// <summary>
        /// Headers come from the one ServicesNorveNex made with this request object and are read on
        /// each access.
        /// </summary>
        public override Dictionary<string, string> Headers => service.Headers;

        /// <summary>
        /// Implemented explicitly, so it can be called only through an ISettingsRequest reference,
        /// which leaves the name Settings free for the static method below.
        /// </summary>
        Task<SettingsResponse> ISettingsRequest.Settings(CancellationToken token)
        {
            return ServiceRequestHandler.MakeServiceCall<SettingsResponse>(this, token: token);
        }

        /// <summary>
        /// Downloads the settings and stores the patients and their pharmacies in Realm.
        /// </summary>
        public static Task<SettingsResponse> Settings(CancellationToken token = default)
        {
            return new AppLoader().SettingsPatientsAndLocations(token);
        }
    }
}
