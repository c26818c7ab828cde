/*
 * Keeps the time of the latest profile update in a Realm record. Update writes the time and
 * GetTime reads it back.
 */
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Settings;
using NorveNex;
using System;
using System.Net.Http;
using Realms;
using System.Linq;
using NorveNex.Models.Patients;

namespace NorveNex.Models.Patients.Profile
{
    [Preserve(AllMembers = true)]
    public class LatestProfileUpdate : RealmObject
    {
        [Preserve]
        DateTimeOffset? Time { get; set; }

        public static void Update(DateTimeOffset time)
        {
            // A record with a non-null time is changed in place. Otherwise, including when the
            // stored record holds a null time, every such record is removed and a new one is
            // added, so only the new record remains.
            if (GetTime() != null)
            {
                RealmManager.Write(() =>
                {
                    RealmManager.All<LatestProfileUpdate>().FirstOrDefault().Time = time;
                });
            }
            else
            {
                LatestProfileUpdate latestUpdate = new LatestProfileUpdate { Time = time };
                RealmManager.Write(() =>
                {
                    RealmManager.RemoveAll<LatestProfileUpdate>(true);
                    RealmManager.AddOrUpdate(latestUpdate);
                });
            }
        }

        public static DateTimeOffset? GetTime()
        {
            // This returns null both when no record exists and when the first record's time is
            // null.
            return RealmManager.All<LatestProfileUpdate>().FirstOrDefault()?.Time;
        }

        [Preserve]
        public LatestProfileUpdate()
        {
        }
    }
}
