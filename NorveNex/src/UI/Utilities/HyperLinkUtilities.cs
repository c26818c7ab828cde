/*
 * One static list of four host strings, the first being ServicesNorveNex.BaseUrl; the field is
 * readonly but the list can still change.
 */
using NorveNex.Models.Headers;
using System.Collections.Generic;

namespace NorveNex.UI.Utilities
{
    public class HyperLinkUtilities
    {
        public static readonly List<string> PioneerURLs = new List<string>() { ServicesNorveNex.BaseUrl, "pharmacy-app.example", "pharmacy-app-portal.example", "meds-reminder.example" };
    }
}
