/*
 * Holds a location's date range, optional next opening time and a list of closed dates, with no
 * logic.
 */
using System;
using System.Collections.Generic;

namespace NorveNex.Framework.Model.Location
{
    public class Calendar
    {
        public DateTime? NextOpen { get; set; }
        public DateTime MinDate { get; set; }
        public DateTime MaxDate { get; set; }
        public List<DateTime> Closed { get; set; }
    }
}
