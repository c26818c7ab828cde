/*
 * Flat record of a test user's identity, contact details, password and active flag. It has no
 * logic, and any of its strings may be null.
 */
using System;

namespace NorveNex.Framework.Model.Account
{
    public class TestUserResult
    {
        public Guid UserId { get; set; }

        public String Username { get; set; }

        public Guid DataExchangeIdentifier { get; set; }

        public Guid NorveNexPatientId { get; set; }

        public String FirstName { get; set; }

        public String LastName { get; set; }

        public String Email { get; set; }

        public String SmsPhone { get; set; }

        public String Password { get; set; }

        public Boolean IsActive { get; set; }
    }
}
