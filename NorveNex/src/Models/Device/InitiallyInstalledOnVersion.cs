/*
 * Stores the app version the install began on. Saving clears all existing rows and adds the given
 * one in a single write, leaving exactly one row.
 */
using Realms;

namespace NorveNex.Models.Device
{
    [Preserve(AllMembers = true)]
    public class InitiallyInstalledOnVersion : RealmObject
    {
        [Preserve]
        [WovenProperty]
        public string FirstInstalledOnVersion { get; set; }

        public static void SaveFirstInstalledOnVersion(InitiallyInstalledOnVersion firstInstalledOnVersion)
        {
            RealmManager.Write(() =>
            {
                RealmManager.RemoveAll<InitiallyInstalledOnVersion>();
                RealmManager.AddOrUpdate(firstInstalledOnVersion);
            });
        }
    }
}
