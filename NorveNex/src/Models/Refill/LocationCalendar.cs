/*
 * Holds a location's next opening, allowed date range and closed dates, all as strings.
 */
using System.Collections.Generic;

namespace NorveNex.Models.Refill
{
    public class LocationCalendar
    {
        public string NextOpen { get; set; }
        public string MinDate { get; set; }
        public string MaxDate { get; set; }
        public List<string> Closed { get; set; }
    }
}
