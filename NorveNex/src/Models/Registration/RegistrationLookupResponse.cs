/*
 * Shapes the lookup result: a response type and the matching locations, each with its address,
 * phone and validation numbers. It also holds an existing account's global ID, username, email,
 * SMS terms status and validation phone numbers.
 */
using System;
using System.Collections.Generic;
using NorveNex.Models.Extensions;
using NorveNex.Models.ServiceRequests.Security;

namespace NorveNex.Models.Registration
{
    public class RegistrationLookupResponse
    {
        public RegistrationLookupResponseType ResponseType { get; set; }
        public List<RegistrationLookupResponseDetail> LocationChoiceDetails { get; set; }

        public Guid? GlobalUserID { get; set; }
        public string Username { get; set; }
        public string EmailAddress { get; set; }
        public bool? SmsTermsAccepted { get; set; }
        public List<ValidationPhoneNumber> ValidationPhoneNumbers { get; set; }
    }

    public class RegistrationLookupResponseDetail
    {
        public List<ValidationPhoneNumber> ValidationPhoneNumbers { get; set; }
        public Guid? LocationDEI { get; set; }
        public Guid? SupportCenterLocationID { get; set; }
        public Guid? PioneerPersonID { get; set; }
        public string LocationName { get; set; }
        public string LocationAddress { get; set; }
        public string LocationCity { get; set; }
        public string LocationStateCode { get; set; }
        public string LocationZipCode { get; set; }
        public string LocationPhoneNumber { get; set; }

        /// <summary>
        /// Plain concatenation, so null parts become empty: city A, state BC and zip 12345 give "A,
        /// BC 12345".
        /// </summary>
        public string CityStateZip => LocationCity + ", " + LocationStateCode + " " + LocationZipCode;
        public string FormattedPhoneNumber
        {
            get {
                // Only a number that passes the no-extension check is reformatted; any other value
                // is returned exactly as stored.
                return LocationPhoneNumber.IsPhoneNumberWithoutExtension()
                    ? LocationPhoneNumber.ToFormattedPhone()
                    : LocationPhoneNumber;
            }
        }
    }
}
