/*
 * Holds the fields of a pharmacy location reply and turns them into the app's Location model.
 * ToLocation copies the contact, address and option values. It then converts each entry of Hours
 * through LocationInfoResponseHours.ToLocationHours, giving each one the location's key and its
 * display position. The smaller classes are nested parts of the reply, and many share the same ID,
 * Label, SortOrder and EntityStatusTypeID shape.
 */
using System.Collections.Generic;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Locations;
using NorveNex.Models.Refill;

public class LocationResponse : BaseResponse
{
    public string DataExchangeIdentifier;
    public string AuthenticationLocationID;
    public string PatientPersonID;
    public System.Guid NorveNexPatientId;
    public string Name;
    public string AddressLine1;
    public string AddressLine2;
    public string City;
    public string State;
    public string ZIP;
    public string ZIPPlus4;
    public string Phone;
    public string Email;
    public string SmsPhone;
    public string WebsiteAddress;
    public LocationTimeZone TimeZone;
    public bool RespectDST;
    public List<LocationInfoResponseHours> Hours;
    public LocationType Type;
    public bool IsPrimary;
    public LocationOptions Options;
    public CentralOfficeLocationType CentralOfficeLocationType;
    public string CompanyID;
    public string NCPDP;
    public string NPI;
    public List<FillPriority> FillPriorities;
    public int? LocationModelId;
    public int? LocationImageID;
    public string Key;


    /// <summary>
    /// Requires Options to be non-null, because its members are read directly while the Location is
    /// built.
    /// </summary>
    public Location ToLocation()
    {
        // Address joins the two lines with one space, so a null AddressLine2 leaves a trailing
        // space. NorveNexRefillsAllowRecentlyFilled maps to true only for the value 1; null or any
        // other number gives false.
        var loc = new Location
        {
            PioneerPersonID = PatientPersonID,
            Address = AddressLine1 + " " + AddressLine2,
            City = City,
            DataExchangeIdentifier = DataExchangeIdentifier,
            EmailAddress = Email,
            HomeDeliveryAvailable = Options.IsDeliveryAvailable,
            LocationName = Name,
            QuariDorLocationID = AuthenticationLocationID,
            PhoneNumberWithExtension = Phone,
            SmsPhone = SmsPhone,
            WebsiteAddress = WebsiteAddress,
            NorveNexRefillsAllowRecentlyFilled = Options.NorveNexRefillsAllowRecentlyFilled == 1,
            State = State,
            ZipCode = ZIP,
            LocationImageID = LocationImageID
        };

        if(Hours != null)
        {
            // DisplaySequence numbers the hours from 1 in the reply's order, so three entries get
            // 1, 2 and 3; when Hours is null, no hour entries are added.
            int i = 1;
            foreach (LocationInfoResponseHours hour in Hours)
            {
                var hourItem = hour.ToLocationHours();
                // Each hour entry is keyed with AuthenticationLocationID, the same value that is
                // copied to QuariDorLocationID above.
                hourItem.SetCompositeKey(AuthenticationLocationID);
                hourItem.DisplaySequence = i;
                loc.LocationHours.Add(hourItem);
                i++;
            }
        }

        return loc;
    }
}


public class LocationTimeZone
{
    public int? TimeZoneID;
    public string TimeZoneName;
    public int? UtcOffset;
    public int? QuariDorOffset;
    public string Abbreviation;
    public int? ID;
    public string Label;
    public int? SortOrder;
    public string EntityStatusTypeID;
}

/// <summary>
/// Hours text for one group of days. ToLocationHours copies the days into the header and the hours
/// into the display string, and leaves the key and the sequence for ToLocation to set.
/// </summary>
public class LocationInfoResponseHours
{
    public string DaysApplicable;
    public string HoursForDays;

    public LocationHoursDescription ToLocationHours()
    {
        return new LocationHoursDescription
        {
            HeaderString = DaysApplicable,
            DisplayString = HoursForDays
        };
    }
}
public class LocationType
{
    public int? LocationTypeEnum;
    public string GardaDorTypeID;
    public int? ID;
    public string Label;
    public int? SortOrder;
    public string EntityStatusTypeID;
}

public class LocationOptions
{
    public float? RefillsDuePercent;
    public int? RefillsDueDaysBefore;
    public bool NorveNexRefillsDue;
    public bool IsDeliveryAvailable;
    public int? NorveNexRefillTimeMinutes;
    public int? NorveNexRenewTimeMinutes;
    public int? NorveNexExpireInactiveTimeMinutes;
    public int? NorveNexAutoRefillRenewType;
    public int? NorveNexPaymentOptions;
    /// <summary>
    /// An integer flag read by ToLocation, where only 1 counts as allowed.
    /// </summary>
    public int? NorveNexRefillsAllowRecentlyFilled;
    public string NorveNexLocationPrintName;
    public DeliveryType NorveNexDeliveryType;
    public List<ConveyanceOption> AvailableConveyanceOptions;
    public int? NorveNexDeliveryTypeEnum;
    public List<int> AvailableConveyanceOptionsEnum;
}

public class DeliveryType
{
    public int? ID;
    public string Label;
    public int? SortOrder;
    public string EntityStatusTypeID;
}

public class ConveyanceOption
{
    public int? ID;
    public string Label;
    public int? SortOrder;
    public string EntityStatusTypeID;
}

public class CentralOfficeLocationType
{
    public int? ID;
    public string Label;
    public int? SortOrder;
    public string EntityStatusTypeID;
}
