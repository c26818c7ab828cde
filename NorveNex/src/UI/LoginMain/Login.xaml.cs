/*
 * Login page code-behind that connects the XAML controls to validation, navigation and the login
 * and registration controllers. Tapping the username or password icon focuses that entry, and
 * focusing either entry scrolls the page past the background image. Pressing return in the
 * password field or tapping the login button runs the same checks, and only then are the
 * credentials passed to a LoginController. Account recovery and registration use the shared
 * RegistrationController instance. The keyboard mode is Resize while this page is visible and Pan
 * after it leaves.
 */
using System;
using System.Threading.Tasks;

using NorveNex.UI.ReusableControls;
using NorveNex.UI.Registration.OnboardingWizard;
using NorveNex.UI.Utilities;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using FFImageLoading;
using FFImageLoading.Forms;

namespace NorveNex.UI.LoginMain
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : EVVORIOThemedContentPage
    {
        /// <summary>
        /// True means the label currently shows the version, so the next tap switches it to the
        /// build.
        /// </summary>
        bool show_build_date = true;

        public Login(string username = null)
        {
            VersionTracking.Track();
            // Must run before any named XAML element below is used, since those fields are only
            // set here.
            InitializeComponent();
            version_number.Text = "v " + VersionTracking.CurrentVersion;

            var username_gesture_recognizer = new TapGestureRecognizer();
            username_gesture_recognizer.Tapped += (s, e) => {
                username_entry.Focus();
            };
            usernameImageView.GestureRecognizers.Add(username_gesture_recognizer);

            var password_gesture_recognizer = new TapGestureRecognizer();
            password_gesture_recognizer.Tapped += (s, e) => {
                password_entry.Focus();
            };

            passwordImageView.GestureRecognizers.Add(password_gesture_recognizer);

            username_entry.Focused += (s, e) => {
                ScrollImage();
            };

            password_entry.Focused += (s, e) => {
                ScrollImage();
            };

            // Pressing return in the password field runs the same validation as the login button.
            password_entry.Completed += (s, e) =>
            {
                LoginButtonClicked();
            };

            forgot_username_or_password_button.Clicked += async (sender, e) => {
                var registrationController = RegistrationController.RegistrationControllerInstance;
                await registrationController.InitiateAccountRecovery();
            };

            register_for_account_button.Clicked += async (sender, e) => {
                var registrationController = RegistrationController.RegistrationControllerInstance;
                await registrationController.ShowRegistration();
            };

            login_button.Clicked += async (sender, e) => {
                await LoginButtonClicked();
            };

            version_number.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    SwitchBuildDateOrVersionNumber();
                })
            });

            legal_information.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(()=>
                {
                    ButtonUtilities.ClickActionWithDelay(legal_information, 425, async () => 
                    {
                        await Navigation.PushAsync(new LegalInformationOptions());
                    });
                })
            });

            // A passed-in username pre-fills the field; the password field is never pre-filled.
            if(!string.IsNullOrEmpty(username))
            {
                username_entry.Text = username;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Resize shrinks the window for the soft keyboard, so the scroll view can bring the
            // entries into view. OnDisappearing sets Pan again for other pages.
            Xamarin.Forms.Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Xamarin.Forms.Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
        }

        /// <summary>
        /// First tap: CurrentBuild is shown and the flag becomes false. Second tap: "v " plus
        /// CurrentVersion is shown again and the flag becomes true.
        /// </summary>
        public void SwitchBuildDateOrVersionNumber() 
        {
            if(show_build_date)
            {
                var text = VersionTracking.CurrentBuild;
                show_build_date = false;
                version_number.Text = text;
            }
            else 
            {
                version_number.Text = "v " + VersionTracking.CurrentVersion;
                show_build_date = true;
            }
        }

        /// <summary>
        /// The username is checked first, so if both fields are empty only the username alert
        /// appears. Each valid attempt creates a new LoginController.
        /// </summary>
        public async Task LoginButtonClicked() {
            if (string.IsNullOrEmpty(username_entry.Text)) {
                await DisplayAlert(AppResources.Login_UsernameRequired, AppResources.Login_UsernameRequiredDesc, AppResources.Okay);
            } else if (string.IsNullOrEmpty(password_entry.Text)) {
                await DisplayAlert(AppResources.Login_PasswordRequired, AppResources.Login_PasswordRequiredDesc, AppResources.Okay);
            } else {
                var loginController = new LoginController();
                await loginController.CheckUsersCredentials(username_entry.Text, password_entry.Text);
            }
        }

        public void ScrollImage()
        {
            var background_height = login_page_background_image.Height;
            // Scrolls down by the background image's height, which moves the content below the
            // image to the top while the keyboard is open.
            scrollview.ScrollToAsync(0, background_height, true);
        }
    }
}
