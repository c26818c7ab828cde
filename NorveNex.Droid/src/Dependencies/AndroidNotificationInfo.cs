using System.Collections.Generic;
using System.Linq;
using Realms;

namespace NorveNex.Droid.Dependencies
{
    /// <summary>
    /// The ids of the reminder alarms this phone has set, kept in Realm so that RemoveLocalNotifications can cancel
    /// them later (Android has no list of an app's alarms to ask).
    /// </summary>
    public class AndroidNotificationInfo : RealmObject
    {
        public IList<int> NotificationIDsToDelete { get; }

        /// <summary>The one record, added to the realm the first time it is asked for.</summary>
        public static AndroidNotificationInfo GetAndroidNotificationInfo(Realm instance)
        {
            var info = instance.All<AndroidNotificationInfo>().FirstOrDefault();
            if (info == null)
            {
                info = new AndroidNotificationInfo();
                instance.Write(() => instance.Add(info));
            }
            return info;
        }
    }
}
