/*
 * Serilog enricher that stamps every event with platform, device, user-session, current-screen and
 * app-version values, then runs the PII sanitizer over the result. Each value is read fresh per
 * event, so it reflects the session state at the moment of logging. Absent sessions or user data
 * fall back to the text none instead of leaving the property out.
 */
using NorveNex.Models.Security.User;
using NorveNex.UI.Utilities;
using Serilog.Core;
using Serilog.Events;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorveNex.Models.Logging.Serilog
{
    public class LogEnricher : ILogEventEnricher
    {
        /// <summary>
        /// Placeholder names match the property keys added in Enrich, so a message logged with this
        /// template renders the enriched values.
        /// </summary>
        public static string EnrichedDataTemplate = "Enriched Data" +
                    "\nSourceContext: {SourceContext}" +
                    "\nDeviceID: {DeviceID}," +
                    "\nPrimary DEI: {PrimaryDEI}," +
                    "\nGlobal User ID: {GlobalUserID}," +
                    "\nTerms Required: {TermsRequired}," +
                    "\nSMS Terms Required: {SMSTermsRequired}," +
                    "\nCurrent Terms ID: {CurrentTermsID}," +
                    "\nCurrent Terms Agreed On: {CurrentTermsAgreedOn}," +
                    "\nLast Login On: {LastLoginOn}," +
                    "\nCurrent Screen: {CurrentScreen}," +
                    "\nAppVersion: {AppVersion}";

        /// <summary>
        /// Resolved from the Xamarin.Forms DependencyService when the enricher is constructed.
        /// </summary>
        private readonly ILogPropertySanitizer _propertySanitizer = DependencyService.Get<PiiLogSanitizer>();

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // SourceContext is NorveNex.Android on Android and NorveNex.iOS on every other
            // platform, and AddOrUpdateProperty below replaces any SourceContext already on the
            // event.
            var stringProperties = new List<KeyValuePair<string, string>>()
                                       {
                                           new KeyValuePair<string, string>("SourceContext", Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? "NorveNex.Android" : "NorveNex.iOS"),
                                           new KeyValuePair<string, string>("DeviceID", UserSession.GetUserSession()?.DeviceID ?? "none"),
                                       };

            stringProperties.Add(new KeyValuePair<string, string>("PrimaryDEI", UserSession.GetUserSession()?.UserData?.PrimaryDataExchangeIdentifier ?? "none"));
            stringProperties.Add(new KeyValuePair<string, string>("GlobalUserID", UserSession.GetUserSession()?.UserData?.GlobalUserID ?? "none"));
            // With no session or user data, the null-conditional chain yields null and the value
            // becomes none; otherwise the bool renders as True or False.
            stringProperties.Add(new KeyValuePair<string, string>("TermsRequired", UserSession.GetUserSession()?.UserData?.TermsAcceptanceRequired.ToString() ?? "none"));
            stringProperties.Add(new KeyValuePair<string, string>("SMSTermsRequired", UserSession.GetUserSession()?.UserData?.SMSTermsAcceptanceRequired.ToString() ?? "none"));
            stringProperties.Add(new KeyValuePair<string, string>("CurrentTermsID", UserSession.GetUserSession()?.UserData?.CurrentTermsOfUseID ?? "none"));
            stringProperties.Add(new KeyValuePair<string, string>("CurrentTermsAgreedOn", UserSession.GetUserSession()?.UserData?.CurrentTermsAgreedOn?.ToString() ?? "none"));
            stringProperties.Add(new KeyValuePair<string, string>("LastLoginOn", UserSession.GetUserSession()?.UserData?.LastLoginOn?.ToString() ?? "none"));
            stringProperties.Add(new KeyValuePair<string, string>("CurrentScreen", ContentPageUtilities.GetCurrentContentPage()?.ToString() ?? "none"));
            // AppVersion has no fallback and takes whatever VersionTracking reports.
            stringProperties.Add(new KeyValuePair<string, string>("AppVersion", VersionTracking.CurrentVersion));

            foreach (var stringProperty in stringProperties)
            {
                var logEventPropertyValue = propertyFactory.CreateProperty(stringProperty.Key, stringProperty.Value);
                logEvent.AddOrUpdateProperty(logEventPropertyValue);
            }

            // Sanitizing runs last so it also sees the values just added.
            _propertySanitizer.SanitizeProperties(logEvent, propertyFactory);
        }
    }
}
