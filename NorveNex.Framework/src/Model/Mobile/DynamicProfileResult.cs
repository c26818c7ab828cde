/*
 * Shapes the profile data sent to a mobile app as a tree: a server timestamp over locations, each
 * location over persons, and each person over medications, allergies, health team members and
 * third-party pay methods. Allergies and pay methods use the shared item type, while medications
 * and team members use subclasses of it that add prescription details or a phone number.
 */
using System;
using System.Collections.Generic;

namespace NorveNex.Framework.Model.Mobile
{
    public class DynamicProfileResult
    {
        public DateTimeOffset ServerDate { get; set; }
        public List<DynamicProfileLocationResult> Locations { get; set; }
    }

    /// <summary>
    /// Time zone data comes as an optional ID, an optional decimal UTC offset, a name and a
    /// daylight saving flag.
    /// </summary>
    public class DynamicProfileLocationResult
    {
        public Guid DataExchangeIdentifier { get; set; }
        public string LocationDisplayName { get; set; }
        public bool IsLoginPrimaryLocation { get; set; }
        public int? TimeZoneID { get; set; }
        public decimal? UtcOffset { get; set; }
        public string TimeZoneName { get; set; }
        public bool RespectDST { get; set; }
        public IEnumerable<DynamicProfilePersonResult> Persons { get; set; }
    }

    /// <summary>
    /// IsLoginAccount and IsPrimaryAccountForLocation are separate flags, so one person can hold
    /// either, both or neither.
    /// </summary>
    public class DynamicProfilePersonResult
    {
        public Guid? NorveNexPatientID { get; set; }
        public string Salutation { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Suffix { get; set; }
        public bool IsLoginAccount { get; set; }
        public bool IsPrimaryAccountForLocation { get; set; }
        public IEnumerable<DynamicProfileMedicationResult> Medications { get; set; }
        public IEnumerable<DynamicProfileItemResult> Allergies { get; set; }
        public IEnumerable<DynamicProfileItemWithPhoneResult> HealthTeamMembers { get; set; }
        public IEnumerable<DynamicProfileItemResult> ThirdPartyPayMethods { get; set; }
    }

    /// <summary>
    /// A generic row with a type number, an optional ID, and title and subtitle text; the
    /// medication and phone subclasses inherit all four.
    /// </summary>
    public class DynamicProfileItemResult
    {
        public int DynamicTypeID { get; set; }
        public Guid? ID { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
    }

    /// <summary>
    /// A title and detail pair attached to a medication through ListItems; the parameterless
    /// constructor leaves both null.
    /// </summary>
    public class DynamicProfileMedicationItem
    {
        public string Title { get; set; }
        public string Detail { get; set; }
        public DynamicProfileMedicationItem()
        {
        }
        public DynamicProfileMedicationItem(string title, string detail)
        {
            Title = title;
            Detail = detail;
        }
    }
    public class DynamicProfileMedicationResult:DynamicProfileItemResult
    {
        public int RxNumber { get; set; }
        public bool RefillRequestAllowed { get; set; }
        public string ImageID { get; set; }
        public string ImprintDescription { get; set; }
        public string ImprintSide1 { get; set; }
        public string ImprintSide2 { get; set; }
        public string DirectionsTranslated { get; set; }
        public string PrimaryNameLabel { get; set; }
        public string SecondaryNameLabel { get; set; }
        public string NDC { get; set; }
        public DateTime? LastSubmittedOnUTC { get; set; }
        public IEnumerable<DynamicProfileMedicationItem> ListItems { get; set; }
    }
    public class DynamicProfileItemWithPhoneResult:DynamicProfileItemResult
    {
        public string PhoneNumber { get; set; }
        public string Extension { get; set; }
    }
}
