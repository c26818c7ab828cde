/*
 * Holds a location's name together with a lookup URL in short and full forms.
 */
using System;

namespace NorveNex.Framework.Model.Location
{
    public class Navigation
    {
        public String LocationName { get; set; }
        public String LookupURL { get; set; }

        public String LookupURLFull { get; set; }
    }
}
