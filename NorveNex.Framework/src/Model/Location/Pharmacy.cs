/*
 * Describes a pharmacy location: address, contact details, a time zone with an optional daylight
 * saving flag, display hours, type information, identifiers and navigation. It holds data only.
 */
using NorveNex.Framework.Model.General;
using System;
using System.Collections.Generic;

namespace NorveNex.Framework.Model.Location
{
    public class Pharmacy
    {
        public Guid DataExchangeIdentifier { get; set; }

        public String Name { get; set; }

        public String AddressLine1 { get; set; }

        public String AddressLine2 { get; set; }

        public String City { get; set; }

        public String State { get; set; }

        public String ZIP { get; set; }

        public String ZIPPlus4 { get; set; }

        public String Phone { get; set; }

        public String Email { get; set; }

        public String SmsPhone { get; set; }

        public TimeZoneNorveNex TimeZone { get; set; }

        /// <summary>
        /// Nullable, while TimeZoneNorveNex methods take respectDst as a plain Boolean, so a null
        /// here has to be turned into true or false before those methods are called.
        /// </summary>
        public Boolean? RespectDST { get; set; }

        public IEnumerable<HoursDisplay> Hours { get; set; }

        public PharmacyType Type { get; set; }

        public String TypeLabel { get; set; }

        public Guid TypeIDGardaDor { get; set; }

        public CentralOfficeLocationType CentralOfficeLocationType { get; set; }

        public Guid? CompanyID { get; set; }
        
        /// <summary>
        /// NCPDP and NPI identifiers are kept as strings.
        /// </summary>
        public String NCPDP { get; set; }
        
        public String NPI { get; set; }

        public Int32? LocationImageID { get; set; }
        
        public Navigation LocationNavigation { get; set; }

        public Boolean? IsNorveNex { get; set; }
    }
}
