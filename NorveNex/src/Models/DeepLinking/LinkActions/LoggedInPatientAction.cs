/*
 * Reads patient-identifying query values from a deep link and, still inside its constructor, works
 * out where the link should lead and whether it should run at once; subclasses switch on the
 * stored NavigationTargetData.
 */
using System;
using System.Collections.Generic;
using NorveNex.Models.Locations;
using NorveNex.Models.Patients;

namespace NorveNex.Models.DeepLinking.LinkActions
{
    public class LoggedInPatientAction : DeepLinkBase
    {
        #region Constants
        /// <summary>
        /// Compared with string.Equals against trimmed query keys, so only these lowercase
        /// spellings match.
        /// </summary>
        private const string DATA_EXCHANGE_IDENTIFIER = "dei";
        private const string PERSON_IDENTIFIER = "personid";
        private const string FIRST_NAME = "firstname";
        private const string LAST_NAME = "lastname";
        #endregion

        /// <summary>
        /// Gets the data exchange identifier.
        /// </summary>
        /// <value>The data exchange identifier.</value>
        public string DataExchangeIdentifier { get; set; }

        public string PersonId { get; }

        public string FirstName { get; }

        public string LastName { get; }

        /// <summary>
        /// Settable so that, after a location is added, the target can be recomputed for the same
        /// link.
        /// </summary>
        public (LinkNavigationTarget navigationTarget, IList<Patient> patients, Location location) NavigationTargetData { get; set; }

        public bool PerformActionImmediately { get; set; }

        public bool DataPresent => !string.IsNullOrWhiteSpace(DataExchangeIdentifier) || !string.IsNullOrWhiteSpace(PersonId) || !string.IsNullOrWhiteSpace(FirstName) || !string.IsNullOrWhiteSpace(LastName);

        public LoggedInPatientAction(Uri deepLinkUri) : base(deepLinkUri)
        {
            DataExchangeIdentifier = DeepLinkUtilities.GetParameterValue(DATA_EXCHANGE_IDENTIFIER, AllParameters);
            PersonId = DeepLinkUtilities.GetParameterValue(PERSON_IDENTIFIER, AllParameters);
            FirstName = DeepLinkUtilities.GetParameterValue(FIRST_NAME, AllParameters);
            LastName = DeepLinkUtilities.GetParameterValue(LAST_NAME, AllParameters);
            // Needs all four identifying values above assigned first, since
            // DetermineNavigationTarget reads them from this instance; it runs before any subclass
            // constructor body.
            NavigationTargetData = DeepLinkUtilities.DetermineNavigationTarget(this);
            PerformActionImmediately = DeepLinkUtilities.DeterminePerformTime(NavigationTargetData.navigationTarget);
        }
    }
}
