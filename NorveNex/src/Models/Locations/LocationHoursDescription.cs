using Realms;

namespace NorveNex.Models.Locations
{
    /// <summary>
    /// One line of a pharmacy's opening hours as text: the days (header) and the hours for them.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class LocationHoursDescription : RealmObject
    {
        public string HeaderString { get; set; }

        public string DisplayString { get; set; }

        public int DisplaySequence { get; set; }

        [PrimaryKey]
        private string key { get; set; }

        public void SetCompositeKey(string parentLocationID)
        {
            key = $"{parentLocationID}|{HeaderString}|{DisplayString}";
        }
    }
}
