/*
 * Records in Realm which global user IDs are marked as using SecOpt, with one row per ID keyed by
 * that ID. Add and Remove each run inside RealmManager.Write, while UsesSecOpt reads every row and
 * matches without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Realms;
using Realms.Weaving;

namespace NorveNex.Models.Security.User
{
    [Realms.Preserve(true, false)]
    public class AccountUsingSecOpt : RealmObject
    {
        #region Instance Props

        [Realms.Preserve]
        [Realms.PrimaryKey]
        public string GlobalUserID { get; set; }

        #endregion

        #region Static Methods

        public static bool UsesSecOpt (string GlobalUserID)
        {
            var acctsUsingSecOpt = RealmManager.All<AccountUsingSecOpt>();

            if (acctsUsingSecOpt.Any()) {

                foreach (AccountUsingSecOpt acctusingsecopt in acctsUsingSecOpt) {

                    // Both sides are lowercased, so a stored "AbC" matches a query of "abc". A
                    // null argument throws here once any row exists.
                    if (acctusingsecopt.GlobalUserID.ToLower() == GlobalUserID.ToLower()) {
                        return true;
                    }

                }
            }

            return false;
        }


        public static void Add (string GlobalUserID)
        {
            RealmManager.Write(() =>
            {
                // GlobalUserID is the primary key, so adding an ID that is already present updates
                // that row instead of making a duplicate.
                RealmManager.AddOrUpdate(new AccountUsingSecOpt { 
                    GlobalUserID = GlobalUserID
                });
            });

          
        }


        public static void Remove (string GlobalUserID)
        {
            RealmManager.Write(() =>
            {
                // Lookup is by exact primary key. When no row has that ID, nothing is removed and
                // no error is raised.
                var item = RealmManager.Find<AccountUsingSecOpt>(GlobalUserID);

                if (item != null) {
                    RealmManager.Realm.Remove(item);
                }
            });
        }

        #endregion

    }
}
