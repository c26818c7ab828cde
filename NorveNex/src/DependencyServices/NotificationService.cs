/*
 * Polls for new messages on a timer until the device is registered for push notifications.
 * ContinueAction ends the loop and HasActiveThread stops a second loop from starting. Both are
 * static, so they are shared across every caller.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using NorveNex.Models.Messaging;
using NorveNex.Models.Security.User;
using NorveNex.Models.Locations;
using NorveNex.Models;

namespace NorveNex.DependencyServices {
    public class NotificationService
    {
		public static bool ContinueAction { get; set; } = true;
        public static bool HasActiveThread { get; set; } = false;

		public static async void DoActionEveryXMinutes (Func<Task> action, int minutes) {
			ContinueAction = true;
			while (ContinueAction) {
				// The first wait comes before the first run: minutes 5 waits 300000 ms.
				await Task.Delay (minutes * 60000);
				await action.Invoke ();
			}
		}

		public static void CheckForNewMessagesEvery (int minutes) {
			Func<Task> action = async delegate {
				var serviceInstance = DependencyService.Get<INotifications> ();
				if (serviceInstance.RegisteredForPushNotifications ()) {
					ContinueAction = false;
                    HasActiveThread = false;
                    return;
				}
				NewMessageNotification.Show ();
			};

            if (HasActiveThread)
                return;
            DoActionEveryXMinutes(action, minutes);
            // The flag is set after the call but before the action first runs, since the async
            // void method returns at its first await.
            HasActiveThread = true;
        }

        public interface INotifications {

            bool RegisteredForPushNotifications();

		}
	}
}
