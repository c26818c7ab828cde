/*
 * Base page that recolors the app's navigation bar when it appears, sets a white background, and
 * logs page appear and disappear events. Two static flags shared by every instance throttle that
 * logging: after one entry of a kind, further ones are skipped until a one-shot 500 ms timer
 * clears the flag. The hardware back button is swallowed, while CustomBackButtonAction pops the
 * page by default.
 */
using System;
using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls
{
    public class EVVORIOThemedContentPage : ContentPage
    {
        public virtual Action CustomBackButtonAction { get; set; } //Action on left side back button

        public static readonly BindableProperty ThemeProperty = BindableProperty.Create(nameof(Theme), typeof(ThemeManager.Theme), typeof(EVVORIOThemedContentPage), ThemeManager.Theme.ThemeBlue, BindingMode.TwoWay);

        public ThemeManager.Theme Theme
        {
            get => ((ThemeManager.Theme)GetValue(ThemeProperty));
            set
            {
                SetValue(ThemeProperty, value);
            }
        }

        public static readonly BindableProperty LeftNavigationBarActionTextProperty = BindableProperty.Create(
            nameof(LeftNavigationBarActionText), typeof(string), typeof(EVVORIOThemedContentPage), "Back", BindingMode.TwoWay);
        public string LeftNavigationBarActionText
        {
            get => ((string)GetValue(LeftNavigationBarActionTextProperty));
            set
            {
                SetValue(LeftNavigationBarActionTextProperty, value);
            }
        }

        public EVVORIOThemedContentPage()
        {
            // Default left-button action: an animated pop of this page from its navigation stack,
            // with the debug log written only after the pop finishes.
            CustomBackButtonAction = async() => {
                await Navigation.PopAsync(true);
                Serilog.Log.Debug("CustomBackButtonAction Called");
            };
        }

        /// <summary>
        /// Static, so shared across all pages of this type: if two pages appear within 500 ms, only
        /// the first is logged.
        /// </summary>
        static bool onDisappearingInProgress = false;
        static bool onAppearingInProgress = false;

        protected override void OnAppearing()
        {
            // Hard cast: throws if the application's main page is not a NavigationPage.
            var mainNavigationPage = (NavigationPage)Xamarin.Forms.Application.Current.MainPage;
            var colorFromTheme = UI.UIStandards.ColorConstants.NavigationBarPrimaryColor;
            var textColorFromTheme = UI.UIStandards.ColorConstants.TextLightColor;
            mainNavigationPage.BarBackgroundColor = colorFromTheme;
            mainNavigationPage.BarTextColor = textColorFromTheme;

            BackgroundColor = Color.White;

            if (!onAppearingInProgress)
            {
                onAppearingInProgress = true;
                Serilog.Log.Debug("Page Appeared: {PageName}", this.GetType().Name);
                TimerWithAction(500, () => { onAppearingInProgress = false; });
            }
        }

        protected override void OnDisappearing()
        {
            if (!onDisappearingInProgress)
            {
                onDisappearingInProgress = true;
                Serilog.Log.Debug("Page Disappeared: {PageName}", this.GetType().Name);
                TimerWithAction(500, () => { onDisappearingInProgress = false; });
            }
        }

        private static void TimerWithAction(int milliseconds, Action action)
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(milliseconds), () =>
            {
                action?.Invoke();
                // Returning false stops the timer after this single run.
                return false;
            });
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so it does not pop the
            // page.
            return true;
        }
    }
}
