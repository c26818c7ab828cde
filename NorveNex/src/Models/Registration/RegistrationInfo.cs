/*
 * Collects the fields for a registration: logon name and password, site, last name, Rx number,
 * birth date, email, location, phone, terms of service ID and two location filter flags. It is a
 * plain property bag with no validation and no serialization attributes, so any JSON built from it
 * uses the property names exactly as written.
 */
using System;
using Newtonsoft.Json;
using NorveNex.Models;

namespace NorveNex.Models.Registration
{
    public class RegistrationInfo
    {
        /// <summary>
        /// The unique username for the Account
        /// </summary>
        public string LogonName { get; set; }
        /// <summary>
        /// The password
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Site ID (Sample 25)
        /// </summary>
        public int SiteID { get; set; }
        /// <summary>
        /// Users patient last name
        /// </summary>
        public string LastName { get; set; }
        /// <summary>
        /// NorveNex SPA number
        /// </summary>
        public int RxNumber { get; set; }
        /// <summary>
        /// Patients DOB
        /// </summary>
        public DateTime DateOfBirth { get; set; }
        /// <summary>
        /// Email Address
        /// </summary>
        public string EmailAddress { get; set; }
        /// <summary>
        /// Location Id that user uses for WMA
        /// </summary>
        public string QuariDorLocationID { get; set; }
        /// <summary>
        /// Phone Number 
        /// </summary>
        public string PhoneNumber { get; set; }
        /// <summary>
        /// Terms of Service Id (ALWAYS Current)
        /// </summary>
        public string TermsOfServiceID { get; set; }

        /// <summary>
        /// Include or not Non NorveNex Location  (ALWAYS false)
        /// </summary>
        public bool IncludeNonNorveNex { get; set; }

        /// <summary>
        /// Include or not Test Locations (ALWAYS false)
        /// </summary>
        public bool IncludeTestLocations { get; set; }
    }
}
