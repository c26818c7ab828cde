/*
 * Stores in Realm whether one patient is underage, with the date of birth, the date of coming of
 * age and an error message. Because PioneerPersonID is the primary key, Realm holds at most one
 * record per person.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Settings;
using NorveNex;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Realms;

namespace NorveNex.Models.Patients
{
    /// <summary>
    /// Preserve keeps these members from being stripped by the Xamarin linker, because Realm
    /// reaches them only through reflection.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class PatientUnderageStatus : RealmObject
    {
        #region Model Properties

        [Preserve]
        public string DataExchangeIdentifierID { get; set; }

        [PrimaryKey]
        [Preserve]
        public string PioneerPersonID { get; set; }

        [Preserve]
        public bool IsUnderage { get; set; }

        [Preserve]
        public string ErrorMessage { get; set; }

        [Preserve]
        public DateTimeOffset? DateOfBirth { get; set; }

        [Preserve]
        public DateTimeOffset? OfAgeDate { get; set; }

        #endregion

        #region Constructor

        [Preserve]
        public PatientUnderageStatus()
        {
        }

        #endregion
    }
}
