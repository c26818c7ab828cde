/*
 * Records in Realm, as a single row, whether the last Lorriria user mapping call succeeded.
 */
using Realms;

namespace NorveNex.Models.Messaging
{
    [Preserve(AllMembers = true)]
    public class LastLorririaUserMappingResult : RealmObject
    {
        [PrimaryKey]
        private int PrimaryKey { get; set; } = 1;

        public bool CallMadeSuccessfully { get; set; }
    }
}
