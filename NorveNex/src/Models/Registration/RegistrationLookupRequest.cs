/*
 * Describes the POST that looks up a patient for registration by name, birth date, cell phone,
 * email and optional location and person IDs. The birth date is turned into an ISO 8601 string at
 * construction, and the headers come from a ServicesNorveNex instance.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using NorveNex.Models.Extensions;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;
using Serilog;

namespace NorveNex.Models.Registration
{
    public class RegistrationLookupRequest : ServiceRequest
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DateOfBirth { get; set; }
        public string CellPhoneNumber { get; set; }
        public string EmailAddress { get; set; }

        public Guid? LocationDEI { get; set; }
        public Guid? PioneerPersonID { get; set; }

        private Dictionary<string, string> _headers = new Dictionary<string, string>();
        public override string Url => ServicesNorveNex.BaseUrl + "/Account/Registration/Lookup";
        public override string LogFriendlyUrl => Url;
        public override HttpMethod Method => HttpMethod.Post;
        public override Dictionary<string, string> Headers => _headers;

        public RegistrationLookupRequest(string firstName, string lastName, DateTime dateOfBirth, string cellPhoneNumber, string emailAddress, Guid? locationDEI, Guid? pioneerPersonID)
        {
            var settings = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.IsoDateFormat };
            // Json.NET returns the date as a quoted JSON string in the form yyyy-MM-ddTHH:mm:ss
            // for an unspecified kind, and adds Z for a UTC value or an offset for a local one.
            var dateString = JsonConvert.SerializeObject(dateOfBirth, settings);

            FirstName = firstName;
            LastName = lastName;
            // Strips the surrounding quotes so the property holds the bare ISO text.
            DateOfBirth = dateString.Replace("\"", "");
            CellPhoneNumber = cellPhoneNumber;
            LocationDEI = locationDEI;
            EmailAddress = emailAddress;
            PioneerPersonID = pioneerPersonID;
            var headers = new ServicesNorveNex();
            _headers = headers.Headers;
        }
    }
}
