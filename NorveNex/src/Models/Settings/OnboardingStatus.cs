using System;
using System.Linq;
using Realms;
using Serilog;

namespace NorveNex.Models.Settings
{
    /// <summary>
    /// The device's one onboarding record: whether onboarding was finished, whether the messaging tutorial was
    /// shown, and when notification permission was last asked. It survives sign-out.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class OnboardingStatus : RealmObject
    {
        [PrimaryKey]
        public int ID { get; set; }

        public bool OnboardingCompleted { get; set; }

        public bool MessagingTutorialCompleted { get; set; }

        public DateTimeOffset? NotificationPermissionLastAsked { get; set; }

        static OnboardingStatus Current => RealmManager.All<OnboardingStatus>().ToList().FirstOrDefault();

        public static bool HasBeenCompleted()
        {
            return Current?.OnboardingCompleted ?? false;
        }

        public static void SaveOnboardingStatus(OnboardingStatus status)
        {
            RealmManager.AddOrUpdate(status);
        }

        public static void UpdateOnboardingCompleted(bool completed)
        {
            var status = Current ?? new OnboardingStatus();
            RealmManager.Write(() =>
            {
                status.OnboardingCompleted = completed;
                RealmManager.AddOrUpdate(status);
            });
        }

        /// <summary>
        /// Logs when a signed-in user reaches a feature page while onboarding is still unfinished.
        /// </summary>
        public static void ReportIfStillIncomplete()
        {
            if (!HasBeenCompleted())
                Log.Warning("Onboarding is still incomplete");
        }
    }
}
