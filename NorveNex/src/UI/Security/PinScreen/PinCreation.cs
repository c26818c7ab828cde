/*
 * Builds a wizard page where the user types a numeric PIN on an on-screen keypad and then types it
 * again to confirm. Key presses go to ButtonReleased, which keeps the digits in pin and shows one
 * "* " per digit in pinField. The Save button calls SaveOrComparePin: the first press stores the
 * entry in pinFirst, and the second compares. A match saves the PIN, sets the authentication type
 * to Pin and runs Completion; a mismatch shakes the page and restarts from the first entry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;
using NorveNex.Framework;
using NorveNex.Models.Security;
using NorveNex.UI.UIStandards;
using NorveNex.UI.Utilities;
using NorveNex.UI.Wizards;
using Xamarin.Forms;
namespace NorveNex.UI.Security.PinScreen
{
    public class PinCreation : BaseWizardPage
    {
        /// <summary>
        /// Holds the first entry while isFirstPinSet is true; both are cleared after a mismatch.
        /// </summary>
        private string pinFirst;
        private bool isFirstPinSet;
        public Label instructionLabel { get; set; }
        public Label pinField { get; set; }
        public pinCreationDetails PinCreationDetails { get; set; }
        public Action Completion { get; set; }
        private string pin { get; set; } = "";

        /// <summary>
        /// Order matters: each value's int is the index into the pages list built in the
        /// constructor, CreatePin 0 and ChangePin 1.
        /// </summary>
        public enum PinCreationPages { CreatePin , ChangePin };

        public PinCreation(PinCreationPages pinCreationPage, bool hasBackButton, Action completion) : base("PinCreation", null, hasBackButton: hasBackButton)
        {
            List<pinCreationDetails> pages = new List<pinCreationDetails>()
            {
                new pinCreationDetails() { Title = AppResources.Pin_Creation_Title, Instructions = AppResources.Pin_Creation_Desc },
                new pinCreationDetails() { Title = AppResources.Pin_Change_Title, Instructions = AppResources.Pin_Change_Desc }
            };

            PinCreationDetails = pages[(int)pinCreationPage];

            Title = PinCreationDetails.Title;

            ExplanationContentArea contentArea = new ExplanationContentArea();
            SetupContentArea(contentArea, ResourceTypeName);

            contentArea.ImageVisible = false;

            // Three rows: the instructions take one share of the spare height, the masked PIN
            // sizes to its text, and the keypad takes three shares.
            Grid grid = new Grid()
            {
                RowSpacing = 0,
                RowDefinitions = new RowDefinitionCollection()
                            {
                        new RowDefinition { Height = new GridLength (1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) },
                        new RowDefinition { Height = new GridLength (3, GridUnitType.Star) },
                            }
            };

            instructionLabel = new Label
            {
                TextColor = ColorConstants.TextPrimaryColor,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Text = PinCreationDetails.Instructions,
                LineBreakMode = LineBreakMode.WordWrap,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(20, 0, 20, 0),
                FontSize = 25
            };

            pinField = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex("0E606C"),
                Margin = new Thickness(0, 0, 0, 15),
                Text = "Enter PIN",
                FontSize = 24
            };

            //  Keypad
            grid.Children.Add(instructionLabel, 0, 0);
            grid.Children.Add(pinField, 0, 1);
            // SetupKeypad is given ButtonReleased as its callback, which receives either a digit
            // or the int value of Key.Backspace.
            grid.Children.Add(PinKeypadUtilities.SetupKeypad(ButtonReleased), 0, 2);

            contentArea.Content = grid;

            // The base page's primary button serves as Save and drives both stages through
            // SaveOrComparePin.
            button.VerticalOptions = LayoutOptions.FillAndExpand;
            button.Clicked += SaveOrComparePin;
            button.WidthRequest = 200;
            button.TitleText = "Save";
            button.FontSize = 23;

            this.Completion = completion;
        }

        private void ButtonReleased(int value)
        {

            int pinLength = pin.Length;
            // An empty pin means pinField still shows a prompt or a red mismatch message, so it is
            // cleared and recoloured before the first mask is added.
            if (pinLength == 0)
            {
                pinField.TextColor = Color.FromHex("0E606C");
                pinField.Text = "";
            }

            // backspace
            if (value == (int)Key.Backspace)
            {
                if (pinLength > 0)
                {
                    pin = pin.Substring(0, pinLength - 1);
                    // Each digit is shown as the two characters "* ", so one backspace cuts two;
                    // e.g. with 3 digits the 6-character "* * * " keeps its first 4 characters, "*
                    // * ".
                    pinField.Text = pinField.Text.Substring(0, (pinLength * 2) - 2);
                }
            }
            else if (pinLength < 6)
            {
                // Reached only while fewer than 6 digits are held, so any further digits are
                // dropped and a PIN never exceeds 6 digits.
                pin = pin + value;
                pinField.Text += "* ";

            }

            // When the last digit is backspaced away, the prompt returns, showing the confirm
            // prompt if a first entry is already stored.
            if (pin.Length == 0)
                pinField.Text = (isFirstPinSet ? AppResources.Confirm_Pin : AppResources.Enter_Pin);

        }


        private async void SaveOrComparePin(object sender, EventArgs args)
        {
            // first attempt at PIN
            if (isFirstPinSet == false)
            {
                // Entries shorter than 4 digits are rejected and cleared, so an accepted PIN has 4
                // to 6 digits.
                if (pin.Length < 4)
                {
                    await DisplayAlert(AppResources.Invalid_PIN, AppResources.Invalid_PIN_Desc, AppResources.StandardButtons_Ok);
                    pinField.Text = AppResources.Enter_Pin;
                    pin = "";
                }
                else
                {
                    // Moves to the confirmation stage: the first entry is kept and the keypad
                    // input starts empty again.
                    instructionLabel.Text = AppResources.Confirm_Pin_Desc;
                    pinField.Text = AppResources.Confirm_Pin;
                    pinFirst = pin;
                    pin = "";
                    isFirstPinSet = true;
                }
            }
            else
            {
                // Only an exact match of the two entries is saved.
                if (pinFirst == pin)
                {
                    // The PIN is stored before the authentication type is switched to Pin, and
                    // Completion runs last.
                    PIN.SetPIN(pin);
                    AuthenticationSettings.SetAuthenticationType(AuthenticationType.Pin);
                    Completion();
                }
                else
                {
                    Shake();

                    instructionLabel.Text = AppResources.PINs_Did_Not_Match_Desc;
                    pinField.Text = AppResources.PINs_Did_Not_Match;
                    pinField.FontAttributes = FontAttributes.Bold;
                    // The red stays until the next key press, when ButtonReleased sees an empty
                    // pin and restores the normal colour.
                    pinField.TextColor = Color.Red;

                    // Clearing both entries and the flag sends the next Save press back to the
                    // first-entry stage.
                    pinFirst = "";
                    pin = "";
                    isFirstPinSet = false;

                }
            }


        }

        /// <summary>
        /// Moves the wizard content 5 units left and right in turn, six steps 25 ms apart (about
        /// 150 ms), then returns it to its resting position.
        /// </summary>
        private async void Shake()
        {
            int timeout = 25;
            int[] offsets = new int[] { -5, 5, -5, 5, -5, 5 };

            foreach (int offset in offsets)
            {
                WizardContentView.TranslationX = offset;
                await Task.Delay(timeout);
            }
            WizardContentView.TranslationX = 0;
        }

        /// <summary>
        /// Title and instruction text for one of the two page modes.
        /// </summary>
        public class pinCreationDetails
        {
            public string Title { get; set; }
            public string Instructions { get; set; }
        }
    }
}
