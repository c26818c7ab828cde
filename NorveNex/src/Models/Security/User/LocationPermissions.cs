using System.Collections.Generic;
using Realms;

namespace NorveNex.Models.Security.User
{
    [Preserve(AllMembers = true)]
    public class LocationPermissions : RealmObject
    {
        //The person id for the selected location
        [Preserve]
        [WovenProperty]
        public string AuthenticationLocationID { get; set; }
        //The data exchange identifier for the selected persons
        [Preserve]
        [WovenProperty]
        public string DataExchangeIdentifier { get; set; }
        //The role types of the user (pcp, nurse, etc)
        public IEnumerable<string> Permissions { get; }
    }
}
