using System.Linq;
using NorveNex.DependencyServices;
using NorveNex.UI.ReusableControls.Onboarding;
using Xamarin.Forms;

namespace NorveNex.Droid.Dependencies
{
    /// <summary>Shows the onboarding slides over the current page, as a modal page of their own, until they are closed.</summary>
    public class Onboarding : IOnboarding
    {
        public void ShowOnboardingPopup(OnboardingController popup)
        {
            Application.Current.MainPage.Navigation.PushModalAsync(popup, false);
        }

        public void HideOnboardingPopup()
        {
            var navigation = Application.Current.MainPage.Navigation;
            if (navigation.ModalStack.LastOrDefault() is OnboardingController)
                navigation.PopModalAsync(false);
        }
    }
}
