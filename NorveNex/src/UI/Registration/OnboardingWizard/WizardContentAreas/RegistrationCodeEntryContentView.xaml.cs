/*
 * Shows a one-time registration code as a row of eight single-character boxes backed by one text
 * entry. Each text change is uppercased, trimmed, cut to ValidationCodeLength and checked against
 * RegistrationCodeAlphabet. A bad character brings up an alert and puts the previous text back;
 * otherwise the boxes are refilled and the next empty box is highlighted. When the text reaches
 * full length, ValidateCode raises ValidateRegistrationCode so the hosting wizard can check the
 * code. A code from a deep link or from the clipboard can be filled in after the user confirms,
 * and ResetForm clears the entry for a new code.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

using NorveNex.Models;
using NorveNex.Models.Device;
using NorveNex.Models.Utility;
using NorveNex.UI.UIStandards;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.Wizards;

namespace NorveNex.UI.Registration.OnboardingWizard.WizardContentAreas
{
	public partial class RegistrationCodeEntryContentView : NorveNex.UI.Wizards.WizardContentView
	{
        public const string RESOURCE_TYPE_NAME = "RegistrationCodeEntryContentView";
        /// <summary>
        /// Taken from the login settings, or 8 when no settings are loaded.
        /// </summary>
        private int ValidationCodeLength;

		/// <summary>
		/// Gets a value whether the keyboard is shown
		/// </summary>
		public override bool ShowsKeyboard
		{
			get
			{
				return true;
			}
		}

        /// <summary>
        /// Static, so it is shared by every instance; DeepLinkPromptAutoFill clears it only when
        /// the user accepts the autofill.
        /// </summary>
        public static string DeepLinkValidationCode { get; set; }

        /// <summary>
        /// The same recognizer is attached to the label areas and returned as the page background
        /// tap, so a tap on any of them focuses the entry and brings up the keyboard.
        /// </summary>
        public TapGestureRecognizer ShowKeyboardTapGesture;

        public IEnumerable<char> RegistrationCodeAlphabet { get; set; }

        private string PhoneNumberLast4 { get; set; }

        private string FormattedContactForPasswordReset { get; set; }

        public delegate void ValidateRegistrationCodeHandler(object sender, ValidateRegistrationCodeEventArgs args);
        /// <summary>
        /// Raised only from ValidateCode, and only when the entry text is full length; the handler
        /// decides whether the code is correct.
        /// </summary>
        public event ValidateRegistrationCodeHandler ValidateRegistrationCode;
		public class ValidateRegistrationCodeEventArgs : EventArgs
		{
			public RegistrationCodeEntryContentView ContentView { get; set; }
			public string RegistrationCode { get; set; }
			public ValidateRegistrationCodeEventArgs(RegistrationCodeEntryContentView contentView, string registrationCode)
			{
				ContentView = contentView;
				RegistrationCode = registrationCode;
			}
		}

        /// <summary>
        /// contactForPasswordReset, when given, replaces the masked phone number in the description
        /// text.
        /// </summary>
        public RegistrationCodeEntryContentView(string phoneNumberLast4, IEnumerable<char> registrationCodeAlphabet, string contactForPasswordReset = null)
		{
            ValidationCodeLength = LoginUtilities.Settings?.ValidationCodeLength ?? 8;
            RegistrationCodeAlphabet = registrationCodeAlphabet;
            PhoneNumberLast4 = phoneNumberLast4;
            FormattedContactForPasswordReset = contactForPasswordReset;

			InitializeComponent ();

            // Set Validate Code Entry Screen text
            SetLabelDescription(AppResources.RegistrationCodeEntryContentView_LabelText, FormattedContactForPasswordReset);

            // Add a handler for when the entry field changes...to move the cursor to the right place
            entryField.PropertyChanged += EntryField_PropertyChanged;

            // Start off the entry controls with those 'boxes' selected
            SetLabelSelected(backgroundEntry1, true);

            //Set Tap Gesture to bring up the keyboard (for fat fingers trying to enter their code)
            ShowKeyboardTapGesture = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    entryField.Focus();
                })
            };

            // The manufacturer name is lowercased before the comparison, so case differences in
            // the device string do not matter.
            if (Device.RuntimePlatform == Device.Android && DeviceInfo.Manufacturer != null && DeviceInfo.Manufacturer.ToLower() == "samsung")
            {
                titleLabel.Margin = new Thickness { Left = 20, Top = 20 };
            }

            labelArea.GestureRecognizers.Add(ShowKeyboardTapGesture);
            labelDescriptionArea.GestureRecognizers.Add(ShowKeyboardTapGesture);
            // Sends the keyboard's return key through the same path as the Entry_Returned handler.
            entryField.ReturnCommand = new Command(() =>
            {
                Entry_Returned(entryField, null);
            });

            // Shrinks the description font on screens whose client height is 800 or less.
            if (DeviceInformation.Instance.ClientHeight <= 800)
            {
                labelDescription.FontSize = 14;
            }
		}

        /// <summary>
        /// With no contact given and PhoneNumberLast4 "1234", the #MASKEDPHONENUMBER# placeholder
        /// becomes "(***) ***-1234"; otherwise the contact text is inserted as passed.
        /// </summary>
        private void SetLabelDescription(string description, string contactPrefrenceForPasswordReset = null)
        {
            if (string.IsNullOrEmpty(contactPrefrenceForPasswordReset))
            {
                labelDescription.HtmlText = description.Replace("#MASKEDPHONENUMBER#", "(***) ***-" + PhoneNumberLast4);
                return;
            }

            labelDescription.HtmlText = description.Replace("#MASKEDPHONENUMBER#", contactPrefrenceForPasswordReset);
        }

        public override TapGestureRecognizer PageBackgroundTapGesture()
        {
            return ShowKeyboardTapGesture;
        }

		/// <summary>
		/// Invoked when whe page appears
		/// </summary>
		public override async void OnAppearing ()
		{
			base.OnAppearing ();

            //focus on the isn entry field so the keyboard pops up automatically
            entryField.Focus();

            // Runs after the focus call, so the keyboard is already up when the prompt appears.
            await DeepLinkPromptAutoFill();
		}

        public async Task DeepLinkPromptAutoFill()
        {
            // Prompts only while no authentication is running; declining leaves the code stored,
            // so the prompt comes back the next time the page appears.
            if(!string.IsNullOrEmpty(DeepLinkValidationCode) && !LoginUtilities.AuthenticationInProgress)
            {
                if (await Application.Current.MainPage.DisplayAlert(AppResources.Validate_AutoFill_Title, AppResources.Validate_AutoFill_Desc, AppResources.Client_Yes, AppResources.Client_No))
                {
                    // Setting Text goes through Entry_TextChanged, which validates the code if it
                    // is full length.
                    entryField.Text = DeepLinkValidationCode;
                    DeepLinkValidationCode = null;
                }
            }
        }

        #region Event Handlers
        /// <summary>
        /// Handles the Text Changed event of the entry field.  It resets the labels that show indiviually what the current user has already entered,
        /// and controls what handles validation.
        /// </summary>
        protected async void Entry_TextChanged(object sender, TextChangedEventArgs args)
        {
            // Both values are normalized in the same way, so the prefix comparison below compares
            // like with like.
            var oldValue = (args.OldTextValue ?? "").ToUpper().Trim();
            var value = (args.NewTextValue ?? "").ToUpper().Trim();

            if (value.Length > ValidationCodeLength)
            {
                // With a length of 8, a pasted 10-character string keeps only its first 8
                // characters.
                value = value.Substring(0, ValidationCodeLength);
            }

            // The check runs on the uppercased text, so lowercase input is accepted when its
            // uppercase form is in the alphabet.
            if (value.Any(a => !RegistrationCodeAlphabet.Contains(a)))
            {
                // When the new text only extends the old, the alert names just the added part: old
                // "AB" and new "AB#" reports "#"; any other change gets the generic message.
                if (value.StartsWith(oldValue, StringComparison.CurrentCulture))
                {
                    // On Android the entry loses focus while the alert is shown and gets it back
                    // afterwards.
                    if(Device.RuntimePlatform == Device.Android)
                    { 
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.entryField.Unfocus();
                        });
                    }

                    await CurrentPage.DisplayAlert(AppResources.RegistrationCodeEntryContentView_InvalidInputTitle, AppResources.RegistrationCodeEntryContentView_InvalidInputTextSpecific.Replace("#VALUE#", value.Substring(oldValue.Length)), AppResources.StandardButtons_Ok);

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.entryField.Focus();
                        });
                    }
                }
                else
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.entryField.Unfocus();
                        });
                    }

                    await CurrentPage.DisplayAlert(AppResources.RegistrationCodeEntryContentView_InvalidInputTitle, AppResources.RegistrationCodeEntryContentView_InvalidInputText, AppResources.StandardButtons_Ok);

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.entryField.Focus();
                        });
                    }

                }
                // Rejected input puts the previous text back, and the boxes keep their earlier
                // state.
                value = oldValue;
            }
            else
            {
                // Each box shows the character at its position, or nothing when the text is
                // shorter.
                labelEntry1.Text = value.Length > 0 ? value[0].ToString() : "";
                labelEntry2.Text = value.Length > 1 ? value[1].ToString() : "";
                labelEntry3.Text = value.Length > 2 ? value[2].ToString() : "";
                labelEntry4.Text = value.Length > 3 ? value[3].ToString() : "";
                labelEntry5.Text = value.Length > 4 ? value[4].ToString() : "";
                labelEntry6.Text = value.Length > 5 ? value[5].ToString() : "";
                labelEntry7.Text = value.Length > 6 ? value[6].ToString() : "";
                labelEntry8.Text = value.Length > 7 ? value[7].ToString() : "";

                // Highlights the box for the next character; the eighth stays highlighted once 7
                // or more characters are entered.
                SetLabelSelected(backgroundEntry1, value.Length == 0);
                SetLabelSelected(backgroundEntry2, value.Length == 1);
                SetLabelSelected(backgroundEntry3, value.Length == 2);
                SetLabelSelected(backgroundEntry4, value.Length == 3);
                SetLabelSelected(backgroundEntry5, value.Length == 4);
                SetLabelSelected(backgroundEntry6, value.Length == 5);
                SetLabelSelected(backgroundEntry7, value.Length == 6);
                SetLabelSelected(backgroundEntry8, value.Length >= 7);
            }

            // The entry is rewritten with this handler detached, so the change does not re-enter
            // it; validation runs only if the new text is full length and differs from the old, so
            // a reverted full code is not sent again.
            if (args.NewTextValue != value)
            {
                this.entryField.TextChanged -= this.Entry_TextChanged;
                this.entryField.Text = value;
                this.entryField.TextChanged += this.Entry_TextChanged;

                if (value.Length == ValidationCodeLength && value != oldValue)
                {
                    ValidateCode(value);
                }
            }
            else if (value.Length == ValidationCodeLength)
            {
                ValidateCode(value);
            }
        }

        /// <summary>
        /// Handles the Entry Returned event of the entry field.  This handles what happens when someone hits the 'Enter' key to enter the code
        /// </summary>
        protected void Entry_Returned(object sender, EventArgs args)
        {
            entryField.Focus();
            // Text shorter than full length is ignored here, and no alert is shown.
            if(entryField.Text?.Length == ValidationCodeLength)
            {
                ValidateCode(entryField.Text);
            }
        }

        private void SetLabelSelected(ContentView view, bool isSelected)
        {
            view.BackgroundColor = isSelected ? ColorConstants.ButtonPrimaryColor1 : Color.Black;
        }

        private async void EntryField_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CursorPosition")
            {
                // After a 500 ms delay the caret moves back to the end; the handler is detached
                // meanwhile so that setting the position does not fire it again.
                if (entryField.CursorPosition != entryField.Text.Length)
                {
                    entryField.PropertyChanged -= EntryField_PropertyChanged;
                    await Task.Delay(500);
                    entryField.CursorPosition = entryField.Text.Length;
                    entryField.PropertyChanged += EntryField_PropertyChanged;
                }
            }
        }

        public async void CodeLabelClicked(object sender, EventArgs args)
        {
            string clipboardText = await Clipboard.GetTextAsync();
            if (!string.IsNullOrEmpty(clipboardText))
            {
                // The clipboard is offered only when its text has exactly the code length; setting
                // Text then goes through the normal text-change checks.
                if (clipboardText.Count() == ValidationCodeLength)
                {
                    if (await Navigation.NavigationStack.LastOrDefault().DisplayAlert("", AppResources.RegistrationCodeEntryContentView_PastePromptMessage, AppResources.Client_Yes, AppResources.Client_No))
                    {
                        entryField.Text = clipboardText;
                    }

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.entryField.Focus();
                            // Puts the caret after the last character.
                            entryField.CursorPosition = entryField.Text != null ? entryField.Text.Count() : 0;
                        });
                    }
                }
            }
        }

        #endregion

        #region Validating

        /// <summary>
        /// Validates a registration code.  Calls the validating delegate
        /// </summary>
        public void ValidateCode(string code)
        {
            Console.WriteLine("Validate Code: " + code);
            // A null or empty text is normalized to "" so the length check below works on a
            // string.
            if (string.IsNullOrEmpty(entryField.Text))
            {
                entryField.Text = "";
            }

            // The length is checked on the entry's text, not on the code argument.
            if (entryField.Text.Length == ValidationCodeLength)
            {
                ValidateRegistrationCode?.Invoke(this, new ValidateRegistrationCodeEventArgs(this, code));
            }
            else
            {
                // The alert is not awaited, so focus goes back to the entry straight away.
                Navigation.NavigationStack.LastOrDefault().DisplayAlert(AppResources.WizardValidationOutput_DefaultErrorTitle, AppResources.ValidationCodeSelectionPage_ValidationCodeTooShortErrorMessage, AppResources.StandardButtons_Ok);
                entryField.Focus();
            }
        }

		public void ResetForm(bool newCodeSend)
		{
			// Clearing the text goes through Entry_TextChanged, which empties the boxes and
			// highlights the first one again.
			entryField.Text = "";
            // Switches the description to the new-code text when a fresh code was sent.
            SetLabelDescription(newCodeSend ? AppResources.RegistrationCodeEntryContentView_LabelTextOnNewCode : AppResources.RegistrationCodeEntryContentView_LabelText, FormattedContactForPasswordReset);
            entryField.Focus();
		}
        #endregion
    }
}
