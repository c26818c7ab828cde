/*
 * Holds the push notification token in a single Realm row. Current returns the first row, creating
 * and adding an empty one when none exists. CurrentToken reads it, and SetCurrentToken changes its
 * Token inside a write.
 */
using System;
using System.Linq;
using Realms;
using Serilog;
using NorveNex.Models;
using System.Net.Http;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Headers;
using Mobile.XamarinLib.LocalAuthentication;
using NorveNex.Models.Security;
using NorveNex.Models.Security.User;

namespace NorveNex.Models.Device
{
    [Preserve(AllMembers = true)]
    public class NotificationServiceToken : RealmObject
    {
        [WovenProperty]
        [Preserve]
        public String Token { get; set; }

        public static string CurrentToken => Current.Token;

        public static void SetCurrentToken(string newToken)
        {
            RealmManager.Write(() =>
            {
                // Current is fetched inside the write, so when no row exists, the new row is added
                // and its token set in the same write.
                Current.Token = newToken;
                RealmManager.AddOrUpdate(Current);
            });
        }

        static NotificationServiceToken Current
        {
            get
            {
                var token = RealmManager.All<NotificationServiceToken>().FirstOrDefault();
                if (token == null)
                {
                    token = new NotificationServiceToken();
                    RealmManager.AddOrUpdate(token);
                }
                return token;
            }
        }
    }
}
