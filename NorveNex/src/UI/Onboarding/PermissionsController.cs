/*
 * Keeps a single stored onboarding status record and finishes onboarding: it marks the record
 * complete, clears the registration wizard's shared controller, then sends a device status update.
 */
using System.Linq;
using NorveNex.Models.Settings;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class PermissionsController
    {
        protected static OnboardingStatus Onboarding;

        public PermissionsController()
        {
            // Uses the first stored record; when none is stored, a new one is created and saved so
            // later reads find it.
            Onboarding = RealmManager.All<OnboardingStatus>().ToList().FirstOrDefault<OnboardingStatus>();

            if (Onboarding == null)
            {
                Onboarding = new OnboardingStatus();

                OnboardingStatus.SaveOnboardingStatus(Onboarding);
            }
        }

        public static void CompleteOnboarding()
        {
            OnboardingStatus.UpdateOnboardingCompleted(true);
            
            Registration.OnboardingWizard.RegistrationController.RegistrationControllerInstance = null;

            Models.Device.UpdateDeviceStatusInfoRequest.UpdateDeviceStatusInfo(false);
        }
    }
}
