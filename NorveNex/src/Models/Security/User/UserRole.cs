/*
 * A Realm-persisted user role with a numeric type, a name, a role ID and a target ID. It holds
 * data only and has no logic.
 */
using System;
using Realms;

namespace NorveNex.Models.Security.User
{
    [Preserve(AllMembers = true)]
    public class UserRole : RealmObject
    {
        [Preserve]
        [WovenProperty]
        public int Type { get; set; }

        [WovenProperty]
        [Preserve]
        public string Name { get; set; }

        [WovenProperty]
        [Preserve]
        public string UserRoleID { get; set; }

        [WovenProperty]
        [Preserve]
        public string TargetID { get; set; }
    }
}
