/*
 * Pairs text naming the days covered with the hours text for them. String.Clone returns the same
 * instance, so the clone shares its immutable strings.
 */
using System;

namespace NorveNex.Framework.Model.Location
{
    public class HoursDisplay : ICloneable
    {
        public String DaysApplicable { get; set; }
        public String HoursForDays { get; set; }

        public object Clone()
        {
            return new HoursDisplay() { DaysApplicable = DaysApplicable?.Clone() as string, HoursForDays = HoursForDays?.Clone() as string };
        }
    }
}
