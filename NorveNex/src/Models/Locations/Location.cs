/*
 * Realm model of a pharmacy, keyed by QuariDorLocationID, with [Ignored] members that derive
 * display text from the stored fields. Patients are linked through DataExchangeIdentifier parsed
 * as a GUID, which Persons and GetLocation use. The same identifier also names the location's
 * image file. GetPatientsAsync can fetch settings when no patients are linked yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NorveNex.Models.Extensions;
using NorveNex.Models.Patients;
using NorveNex.Models.Security;
using NorveNex.Models.Settings;
using Realms;
using Xamarin.Forms;

namespace NorveNex.Models.Locations
{
    /// <summary>
    /// A pharmacy the account's patients are linked to, as the patient pharmacies request returns it
    /// (LocationResponse.ToLocation), kept in Realm under its QuariDor location ID.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Location : RealmObject
    {
        public const string LOCATION_IMAGE_BASE_DIR = "LocationImages/";

        [PrimaryKey]
        public string QuariDorLocationID { get; set; }

        public string DataExchangeIdentifier { get; set; }

        /// <summary>
        /// Null when DataExchangeIdentifier is null or not a valid GUID.
        /// </summary>
        [Ignored]
        public Guid? DataExchangeIdentifierGuid => Guid.TryParse(DataExchangeIdentifier, out Guid dei) ? dei : (Guid?)null;

        public string PioneerPersonID { get; set; }

        public string LocationName { get; set; }

        [Ignored]
        public string Name => LocationName;

        [Ignored]
        public string LocationDisplayName => LocationName;

        public string Address { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string ZipCode { get; set; }

        /// <summary>
        /// Only Address is trimmed. A null field leaves an empty spot, so all-null values give "\n,
        /// ".
        /// </summary>
        [Ignored]
        public string FullAddressFormatted => $"{Address?.Trim()}\n{City}, {State} {ZipCode}";

        public string PhoneNumber { get; set; }

        public string PhoneExtension { get; set; }

        /// <summary>
        /// The phone number as the service sends it: the number, then optionally "x" or "ext" and the extension.
        /// </summary>
        [Ignored]
        public string PhoneNumberWithExtension
        {
            // Appends the extension after " x", the form the setter splits again: number 5550100
            // with extension 12 gives "5550100 x12".
            get => string.IsNullOrEmpty(PhoneExtension) ? PhoneNumber : PhoneNumber + " x" + PhoneExtension;
            set
            {
                // Splits once, at the first separator found. "ext." is listed before "ext" so its
                // dot does not stay in the extension, and both cases of x are listed because the
                // split is case-sensitive. "5550100 ext. 12" gives PhoneNumber "5550100" and
                // PhoneExtension "12"; null or blank input clears both.
                var parts = (value ?? "").Split(new[] { "ext.", "ext", "x", "X" }, 2, StringSplitOptions.None);
                PhoneNumber = string.IsNullOrWhiteSpace(parts[0]) ? null : parts[0].Trim();
                PhoneExtension = parts.Length > 1 && !string.IsNullOrWhiteSpace(parts[1]) ? parts[1].Trim() : null;
            }
        }

        /// <summary>
        /// Null when there is no number; otherwise the number goes through ToFormattedPhone,
        /// followed by " Ext. " and the extension when one is set.
        /// </summary>
        [Ignored]
        public string DisplayPhoneNumber => string.IsNullOrEmpty(PhoneNumber) ? null
            : string.IsNullOrEmpty(PhoneExtension) ? PhoneNumber.ToFormattedPhone() : PhoneNumber.ToFormattedPhone() + " Ext. " + PhoneExtension;

        public string SmsPhone { get; set; }

        public string EmailAddress { get; set; }

        public string WebsiteAddress { get; set; }

        public bool HomeDeliveryAvailable { get; set; }

        public bool NorveNexRefillsAllowRecentlyFilled { get; set; }

        public bool IsLoginPrimaryLocation { get; set; }

        public bool HasLorriria { get; set; }

        public int? LocationImageID { get; set; }

        public int? XMostRecentMessagesSetting { get; set; }

        public Features Features { get; set; }

        public TimeZone TimeZone { get; set; }

        /// <summary>
        /// Getter-only Realm list; items are added to it rather than the list being replaced.
        /// </summary>
        public IList<LocationHoursDescription> LocationHours { get; }

        /// <summary>
        /// One line per entry, "Header: Display", ordered by DisplaySequence.
        /// </summary>
        [Ignored]
        public string LocationHoursDescription => string.Join("\n", LocationHours.OrderBy(h => h.DisplaySequence).Select(h => h.HeaderString + ": " + h.DisplayString));

        /// <summary>
        /// The account's patients linked to this pharmacy.
        /// </summary>
        [Ignored]
        public IList<Patient> Persons => RealmManager.All<Patient>().ToList()
            .Where(p => p.DataExchangeIdentifierGuid == DataExchangeIdentifierGuid || p.Locations.Any(l => l.DataExchangeIdentifier == DataExchangeIdentifierGuid))
            .ToList();

        /// <summary>
        /// The patients at this pharmacy; when there are none yet and downloadIfNone is set, the settings
        /// and patients are downloaded first.
        /// </summary>
        public async Task<IList<Patient>> GetPatientsAsync(bool downloadIfNone = true)
        {
            var patients = Persons;
            if (patients.Count == 0 && downloadIfNone)
            {
                await SettingsRequest.Settings(CancellationToken.None);
                // Persons reads Realm again on each access, so patients stored by the settings
                // request are included.
                patients = Persons;
            }
            return patients;
        }

        public static Location GetLocation(Guid dataExchangeIdentifier)
        {
            // Loads every location and compares parsed GUIDs in memory; returns null when none
            // match.
            return RealmManager.All<Location>().ToList().FirstOrDefault(l => l.DataExchangeIdentifierGuid == dataExchangeIdentifier);
        }

        /// <summary>
        /// Images are named by DataExchangeIdentifier under LocationImages/, as "LocationImages/" +
        /// id + ".png", in Documents.
        /// </summary>
        string ImagePath => LOCATION_IMAGE_BASE_DIR + DataExchangeIdentifier + ".png";

        public void SaveLocationImage(byte[] image)
        {
            FileHandler.Save(ImagePath, image, FileHandler.FileLocation.Documents);
        }

        public ImageSource GetLocationImageSource()
        {
            // Null when no image has been saved for this location.
            return FileHandler.FileExists(ImagePath, FileHandler.FileLocation.Documents)
                ? ImageSource.FromFile(FileHandler.GetFullPathForFile(ImagePath, FileHandler.FileLocation.Documents))
                : null;
        }
    }
}
