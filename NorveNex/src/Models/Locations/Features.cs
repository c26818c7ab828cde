/*
 * Realm-stored feature flags for one location; its private primary key joins all seven flags and
 * the parent location ID.
 */
using Realms;

namespace NorveNex.Models.Locations
{
    [Preserve(AllMembers = true)]
    public class Features : RealmObject
    {
        [Preserve]
        public bool ContactUs { get; set; }

        [Preserve]
        public bool LocationHours { get; set; }

        [Preserve]
        public bool LocationSetupInNorveNex { get; set; }

        [Preserve]
        public bool Messaging { get; set; }

        [Preserve]
        public bool Profile { get; set; }

        [Preserve]
        public bool Refills { get; set; }

        [Preserve]
        public bool Reminders { get; set; }

        [Preserve]
        [PrimaryKey]
        private string key { get; set; }

        /// <summary>
        /// Call after the flags are set, since the key is assigned inside RealmManager.Write from
        /// their current values. E.g. only ContactUs true with parent L1 gives
        /// True|False|False|False|False|False|False|L1, so identical flags under one parent share a
        /// key.
        /// </summary>
        public void SetCompositeKey(string parentLocationID)
        {
            //This key is created to ensure there are no duplicated Linkages found on Location Alters
            RealmManager.Write(() => key = $"{ContactUs}|{LocationHours}|{LocationSetupInNorveNex}|{Messaging}|{Profile}|{Refills}|{Reminders}|{parentLocationID}");
        }
    }
}
