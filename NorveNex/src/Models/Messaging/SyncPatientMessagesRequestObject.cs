/*
 * Carries the parameters of one SyncPatientMessages request; the static factory is the only way to
 * build one, since every property has a private setter. The factory resolves both person IDs from
 * stored Patient records rather than copying the caller's string. It passes the mode flags, ID
 * list and date range through unchanged.
 */
namespace NorveNex.Models.Messaging
{
    using System;
    using System.Collections.Generic;
    using NorveNex.Models.Patients;

    public class SyncPatientMessagesRequestObject
    {
        public string DataExchangeIdentifierID { get; private set; }

        public string PioneerPersonID { get; private set; }

        public string AboutUserPioneerPersonID { get; private set; }

        public bool GetXMostRecentMessagesForDateRange { get; private set; }

        public bool IsFirstDownloadOfMessages { get; private set; }
        public List<string> MessageIDList { get; private set; }
        public DateTimeOffset? StartDate { get; private set; }
        public DateTimeOffset? EndDate { get; private set; }
        /// <summary>
        /// PioneerPersonID always comes from the location's primary patient, and
        /// AboutUserPioneerPersonID from the patient matching pioneerPersonID; either is null when
        /// its lookup finds nothing. Example: called for a dependent at a location, PioneerPersonID
        /// is the primary patient's ID and AboutUserPioneerPersonID is the dependent's.
        /// </summary>
        public static SyncPatientMessagesRequestObject CreateSyncPatientMessageRequestObject(
                                    string dataExchangeIdentifierID,
                                    string pioneerPersonID,
                                    bool getXMostRecentMessagesForDateRange = true,
                                    bool isFirstDownloadOfMessages = false,
                                    List<string> messageIDList = null,
                                    DateTimeOffset? startDate = null,
                                    DateTimeOffset? endDate = null)
        {
            var primaryPatient = Patient.GetPrimaryPatientByDataExchangeIdentifierID(dataExchangeIdentifierID);
            var loggedInUserPatient = Patient.GetPatient(pioneerPersonID, dataExchangeIdentifierID);

            return new SyncPatientMessagesRequestObject
            {
                DataExchangeIdentifierID = dataExchangeIdentifierID,
                PioneerPersonID = primaryPatient?.GetPioneerPersonID(dataExchangeIdentifierID),
                AboutUserPioneerPersonID = loggedInUserPatient?.GetPioneerPersonID(dataExchangeIdentifierID),
                GetXMostRecentMessagesForDateRange = getXMostRecentMessagesForDateRange,
                IsFirstDownloadOfMessages = isFirstDownloadOfMessages,
                MessageIDList = messageIDList,
                StartDate = startDate,
                EndDate = endDate
            };
        }
    }
}
