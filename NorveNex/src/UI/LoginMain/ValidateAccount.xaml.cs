/*
 * Collects a username and an emailed validation code on a two-field entry page, sends them for
 * account validation and runs the caller's action on success. GetEVVORIOLabeledEntryControls fills
 * LabeledEntryArray with the two fields. Both Complete, run for the Validate button, and the
 * Resend toolbar item read that array, so they depend on it having been filled first. An
 * instruction label sits above the fields. Whitespace is stripped from both inputs before any
 * check or request.
 */
using NorveNex.DependencyServices;
using NorveNex.Models;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.ServiceRequests.Security;
using NorveNex.UI.ReusableControls;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace NorveNex.UI.LoginMain
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ValidateAccount : EVVORIOLabeledEntryListPage
    {
        /// <summary>
        /// Supplied by the creator and invoked only after a validation request returns without
        /// error; it receives the username that was validated.
        /// </summary>
        System.Action<string> ReturnAction;
       
        /// <summary>
        /// Index 0 holds the username entry and index 1 the code entry; both slots stay null until
        /// GetEVVORIOLabeledEntryControls fills them.
        /// </summary>
        EVVORIOLabeledEntryControl[] LabeledEntryArray = new EVVORIOLabeledEntryControl[2];
        public ValidateAccount(Action<string> action) : base(null)
        {
            InitializeComponent();
            this.ReturnAction = action;
            AddPasswordRequirementsButton();
            var resendButton = new ToolbarItem
            {
                Text = "Resend"
            };
            resendButton.Clicked += ResendTokenButtonClicked;
            ToolbarItems.Add(resendButton);
        }

        private async void ResendTokenButtonClicked(object sender, EventArgs e)
        {
            // Removes every whitespace character, not just the ends, so " jo hn " becomes "john";
            // a null or empty entry becomes an empty string.
            string username = String.IsNullOrEmpty(LabeledEntryArray[0].Entry.Text) ? "" : new string(LabeledEntryArray[0].Entry.Text.Where(c => !char.IsWhiteSpace(c)).ToArray());

            if (string.IsNullOrEmpty(username))
                await DisplayAlert("Invalid Username", "Please enter your username before attempting to resend your email validation token.", "OK");
            else
            {
                // An error stops with the service's message; success shows the response's messages
                // and then the fixed confirmation alert.
                var response = await ResendEmailTokenRequest(username);
                if (response.IsError)
                    await DisplayAlert("Error", response.ErrorMessage, "OK");
                else
                {
                    await response.ShowMessages(this);
                    await DisplayAlert("Sucess", "A new confirmation email has just been sent.", "OK");

                }


            }
        }

        /// <summary>
        /// Adds only an instruction label, inserted at index 0 of ContentStack so it comes before
        /// every child already there.
        /// </summary>
        public void AddPasswordRequirementsButton()
        {
            Label passRequirementsText = new Label()
            {
                Text = "Please enter your username and the validation code sent to your email to verify your identify.",
                FontSize = Device.RuntimePlatform == Device.iOS ? 16 : 14,
                FontFamily = Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS ? "Roboto-Light" : "Roboto-Light.ttf#Roboto-Light",
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
            };

            StackLayout layout = new StackLayout
            {
                Children =
                {
                   new StackLayout
                    {
                        Children = { passRequirementsText},
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                    },


                },
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Margin = new Thickness(15, 10, 15, 0)
            };

            ContentStack.Children.Insert(0, layout);
        }

        public override void Complete()
        {

            // Same whitespace stripping as the resend handler, applied to both fields.
            string username = String.IsNullOrEmpty(LabeledEntryArray[0].Entry.Text) ? "" : new string(LabeledEntryArray[0].Entry.Text.Where(c => !char.IsWhiteSpace(c)).ToArray());
            string emailCode = String.IsNullOrEmpty(LabeledEntryArray[1].Entry.Text) ? "" : new string(LabeledEntryArray[1].Entry.Text.Where(c => !char.IsWhiteSpace(c)).ToArray());

            // Checks run in order with the username first, so an empty username is reported even
            // when the code is also empty. The alerts and the request are started without being
            // awaited, so Complete returns at once.
            if (string.IsNullOrEmpty(username))
                DisplayAlert("Invalid Username", "Please enter your username.", "OK");
            else if (string.IsNullOrEmpty(emailCode))
                DisplayAlert("Invalid Code", "Please enter the email validation code you received.", "OK");
            else
                MakeValidateAccountRequest(username, emailCode);

            BindingContext = this;

        }

        /// <summary>
        /// The loading screen covers only the service call and is hidden before any alert. On
        /// success ReturnAction runs after the response's messages. The returned task always yields
        /// null, so callers learn the outcome only through the alerts and ReturnAction.
        /// </summary>
        private async Task<ResultListWithData<ValidateAccountResponse>> MakeValidateAccountRequest(string username, string emailValidationCode)
        {
            await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen("Checking for Account...");

            var response = await ValidateUserAccount.ValidateUserAccountRequest(username, emailValidationCode);
            await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
            if (response.IsError)
                await DisplayAlert("Error", response.ErrorMessage, "OK");
            else
            {
                await response.ShowMessages(this);
                ReturnAction.Invoke(username);
            }
            return null;

        }

        /// <summary>
        /// Only wraps the resend call in a loading screen and returns the response;
        /// ResendTokenButtonClicked shows the error or success alerts.
        /// </summary>
        private async Task<ResultListWithData<ValidateAccountResponse>> ResendEmailTokenRequest(string username)
        {
            await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen("Checking for Account...");

            var response = await ResendEmailValidationTokenRequest.ResendAccountTokenRequest(username);
            await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();


            return response;
        }

        public override string CompleteButtonName()
        {
            return "Validate";
        }

        public override EVVORIOLabeledEntryBase[] GetEVVORIOLabeledEntryControls()
        {
            

            // Also sets the navigation title and bar colour, so these are applied whenever the
            // controls are requested.
            this.NavTitle = "Validate Your Account";
            this.NavBarColor = ThemeManager.Theme.ThemeBlue;


            
            

            


            //fill in labeledEntryArray with the text, keyboard, etc.
            LabeledEntryArray[0] = new EVVORIOLabeledEntryControl()
            {
                PlaceholderText = "Enter Your Username",
                LabelText = "Username",
                Position = 0,

            };
            // ReturnType Next on the username field and Done on the code field mark the username
            // as the first of the two entries and the code as the last.
            LabeledEntryArray[0].Entry.IsPassword = false;
            LabeledEntryArray[0].Entry.Keyboard = Keyboard.Text;
            LabeledEntryArray[0].Entry.ReturnType = ReturnType.Next;
           

            LabeledEntryArray[1] = new EVVORIOLabeledEntryControl()
            {
                PlaceholderText = "Email Validation Token",
                LabelText = "Enter the code that you received by email here: ",
                Position = 1
            };
            LabeledEntryArray[1].Entry.IsPassword = false;
            LabeledEntryArray[1].Entry.Keyboard = Keyboard.Text;
            LabeledEntryArray[1].Entry.ReturnType = ReturnType.Done;
            return LabeledEntryArray;
        }
    }
}
