/*
 * Describes a time zone by name and a whole-hour UTC offset, and converts or labels times with it.
 * The Name is mapped to a system time zone identifier, and that TimeZoneInfo is used only to
 * decide whether daylight saving applies. The offset itself always comes from UtcOffset, with one
 * hour added during daylight saving. The TimeZoneInfo is looked up lazily and cached once it is
 * found.
 */
using System;
using System.Collections.Generic;

namespace NorveNex.Framework.Model.General
{
    public class TimeZoneNorveNex
    {
        /// <summary>
        /// Accepts both short names and names ending in Standard, several mapping to the same
        /// identifier; keys match case-sensitively because the dictionary uses the default
        /// comparer.
        /// </summary>
        private static Dictionary<String, String> _timeZoneNameMap = new Dictionary<string, string>
        {
            { "Puerto Rico", "Atlantic Standard Time" },
            { "Eastern", "Eastern Standard Time" },
            { "Central", "Central Standard Time" },
            { "Mountain", "Mountain Standard Time" },
            { "Pacific", "Pacific Standard Time" },
            { "Hawaii", "Hawaiian Standard Time" },
            { "Hawaiian", "Hawaiian Standard Time" },
            { "Alaska", "Alaskan Standard Time" },
            { "Guam", "West Pacific Standard Time" },
            { "Eastern Standard", "Eastern Standard Time" },
            { "Central Standard", "Central Standard Time" },
            { "Mountain Standard", "Mountain Standard Time" },
            { "Pacific Standard", "Pacific Standard Time" },
            { "Hawaii-Aleutian Standard", "Hawaiian Standard Time" },
            { "Alaska Standard", "Alaskan Standard Time" },
            { "Atlantic Standard", "Atlantic Standard Time" },
            { "Chamorro Standard", "West Pacific Standard Time" }
        };

        public TimeZoneType ID { get; set; }
        public String Name { get; set; }
        public int? UtcOffset { get; set; }
        public int? QuariDorOffset { get; set; }
        public String Abbreviation { get; set; }

        private TimeZoneInfo _systemTimeZone;
        /// <summary>
        /// A null result is never kept, so an unmapped Name repeats the dictionary lookup on every
        /// access.
        /// </summary>
        private TimeZoneInfo SystemTimeZone
        {
            get
            {
                if (this._systemTimeZone == null)
                {
                    this._systemTimeZone = this.ToTimeZoneInfo();
                }
                return this._systemTimeZone;
            }
        }

        public Int32 GetUTCOffset(DateTime checkTime, Boolean respectDst)
        {
            if (!UtcOffset.HasValue)
            {
                return 0;
            }

            // Example: with UtcOffset -5, respectDst true and checkTime in daylight saving, the
            // result is -4. With no mapped zone the null-conditional yields null, which is not
            // true, so the plain offset is returned.
            if (!respectDst || SystemTimeZone?.IsDaylightSavingTime(checkTime) != true)
            {
                return UtcOffset.Value;
            }

            return UtcOffset.Value + 1;
        }

        public DateTime UTCToLocalTime(DateTime utcTime, Boolean respectDst)
        {
            if (!this.UtcOffset.HasValue)
            {
                return utcTime;
            }
            // AddHours treats UtcOffset as hours, and daylight saving is tested on the converted
            // time. Example: 17:00 UTC at offset -5 becomes 12:00, then 13:00 if that moment is in
            // daylight saving.
            DateTime converted = utcTime.AddHours(this.UtcOffset.Value);
            if (respectDst && this.SystemTimeZone?.IsDaylightSavingTime(converted) == true)
            {
                return converted.AddHours(1.0);
            }
            return converted;
        }

        public String ToDisplayString(DateTime checkTime, Boolean respectDst)
        {

            Boolean isDst = respectDst && this.SystemTimeZone?.IsDaylightSavingTime(checkTime) == true;

            // Short names gain a suffix, so Eastern becomes Eastern Daylight Time or Eastern
            // Standard Time. Names already containing Standard, such as Pacific Standard, have
            // that word swapped instead. A null Name throws here.
            if (!this.Name.Contains("Standard"))
                return $"{this.Name} {(isDst ? "Daylight" : "Standard")} Time";

            if (isDst)
                return this.Name.Replace("Standard", "Daylight").TrimEnd() + " Time";

            return this.Name.TrimEnd() + " Time";
        }

        private TimeZoneInfo ToTimeZoneInfo()
        {
            if(_timeZoneNameMap.ContainsKey(this.Name))
            {
                // Throws TimeZoneNotFoundException if the mapped identifier is not installed on
                // the host; a null Name makes ContainsKey throw ArgumentNullException.
                return TimeZoneInfo.FindSystemTimeZoneById(_timeZoneNameMap[this.Name]);
            }
            return null;
        }
    }
}
