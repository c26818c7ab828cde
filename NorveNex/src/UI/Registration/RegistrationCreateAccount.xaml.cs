/*
 * Collects a username, password, password confirmation, email and cell phone number on one page of
 * a paged registration flow, then checks them and asks the server whether the account can be
 * created. The form comes from the GetEVVORIOLabeledEntryControls override, which indexes its
 * array by entryPositions. The constructor prefills that array from a passed RegistrationUser and
 * starts loading server validation settings in the background. Complete reads and normalizes the
 * entries, runs the missing-content and validation checks, and then takes either the
 * legacy-migration path or the new-user path. Both paths copy accepted values into the shared
 * RegistrationUser and then load security questions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;
using NorveNex.DependencyServices;
using System.Threading.Tasks;
using NorveNex.UI.ReusableControls;
using NorveNex.Models.Registration;
using NorveNex.Models.ServiceRequests.Registration;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Utility;

namespace NorveNex.UI.Registration
{
    public partial class RegistrationCreateAccount : EVVORIOLabeledEntryListPage
    {

        /// <summary>
        /// Stored from the constructor; the same values also build the pager handed to the base
        /// page.
        /// </summary>
        public int CurrentPage;
        public int TotalPages;
        /// <summary>
        /// Registration data handed in by the caller; it is assigned only when non-null and passed
        /// unchanged to whichever service call Complete chooses.
        /// </summary>
        RegistrationUser user;
        /// <summary>
        /// Five slots, one per entryPositions value; they stay null until
        /// GetEVVORIOLabeledEntryControls fills them.
        /// </summary>
        private EVVORIOLabeledEntryControl[] LabeledEntryArray = new EVVORIOLabeledEntryControl[5];
        /// <summary>
        /// Starts as an empty response so it is never null while the background fetch is still
        /// running.
        /// </summary>
        private UserDataValidationSettingsResponse ValidationSettingsResponse = new UserDataValidationSettingsResponse();
        /// <summary>
        /// Stays false until a non-error settings response arrives; until then ValidateInput uses
        /// its built-in fallback rules.
        /// </summary>
        private bool ValidationSucessfulResponseReceived = false;
        /// <summary>
        /// Chooses between CheckExistingUserServiceCall and CanRegisterAsUserServiceCall in
        /// Complete.
        /// </summary>
        private bool MigratingLegacyUser = false;

        /// <summary>
        /// Declaration order gives the array indexes 0 to 4, which must match the size of
        /// LabeledEntryArray.
        /// </summary>
        enum entryPositions
        {
            UserNamePosition,
            PasswordPosition,
            ConfirmPasswordPosition,
            EmailPosition,
            PhoneNumberPosition
        }


        public RegistrationCreateAccount(int currentPage, int totalPages, RegistrationUser registrationUser = null, bool migratingLegacyUser = false)
            : base(new EVVORIOPager(currentPage, totalPages))
        {

            InitializeComponent();

            CurrentPage = currentPage;
            TotalPages = totalPages;
            MigratingLegacyUser = migratingLegacyUser;

            // Prefilling indexes LabeledEntryArray, so it relies on GetEVVORIOLabeledEntryControls
            // having already populated it.
            if (registrationUser != null && !String.IsNullOrEmpty(registrationUser.ToString()))
            {
                user = registrationUser;

                // A username already present forces the migration path even when
                // migratingLegacyUser was passed as false.
                if (!String.IsNullOrEmpty(registrationUser.Username))
                {
                    // Was legacy user, had a username
                    MigratingLegacyUser = true;
                    LabeledEntryArray[(int)entryPositions.UserNamePosition].Entry.Text = registrationUser.Username;
                    // Keeps any LegacyUsername set earlier, so only the first known username is
                    // recorded.
                    if (String.IsNullOrEmpty(registrationUser.LegacyUsername))
                    {
                        registrationUser.LegacyUsername = registrationUser.Username;
                    }
                }

                if (!String.IsNullOrEmpty(registrationUser.EmailAddress))
                {
                    // Lowercased to match how Complete lowercases the email before validating and
                    // submitting it.
                    LabeledEntryArray[(int)entryPositions.EmailPosition].Entry.Text = registrationUser.EmailAddress.ToLower();
                }
            }

            AddPasswordRequirementsButton();

            // Not awaited, so the page shows at once and ValidationSucessfulResponseReceived flips
            // to true only when the response lands.
            GetValidationSettings();
        }

        public void AddPasswordRequirementsButton()
        {
            // On iOS the button uses a 16-point font and 30 high; on other platforms it uses 14
            // points and 35 high. Non-iOS platforms get the font in the file#family form.
            var labelButton = new EVVORIOButton
            {
                Text = "Password Requirements",
                FontSize = Device.RuntimePlatform == Device.iOS ? 16 : 14,
                FontFamily = DeviceInfo.Platform == DevicePlatform.iOS ? "Roboto-Light" : "Roboto-Light.ttf#Roboto-Light",
                TextColor = UIStandards.ColorConstants.TextPrimaryColor,
                Alignment = "Left",
                BackgroundColor = Color.Transparent,
                HeightRequest = Device.RuntimePlatform == Device.iOS ? 30 : 35
            };

            labelButton.Clicked += ClickRequirements;

            var buttonImage = new Image
            {
                Source = "ic_question_mark.png",
                BackgroundColor = Color.Transparent,
                HeightRequest = Device.RuntimePlatform == Device.iOS ? 30 : 35,
                WidthRequest = Device.RuntimePlatform == Device.iOS ? 30 : 35,
            };

            // Tapping the question-mark image opens the same requirements alert as the text
            // button.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ClickRequirements;
            buttonImage.GestureRecognizers.Add(tapGestureRecognizer);

            var PasswordStack = new StackLayout
            {
                Children = {
                    new StackLayout {
                        Children = { labelButton },
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal
                    },
                    new StackLayout {
                        Children = {  buttonImage },
                        HorizontalOptions = LayoutOptions.Fill,
                        Orientation = StackOrientation.Horizontal
                    }
                },
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Margin = new Thickness(15, 10, 15, 0)
            };


            // Index 0 places the requirements row ahead of everything else already in
            // ContentStack.
            ContentStack.Children.Insert(0, PasswordStack);
        }


        /// <summary>
        /// Username is trimmed only at its ends, so inner spaces still reach ValidateInput's space
        /// check. Password, confirmation and email have every whitespace character removed, and the
        /// phone number is taken as typed. For example, " a b " becomes "a b" for the username, but
        /// "Pa ss" becomes "Pass" for the password.
        /// </summary>
        public override void Complete()
        {
            //Add all the data from the entry fields and submit for parsing
            var InputUserName = string.IsNullOrEmpty(LabeledEntryArray[(int)entryPositions.UserNamePosition].Entry.Text) ? "" : LabeledEntryArray[(int)entryPositions.UserNamePosition].Entry.Text.Trim();
            var InputPassword = string.IsNullOrEmpty(LabeledEntryArray[(int)entryPositions.PasswordPosition].Entry.Text) ? "" : new string(LabeledEntryArray[(int)entryPositions.PasswordPosition].Entry.Text.Where(c => !char.IsWhiteSpace(c)).ToArray());
            var InputConfirmPass = string.IsNullOrEmpty(LabeledEntryArray[(int)entryPositions.ConfirmPasswordPosition].Entry.Text) ? "" : new string(LabeledEntryArray[(int)entryPositions.ConfirmPasswordPosition].Entry.Text.Where(c => !char.IsWhiteSpace(c)).ToArray());
            var InputEmailAddress = string.IsNullOrEmpty(LabeledEntryArray[(int)entryPositions.EmailPosition].Entry.Text) ? "" : new string(LabeledEntryArray[(int)entryPositions.EmailPosition].Entry.Text.Where(c => !char.IsWhiteSpace(c)).ToArray());
            var InputTelephoneNumber = string.IsNullOrEmpty(LabeledEntryArray[(int)entryPositions.PhoneNumberPosition].Entry.Text) ? "" : LabeledEntryArray[(int)entryPositions.PhoneNumberPosition].Entry.Text;
            BindingContext = this;

            // Each check shows its own alert and returns false, so at most one alert appears per
            // tap.
            if (CheckInputForMissingContent(InputUserName, InputPassword, InputConfirmPass, InputEmailAddress.ToLower(), InputTelephoneNumber))
            {
                if (ValidateInput(InputUserName, InputPassword, InputConfirmPass, InputEmailAddress.ToLower(), InputTelephoneNumber))
                {
                    // The service calls are started without awaiting, so Complete returns before
                    // the server answers.
                    if (MigratingLegacyUser)
                    {
                        CheckExistingUserServiceCall(InputUserName, InputPassword, InputConfirmPass, InputEmailAddress.ToLower(), user, InputTelephoneNumber);
                    }
                    else
                    {
                        // This is a brand new user
                        CanRegisterAsUserServiceCall(InputUserName, InputPassword, InputConfirmPass, InputEmailAddress.ToLower(), InputTelephoneNumber, user);
                    }

                }
            }
        }

        public override string CompleteButtonName()
        {
            return "Continue";
        }

        private async Task GetValidationSettings()
        {
            // Replaces the empty default response; an error response still replaces it but leaves
            // the success flag unchanged.
            ValidationSettingsResponse = await UserDataValidationSettingsRequest.GetValidationSettings();
            // The compound OR means one success keeps the flag true, even if a later response were
            // an error.
            ValidationSucessfulResponseReceived |= !ValidationSettingsResponse.IsError;
        }

        /// <summary>
        /// Gathers a phrase for each empty field, phone included, and combines them into one alert
        /// through ErrorMessageBuilder. An empty email and phone give two phrases in a single
        /// message.
        /// </summary>
        private bool CheckInputForMissingContent(string username, string password, string confirmPassword, string email, string phone)
        {
            List<string> errors = new List<string>();

            if (username == "")
            {
                errors.Add("create a username");
            }

            if (password == "")
            {
                errors.Add("create a password");
            }

            if (confirmPassword == "")
            {
                errors.Add("confirm your password");
            }

            if (email == "")
            {
                errors.Add("enter your email address");
            }

            if (phone == "")
            {
                errors.Add("enter your cell phone number");
            }

            if (errors.Count > 0)
            {
                string alert = ErrorMessageBuilder.BuildErrorMessageFrom(errors);
                DisplayAlert("Missing Information", alert, "OK");
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure shows its alert and stops. A password
        /// mismatch is reported before any username or email rule.
        /// </summary>
        private bool ValidateInput(string username, string password, string confirmPassword, string email, string phone)
        {
            // Strips whitespace and turns a null email or phone into an empty string, so the
            // length and regex checks never see null.
            email = string.IsNullOrEmpty(email) ? "" : new string(email.Where(c => !char.IsWhiteSpace(c)).ToArray());
            phone = phone == null ? "" : phone.Trim();

            if (password != confirmPassword)
            {
                DisplayAlert("Error", "The passwords you entered do not match.", "OK");
            }
            else
            {
                // With server settings, only the first validator in each list is used, for both
                // its regex and its error message.
                if (ValidationSucessfulResponseReceived)
                {
                    if (!UsernameUtilities.IsValidUsername(username, ValidationSettingsResponse.UsernameValidators.FirstOrDefault().Regex))
                    {
                        DisplayAlert("Username is Invalid", ValidationSettingsResponse.UsernameValidators.FirstOrDefault().ErrorMessage, "OK");
                    }
                    else if (username.Contains(" "))
                    {
                        DisplayAlert("Username is Invalid", "Spaces are not allowed in your username. Please remove all spaces from your username and try again.", "OK");
                    }
                    else if (!PasswordUtilities.IsValidPassword(password, ValidationSettingsResponse.PasswordValidators.FirstOrDefault().Regex))
                    {
                        DisplayAlert("Password is Invalid", ValidationSettingsResponse.PasswordValidators.FirstOrDefault().ErrorMessage, "OK");
                    }
                    else if (email.Length > ValidationSettingsResponse.MaxEmailLength)
                    {
                        DisplayAlert("Invalid Email", "The email you entered was too long.", "OK");
                    }
                    else if (!EmailUtilities.IsValidEmail(email, ValidationSettingsResponse.EmailValidators.FirstOrDefault().Regex))
                    {
                        DisplayAlert("Invalid Email", ValidationSettingsResponse.EmailValidators.FirstOrDefault().ErrorMessage, "OK");
                    }
                    else if (!string.IsNullOrEmpty(phone) && !(SecurityQuestionAndAnswerUtilities.IsValidQuestionOrAnswer(phone, ValidationSettingsResponse.RegexPhone)))
                    {
                        DisplayAlert("Invalid Phone", "The phone number entered is not valid (valid examples: 214-555-1212, (214) 555-1212, 2145551212).", "OK");
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    // Passing null selects each utility's default rule. This fallback has no email
                    // length or phone check.
                    if (!UsernameUtilities.IsValidUsername(username, null))
                    {
                        DisplayAlert("Username is Invalid", "Your username should contain at least 3 letters.", "OK");
                    }
                    else if (username.Contains(" "))
                    {
                        DisplayAlert("Username is Invalid", "Spaces are not allowed in your username. Please remove all spaces from your username and try again.", "OK");
                    }
                    else if (!PasswordUtilities.IsValidPassword(password, null))
                    {
                        DisplayAlert("Password is Invalid", "Your password must be 8 or more characters long and contain a lowercase letter, an uppercase letter, a special character, and a number.", "OK");
                    }
                    else if (!EmailUtilities.IsValidEmail(email, null))
                    {
                        DisplayAlert("Invalid Email", "Please enter a valid email address.", "OK");
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Shows a loading screen around the request and builds a map from question ID to text.
        /// Entries with empty text are dropped, and Dictionary.Add throws if two questions share an
        /// ID.
        /// </summary>
        private async Task<Dictionary<int, string>> GetSecurityQuestionsAsync()
        {
            await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen("Getting Securtiy Questions ...");
            var securityQuestionsResponse = await GetSecurityQuestionsRequest.GetSecurityQuestions();
            await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

            var securityQuestionsDictionary = new Dictionary<int, string>();
            foreach (var securityQuestionObject in securityQuestionsResponse.JSONArray)
            {
                if (!String.IsNullOrEmpty(securityQuestionObject.ToString()))
                {
                    if (!String.IsNullOrEmpty(securityQuestionObject.Text))
                    {
                        securityQuestionsDictionary.Add(securityQuestionObject.SecurityQuestionID, securityQuestionObject.Text);
                    }
                }
            }

            return securityQuestionsDictionary;
        }

        public async Task CanRegisterAsUserServiceCall(string username, string password, string confirmPassword, string email, string phone = "", RegistrationUser registrationUser = null)
        {
            await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen("Checking Availability...");
            // Sends only the username and password; the email and phone are checked locally but
            // not sent here.
            ResultListWithData<List<AccountDetails>> canRegisterAsUserResponse = await CanRegisterAsUserResponse.GetCanRegisterAsUser(username, password);
            await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

            if (canRegisterAsUserResponse.IsError)
            {
                //Response has error
                await DisplayAlert("Error", canRegisterAsUserResponse.ErrorMessage, "OK");
            }
            else if (!String.IsNullOrEmpty(canRegisterAsUserResponse.Codes.ToString()) && canRegisterAsUserResponse.Codes.Count > 0)
            {
                switch (canRegisterAsUserResponse.Codes.First().Result)
                {
                    case Framework.ServiceResult.OK:
                        //User can be registered as normal
                        if (registrationUser != null)
                        {
                            registrationUser.Username = username;
                            registrationUser.Password = password;
                            registrationUser.ConfirmPassword = confirmPassword;
                            registrationUser.EmailAddress = email;
                            registrationUser.SMSPhone = phone;
                        }

                        await GetSecurityQuestionsAsync();
                        
                        break;
                    case Framework.ServiceResult.Framework_AccountHasBeenUsed:
                        // The alert for an account already in use appears only when a username was
                        // entered.
                        if (!String.IsNullOrEmpty(username) == true)
                        {
                            await DisplayAlert("Error", "The account information you entered already exist.", "OK");
                        }

                        break;
                    case Framework.ServiceResult.Framework_AccountNotAuthenticated:
                        await DisplayAlert("Error", "The account information you entered already exist but has not been validated.", "OK");
                        break;
                    case Framework.ServiceResult.Framework_PasswordIsExpired:
                        //Account password has been expired
                        await DisplayAlert("Error", "The account information you entered already exist but the account password has expired.", "OK");
                        break;
                    case Framework.ServiceResult.Framework_UniqueUsernameIsRequired:
                        //Provided Username has already been registered to another user
                        await DisplayAlert("Error", "The username you entered has already been choosen.", "OK");
                        break;
                    case Framework.ServiceResult.Framework_UsernameIsNotFamilyFriendly:
                        await DisplayAlert("Error", "The username you entered contains offensive language.", "OK");
                        break;
                    case Framework.ServiceResult.Framework_UsernameIsNotLongEnough:
                        await DisplayAlert("Error", "The username you entered does not meet the requirements.", "OK");
                        break;
                    default:
                        await DisplayAlert("Error", canRegisterAsUserResponse.ErrorMessage, "OK");
                        break;
                }
            }
        }

        public async Task CheckExistingUserServiceCall(string username, string password, string confirmPassword, string email, RegistrationUser registrationUser, string phone = "")
        {
            await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen("Checking Availability...");
            ResultListWithData<AccountDetails> checkExistingUserResponse = null;
            // A thrown request is written to the console and leaves the response null; the loading
            // screen is hidden either way.
            try
            {
                checkExistingUserResponse = await CheckExistingUserRequest.CheckExistingUser(username, password);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);

            }
            await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

            if (registrationUser == null)
            {
                await DisplayAlert("Error", "Registration user object is null.", "OK");
            }
            else
            {
                // On success the account's GlobalUserID and email come from the server response,
                // not from the typed email.
                if (!checkExistingUserResponse.IsError)
                {
                    await checkExistingUserResponse.ShowMessages(this);

                    // Set user information after successfully migrating legacy user and also for re-migration
                    registrationUser.GlobalUserID = checkExistingUserResponse.Data.GlobalUserID;
                    registrationUser.Username = username;
                    registrationUser.Password = password;
                    registrationUser.ConfirmPassword = confirmPassword;
                    registrationUser.EmailAddress = checkExistingUserResponse.Data.EmailAddress;
                    registrationUser.SMSPhone = phone;

                    await GetSecurityQuestionsAsync();
                }
                else if (checkExistingUserResponse.IsError && checkExistingUserResponse.Codes?.FirstOrDefault()?.Result == Framework.ServiceResult.Framework_AccountNotFound)
                {
                    registrationUser.Username = username;
                    registrationUser.Password = password;
                    registrationUser.ConfirmPassword = confirmPassword;
                    registrationUser.EmailAddress = email;
                    registrationUser.SMSPhone = phone;

                    await GetSecurityQuestionsAsync();
                }
                else
                {
                    await DisplayAlert("Error", checkExistingUserResponse.ErrorMessage, "OK");
                }
            }
        }

        /// <summary>
        /// Shared by the text button's Clicked event and the image's tap gesture; async void
        /// because it is an event handler.
        /// </summary>
        public async void ClickRequirements(object sender, EventArgs e)
        {
            await DisplayAlert("Requirements", "Your password must be 9 or more characters long and contain a lowercase letter, an uppercase letter, a special character, and a number.", "OK");
        }

        /// <summary>
        /// Sets the navigation title and colour, builds the five labeled entries and stores each
        /// one at its entryPositions index. It returns that same array instance, so Complete and
        /// the constructor read the controls the base page shows.
        /// </summary>
        public override EVVORIOLabeledEntryBase[] GetEVVORIOLabeledEntryControls()
        {
            NavTitle = "Create Your Account";
            NavBarColor = ThemeManager.Theme.ThemeBlue;

            // Username Entry
            var UserNameEntry = new EVVORIOLabeledEntryControl
            {
                PlaceholderText = "Create a Username",
                LabelText = "Username",
                Position = (int)entryPositions.UserNamePosition
            };
            UserNameEntry.Entry.TextContentType = EVVORIOEntry.ContentType.Username;
            UserNameEntry.Entry.Keyboard = Keyboard.Text;
            UserNameEntry.Entry.ReturnType = ReturnType.Next;

            LabeledEntryArray[(int)entryPositions.UserNamePosition] = UserNameEntry;

            // Password
            var PasswordEntry = new EVVORIOLabeledEntryControl
            {
                PlaceholderText = "Create a Password",
                LabelText = "Password",
                Position = (int)entryPositions.PasswordPosition,
            };
            PasswordEntry.Entry.TextContentType = EVVORIOEntry.ContentType.Password;
            // Both password entries mask their input; Complete still compares their
            // whitespace-stripped text.
            PasswordEntry.Entry.IsPassword = true;
            PasswordEntry.Entry.ReturnType = ReturnType.Next;

            LabeledEntryArray[(int)entryPositions.PasswordPosition] = PasswordEntry;

            // Confirm Password
            var ConfrimPasswordEntry = new EVVORIOLabeledEntryControl
            {
                PlaceholderText = "Enter Your Password Again",
                LabelText = "Confirm Password",
                Position = (int)entryPositions.ConfirmPasswordPosition
            };
            ConfrimPasswordEntry.Entry.TextContentType = EVVORIOEntry.ContentType.Password;
            ConfrimPasswordEntry.Entry.IsPassword = true;
            // Done on the confirmation entry, while the email and phone entries follow it in the
            // array.
            ConfrimPasswordEntry.Entry.ReturnType = ReturnType.Done;

            LabeledEntryArray[(int)entryPositions.ConfirmPasswordPosition] = ConfrimPasswordEntry;

            // Email Address
            var EmailEntry = new EVVORIOLabeledEntryControl
            {
                PlaceholderText = "Enter Your Email",
                LabelText = "Email",
                Position = (int)entryPositions.EmailPosition,
            };
            EmailEntry.Entry.Keyboard = Keyboard.Email;
            EmailEntry.Entry.TextContentType = EVVORIOEntry.ContentType.EmailAddress;
            EmailEntry.Entry.ReturnType = ReturnType.Next;

            LabeledEntryArray[(int)entryPositions.EmailPosition] = EmailEntry;

            // Telephone Number
            var TelephoneEntry = new EVVORIOLabeledEntryControl
            {
                PlaceholderText = "Enter Your Cell Phone Number",
                LabelText = "Phone Number",
                Position = (int)entryPositions.PhoneNumberPosition
            };
            TelephoneEntry.Entry.Keyboard = Keyboard.Telephone;
            // Content type is set on the control itself here, while the other entries set it on
            // their inner Entry.
            TelephoneEntry.ContentType = EVVORIOEntry.ContentType.TelephoneNumber;
            TelephoneEntry.Entry.ReturnType = ReturnType.Done;

            LabeledEntryArray[(int)entryPositions.PhoneNumberPosition] = TelephoneEntry;
         
            return LabeledEntryArray;
        }
    }
}
