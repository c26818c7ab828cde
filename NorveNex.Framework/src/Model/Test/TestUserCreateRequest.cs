/*
 * Carries the inputs for creating a test patient account: location identifiers, sign-in
 * credentials, an optional profile ID and base date, and a contact email and SMS phone. The Guid,
 * int and DateTime values are all nullable, so a caller can leave any of them unset.
 */
using System;

namespace NorveNex.Framework.Model.Test
{
    /// <summary>
    /// Encapsulates all information for patient account inbound request
    /// </summary>
    public class TestUserCreateRequest
    {
        #region General

        public Guid? DataExchangeIdentifier { get; set; }
        public Guid? AuthenticationLocationId { get; set; }

        #endregion
        #region Patient

        public string Username { get; set; }
        public string Password { get; set; }        
        public int? PatientProfileId { get; set; }        
        public DateTime? BaseDate { get; set; }

        #endregion
        #region Contact                

        public string Email { get; set; }

        public string SmsPhone { get; set; }                

        #endregion

    }
}
