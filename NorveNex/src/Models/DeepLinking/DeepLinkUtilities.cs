using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using NorveNex.Models.DeepLinking.LinkActions;
using NorveNex.Models.Locations;
using NorveNex.Models.Patients;

namespace NorveNex.Models.DeepLinking
{
    public static class DeepLinkUtilities
    {
        #region Constants
        private const string UNIVERSAL_LINK = "app.pharmacy-app.example";
        #endregion

        /// <summary>
        /// Gets the action text.
        /// </summary>
        /// <returns>The action text.</returns>
        /// <param name="deepLinkUri">Deep link URI.</param>
        public static String GetActionText(Uri deepLinkUri)
        {
            if (deepLinkUri.Host.ToLower() == UNIVERSAL_LINK)
            {
                return deepLinkUri.LocalPath.TrimStart('/');
            }

            return deepLinkUri.Host;
        }

        /// <summary>
        /// Gets the action type.
        /// </summary>
        /// <returns>The action type.</returns>
        /// <param name="actionText">Action text.</param>
        public static DeepLinkActionType GetActionType(String actionText)
        {
            switch (actionText.ToLower())
            {
                case "register":
                case "registration":
                case "register/":
                case "registration/":
                    return DeepLinkActionType.Registration;
                case "refill":
                case "refills":
                case "refill/":
                case "refills/":
                    return DeepLinkActionType.Refill;
                case "profile":
                case "profile/":
                    return DeepLinkActionType.Profile;
                case "reminder":
                case "reminders":
                case "reminder/":
                case "reminders/":
                    return DeepLinkActionType.Reminder;
                case "messaging":
                case "messaging/":
                    return DeepLinkActionType.Messaging;
                case "validate":
                case "validate/":
                    return DeepLinkActionType.Validate;
                case "login":
                case "login/":
                    return DeepLinkActionType.Login;
                default:
                    return DeepLinkActionType.Unknown;
            }
        }

        /// <summary>
        /// Gets all parameters.
        /// </summary>
        /// <returns>The parameters.</returns>
        /// <param name="deepLinkUri">Deep link URI.</param>
        public static NameValueCollection GetAllParameters(Uri deepLinkUri)
        {
            return HttpUtility.ParseQueryString(deepLinkUri.Query);
        }

        /// <summary>
        /// Gets the parameter value.
        /// </summary>
        /// <returns>The parameter value.</returns>
        /// <param name="parameterName">Parameter name.</param>
        /// <param name="queryItems">Query items.</param>
        public static String GetParameterValue(String parameterName, NameValueCollection queryItems)
        {
            var kvp = queryItems?.AllKeys.SelectMany(queryItems.GetValues, (k, v) => new { key = k?.Trim(), value = v?.Trim() });

            return kvp?.Where(item => string.Equals(item.key, parameterName) && !string.IsNullOrEmpty(item.value)).Select(item => item.value).FirstOrDefault();
        }

        /// <summary>
        /// Determines the navigation target.
        /// </summary>
        /// <returns>The navigation target.</returns>
        /// <param name="patientAction">Patient action.</param>
        public static (LinkNavigationTarget, IList<Patient>, Location) DetermineNavigationTarget(LoggedInPatientAction patientAction)
        {
            if (!AccountManager.UserIsLoggedIn)
            {
                return (LinkNavigationTarget.NotLoggedIn, null, null);
            }

            if (!patientAction.DataPresent)
            {
                return (LinkNavigationTarget.NoParameters, null, null);
            }

            //Check if there's a DEI
            var targetLocation = LocationManager.GetLocationWithDataExchangeIdentifier(patientAction.DataExchangeIdentifier);
            if (!string.IsNullOrEmpty(patientAction.DataExchangeIdentifier) && targetLocation == null)
            {
                return (LinkNavigationTarget.AddLocation, null, null);
            }

            //Check if there's a DEI and we have a location
            if (!string.IsNullOrEmpty(patientAction.DataExchangeIdentifier) && targetLocation != null)
            {
                return DeterminePatientTargetAtLocation(targetLocation, patientAction);
            }

            //check if there's a unique user identifier and/or a first and last name
            if (!string.IsNullOrEmpty(patientAction.PersonId) || (!string.IsNullOrEmpty(patientAction.FirstName) && !string.IsNullOrEmpty(patientAction.LastName)))
            {
                return DeterminePatientTargetAllPatients(patientAction);
            }

            //unknown, show an error
            return (LinkNavigationTarget.UnknownError, null, null);
        }

        /// <summary>
        /// Determines whether the action should be performed immediately.
        /// </summary>
        /// <returns><c>true</c>, if the action should be performed immediately, <c>false</c> otherwise.</returns>
        /// <param name="navigationTarget">Navigation target.</param>
        public static bool DeterminePerformTime(LinkNavigationTarget navigationTarget)
        {
            return navigationTarget == LinkNavigationTarget.UnknownError ||
                navigationTarget == LinkNavigationTarget.SinglePatient ||
                navigationTarget == LinkNavigationTarget.NoPatientDataFound;
        }

        /// <summary>
        /// Determines the patient target at location.
        /// </summary>
        /// <returns>The patient target at location.</returns>
        /// <param name="patientAction">Patient action.</param>
        /// <param name="location">Location.</param>
        private static (LinkNavigationTarget navigationTarget, IList<Patient> relevantPatients, Location location) DeterminePatientTargetAtLocation(Location location, LoggedInPatientAction patientAction)
        {
            // Get the patients at this location
            var patientsForLocation = location.DataExchangeIdentifierGuid != null ? Patient.GetAllPatientsAtLocation(location.DataExchangeIdentifierGuid.Value) : new List<Patient>();
            if (!patientsForLocation.Any())
            {
                return (LinkNavigationTarget.NoPatientDataFound, null, null);
            }

            if (patientsForLocation.Count == 1)
            {
                return (LinkNavigationTarget.SinglePatient, patientsForLocation, location);
            }

            //check if there's a person id
            var patient = Patient.GetPatient(patientAction?.PersonId, patientAction?.DataExchangeIdentifier);
            if (!string.IsNullOrEmpty(patientAction?.PersonId) && patient != null)
            {
                return (LinkNavigationTarget.SinglePatient, new List<Patient>() { patient }, location);
            }

            var targetPatients = patientsForLocation.Where(p => p?.FirstName?.ToLower() == patientAction?.FirstName?.ToLower() && p?.LastName?.ToLower() == patientAction?.LastName?.ToLower())?.ToList();
            if (!string.IsNullOrEmpty(patientAction?.FirstName) && !string.IsNullOrEmpty(patientAction.LastName) && targetPatients.Count == 1)
            {
                return (LinkNavigationTarget.SinglePatient, targetPatients, location);
            }

            //Let the user choose among the patients at this location
            return (LinkNavigationTarget.MultiplePatients, patientsForLocation, location);
        }

        /// <summary>
        /// Determines the patient target all patients.
        /// </summary>
        /// <returns>The patient target all patients.</returns>
        /// <param name="patientAction">Patient action.</param>
        private static (LinkNavigationTarget navigationTarget, IList<Patient> relevantPatients, Location location) DeterminePatientTargetAllPatients(LoggedInPatientAction patientAction)
        {
            var allPatients = PatientManager.GetAllPatients();
            //if the user only has 1 patient at all locations, go to their Rx History
            if (allPatients.Count() == 1)
            {
                return (LinkNavigationTarget.SinglePatient, allPatients, LocationManager.GetLocationWithDataExchangeIdentifier(allPatients.FirstOrDefault()?.DataExchangeIdentifier));
            }

            //if there's Person ID Attribute present and we found a patient with this unique id and DEI
            var patient = Patient.GetPatient(patientAction?.PersonId, patientAction?.DataExchangeIdentifier);
            if (!string.IsNullOrEmpty(patientAction?.PersonId) && patient != null)
            {
                return (LinkNavigationTarget.SinglePatient, new List<Patient>() { patient }, LocationManager.GetLocationWithDataExchangeIdentifier(patient.DataExchangeIdentifier));
            }

            var targetPatients = allPatients.Where(p => p?.FirstName?.ToLower() == patientAction?.FirstName?.ToLower() && p?.LastName?.ToLower() == patientAction?.LastName?.ToLower())?.ToList();
            if (!string.IsNullOrEmpty(patientAction?.FirstName) && !string.IsNullOrEmpty(patientAction.LastName) && targetPatients.Count == 1)
            {
                return (LinkNavigationTarget.SinglePatient, targetPatients, LocationManager.GetLocationWithDataExchangeIdentifier(targetPatients.FirstOrDefault()?.DataExchangeIdentifier));
            }

            //if there's only one location, go straight to patient selction
            var locations = LocationManager.GetAllLocations();
            var navigationTarget = locations.Count == 1
                ? (LinkNavigationTarget.MultiplePatients, allPatients, locations.FirstOrDefault())
                : (LinkNavigationTarget.LocationSelection, null, null);

            return navigationTarget;
        }
    }
}
