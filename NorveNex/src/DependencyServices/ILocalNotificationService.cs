/*
 * Contract for clearing and scheduling local notifications; scheduling takes reminder IDs, a Realm
 * instance and an optional snooze ID.
 */
using System;
using System.Collections.Generic;
using Realms;

namespace NorveNex.DependencyServices
{
    public interface ILocalNotificationService
    {
        void RemoveLocalNotifications();
        void ScheduleLocalNotification(int notificationID, string title, string body, List<string> reminderIDs, DateTime firedate, Realm instance, string snoozeID = null);
    }
}
