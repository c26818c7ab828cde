/*
 * Postal address that can be built empty, copied from another Address, or read from a DataRow.
 * Clone goes through the copy constructor, and all six string parts carry the Sanitizable
 * attribute.
 */
using NorveNex.Framework.Attributes;
using NorveNex.Framework.Interface;
using System;
using System.Data;

namespace NorveNex.Framework.Model.General
{
    public class Address : ISanitizable, ICloneable
    {
        public Guid AddressID { get; set; }
        [Sanitizable]
        public string StreetAddress1 { get; set; }
        [Sanitizable]
        public string StreetAddress2 { get; set; }
        [Sanitizable]
        public string City { get; set; }
        [Sanitizable]
        public string State { get; set; }
        [Sanitizable]
        public string ZipCode { get; set; }
        [Sanitizable]
        public string ZipPlus4 { get; set; }

        public Address() { }

        /// <summary>
        /// Field-by-field copy; strings are immutable, so sharing them keeps the copy independent.
        /// A null source throws NullReferenceException.
        /// </summary>
        public Address(Address source)
        {
            this.AddressID = source.AddressID;
            this.StreetAddress1 = source.StreetAddress1;
            this.StreetAddress2 = source.StreetAddress2;
            this.City = source.City;
            this.State = source.State;
            this.ZipCode = source.ZipCode;
            this.ZipPlus4 = source.ZipPlus4;
        }

        /// <summary>
        /// Reads the columns Address, City, StateCode and Zipcode. A null AddressID becomes
        /// Guid.Empty, and StreetAddress2 and ZipPlus4 stay null because the row supplies no column
        /// for them.
        /// </summary>
        internal Address(DataRow readRow, object dataItem)
        {
            this.AddressID = readRow.Field<Guid?>("AddressID") ?? Guid.Empty;
            this.StreetAddress1 = readRow.Field<string>("Address");
            this.City = readRow.Field<string>("City");
            this.State = readRow.Field<string>("StateCode");
            this.ZipCode = readRow.Field<string>("Zipcode");
        }

        public object Clone()
        {
            return new Address(this);
        }
    }
}
