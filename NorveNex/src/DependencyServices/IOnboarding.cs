/*
 * Contract to show an OnboardingController popup and to hide it again.
 */
using NorveNex.UI.ReusableControls.Onboarding;

namespace NorveNex.DependencyServices
{
    public interface IOnboarding
    {
        void ShowOnboardingPopup(OnboardingController popup);
        void HideOnboardingPopup();
    }
}
