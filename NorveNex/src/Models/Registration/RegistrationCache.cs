/*
 * Stores saved sign-up details in Realm as a single row.
 */
using System;
using Realms;

namespace NorveNex.Models.Registration
{
    [Preserve(AllMembers = true)]
    public class RegistrationCache : RealmObject
    {
        [PrimaryKey]
        private int PrimaryKey { get; set; } = 1;

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public DateTimeOffset? DateOfBirth { get; set; }

        public string CellPhoneNumber { get; set; }
    }
}
