/*
 * Builds each service's base URL by adding a fixed path to Root. Root is read from the environment
 * on every access.
 */
using System;

namespace NorveNex.Models.ServiceRequests
{
    /// <summary>
    /// Every service base URL, derived from the one setting NORVENEX_BASE_URL (for example http://127.0.0.1:5080).
    /// </summary>
    public static class BaseURLManager
    {
        public const string BaseUrlSetting = "NORVENEX_BASE_URL";

        public static string Root => (Environment.GetEnvironmentVariable(BaseUrlSetting) ?? "").TrimEnd('/');

        public static string ServicesNorveNex => Root + "/services";

        public static string Messaging => Root + "/messaging";

        public static string PatientPortal => Root + "/portal";

        public static string Lorriria => Root + "/lorriria";

        public static string LorririaNotifications => Root + "/lorriria-notifications";

        public static string Keycloak => Root + "/keycloak";
    }
}
