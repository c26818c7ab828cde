/*
 * Wizard step where the user types the code sent to a phone number. The step shows the masked
 * number in its description, caps the code length and focuses the entry when it appears. Android's
 * soft-keyboard mode is set to Resize while the step shows and back to Pan when it goes away.
 */
using System;
using System.CodeDom.Compiler;
using NorveNex.UI.Behaviors;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.Wizards;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Registration.WizardContentAreas {
    public partial class RegistrationCodeEntryContentView : WizardContentView {
        public override bool ShowsKeyboard {
            get {
                return true;
            }
        }

        public RegistrationCodeEntryContentView (string maskedNumber, int? validationCodeLength = null) {
            InitializeComponent ();
            // A null length falls back to 8 characters; passing 6 limits the entry to 6.
            ValidationCodeEntry.Entry.Behaviors.Add (new MaxLengthBehavior () { MaxLength = validationCodeLength ?? 8 });
            ValidationCodeEntry.Entry.TextContentType = EVVORIOEntry.ContentType.OneTimeCode;
            ValidationCodeEntry.Entry.IsTextPredictionEnabled = true;
            ValidationCodeEntry.Entry.IsSpellCheckEnabled = false;
            // The #MASKEDPHONENUMBER# placeholder is replaced with the masked number exactly as
            // the caller passed it.
            labelDescription.HtmlText = AppResources.RegistrationCodeEntryContentView_LabelText.Replace ("#MASKEDPHONENUMBER#", maskedNumber);
        }

        public override void OnAppearing () {
            base.OnAppearing ();
            if (Device.RuntimePlatform == "Android") {
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android> ().UseWindowSoftInputModeAdjust (WindowSoftInputModeAdjust.Resize);
            }
            ValidationCodeEntry.Entry.Focus ();
        }

        public override void OnDisappearing () {
            base.OnDisappearing ();
            if (Device.RuntimePlatform == "Android") {
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android> ().UseWindowSoftInputModeAdjust (WindowSoftInputModeAdjust.Pan);
            }
        }
    }
}
