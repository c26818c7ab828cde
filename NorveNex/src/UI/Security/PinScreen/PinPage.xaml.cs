/*
 * Runs the PIN unlock screen. Each keypad press edits a hidden PIN string and a masked display in
 * step, and the PIN is checked after every press. A match records the auth time, locks the keypad
 * and fires the constructor's callback. A wrong full-length entry shows an error, vibrates, shakes
 * the grid and counts a failure, and the third failure logs the user out.
 */
using System;
using NorveNex.Framework;
using NorveNex.Models;
using NorveNex.Models.Security;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using NorveNex.UI.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Security.PinScreen
{
    public partial class PinPage : EVVORIOThemedContentPage, ISecurityPage
    {
        private const int MaxDigits = 6;
		private string pin;
		/// <summary>
		/// Counts wrong full-length entries for the life of this page and is never reset here, so
		/// three misses spread over separate tries still lead to logout.
		/// </summary>
		private int failedAttempts;
		private Animation anim;
		public static readonly BindableProperty TitleColorProperty =
			BindableProperty.Create("TitleColor", typeof(Color), typeof(PinPage), ColorConstants.TextLightColor);

		public Color TitleColor
		{
			get => (Color)GetValue(TitleColorProperty);
			set => SetValue(TitleColorProperty, value);
		}

		private Action PinnedIn;
		private bool BiometricPromptHasBeenShown;

        public bool HasAuthenticated() {
			return HasPinnedIn;
		}

		/// <summary>
		/// Set only after a correct PIN; HasAuthenticated reports it through ISecurityPage.
		/// </summary>
		private bool HasPinnedIn;

        bool keypadEnabled = true;
        public PinPage(Action pinnedIn = null) {
            InitializeComponent();
            Title = BuildConfiguration.BuildTitleLabelText();
            TitleColor = BuildConfiguration.BuildTitleLabelColor();
            // One shake runs sin over 0 to 6π, which is three full swings of up to 10 units each
            // way; Shake commits it.
            anim = new Animation(v => pageGrid.TranslationX = Math.Sin(v) * 10, 0, 6 * Math.PI);
            pageGrid.Children.Add(PinKeypadUtilities.SetupKeypad(OnKeypadReleased), 0, 3);
            enterPINDesc.Text = AppResources.Pin_Screen_Desc;
            pin = "";
            CustomBackButtonAction = null;
            PinnedIn = pinnedIn;
        }
        private async void OnKeypadReleased(int value) {
            // Don't do anything if the keypad is disabled
            if(!keypadEnabled) {
                return;
            }
            // After a miss the display still holds the error text, so the next press clears it
            // first; pin is already empty by then.
            if (pinField.Text.Equals("Incorrect PIN")) {
                ResetPinField();
            }
            int pinLength = pin.Length;
            if (value == (int)Key.Backspace) {
                if(pinLength > 0) {
                    pin = pin.Substring(0, pinLength - 1);
                    // Each digit adds one mask character, so cutting the display to the old pin
                    // length minus one keeps them in step: "12" shown as two masks becomes "1"
                    // shown as one.
                    pinField.Text = pinField.Text.Substring(0, pinLength - 1);
                }
            }
            else{
                if (pinLength < MaxDigits) {
                    pin += value;
                    pinField.Text += "∗";
                }
            }
            // Checked on every press, not only at full length, so the page unlocks as soon as the
            // digits match.
            if (PIN.CheckPIN(pin)) {
                App.Current.SetLastSleepOrAuth();
                keypadEnabled = false;
                HasPinnedIn = true;
                PinnedIn?.Invoke();
            }
            else {
                // Example: with a 4-digit PIN, a wrong fourth digit lands here and resets pin to
                // empty; shorter entries just wait for more digits.
                if (pin.Length >= PIN.GetPINLength()) {
                    pinField.Text = "Incorrect PIN";
                    pinField.Kerning = 0f;
                    pinField.TextColor = Xamarin.Forms.Color.Red;
                    pinField.FontAttributes = FontAttributes.Bold;
                    pinField.FontSize = 30;
					pin = "";
                    Vibration.Vibrate();
                    Shake();
                    failedAttempts++;

                    if (failedAttempts >= 3) {
                        await this.DisplayAlert("Logout", "You have been logged out due to too many failed PIN attempts, please login again and create a new PIN", "OK");
                        AccountManager.Logout("OnKeypadReleased");
                    }
                }
            }
        }

        private async void OnLogoutTapped(object sender, EventArgs e) {
            if (await this.DisplayAlert("", "Are you sure you want to log out?", "Yes", "No")) {
                AccountManager.Logout("OnLogoutTapped");
            }
        }

        private void OnClearTapped(object sender, EventArgs e) {
            pin = "";
            ResetPinField();
        }

        private void ResetPinField() {
            pinField.Text = "";
            pinField.Kerning = 10f;
            pinField.TextColor = ColorConstants.NavigationBarPrimaryColor;
            pinField.FontAttributes = FontAttributes.None;
            pinField.FontSize = 30;
        }

        private void Shake() {
            // Steps every 16 ms for 250 ms; the finished callback puts the grid back at offset 0
            // whatever the last step left.
            anim.Commit(pageGrid, "ShakeAnimation", 16, 250, null, (v, c) => pageGrid.TranslationX = 0);
        }

        protected override bool OnBackButtonPressed() {
            return true; //This disables the back button and does nothing, which is the intended behavior for this page
        }

        protected override void OnAppearing() {
            base.OnAppearing();
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
        }
    }
}
