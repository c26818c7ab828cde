/*
 * Bit flags, numbered unlike System.DayOfWeek, so days combine: Monday | Friday = 2 + 32 = 34.
 */
using System;

namespace NorveNex.Framework.Model.Search
{
    [Flags]
    public enum DayOfWeek
    {
        None = 0,
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }
}
