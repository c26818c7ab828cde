/*
 * Collects a patient's last name, date of birth and Rx number, checks them, and sends a
 * verification request for that patient at the given location. Pressing the done button runs
 * Complete. Complete trims the three entries and lets CheckInput reject empty or unparsable values
 * with an alert; only then does it call MakeServiceRequest. A successful response becomes a
 * RegistrationUser, which is passed to the Completion callback with true, while the custom back
 * action passes false and null. A failed request shows an alert and leaves the page open, so
 * Completion runs only on success or on back.
 */
using System;
using System.Threading.Tasks;
using NorveNex.DependencyServices;
using NorveNex.Models;
using NorveNex.Models.Locations;
using NorveNex.Models.Registration;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.ServiceRequests.PatientServices;
using NorveNex.Models.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

namespace NorveNex.UI.ReusableControls.PatientSelection
{
    public class PatientVerificationPage : EVVORIOThemedContentPage
    {
        /// <summary>
        /// Supplies the DataExchangeIdentifier sent with the verification request.
        /// </summary>
        Location Location;
        /// <summary>
        /// Called with true and the verified patient on success, or false and null when the user
        /// backs out.
        /// </summary>
        Action<bool, RegistrationUser> Completion;

        EVVORIOLabeledEntryControl LastNameEntry = new EVVORIOLabeledEntryControl
        {
            PlaceholderText = "Enter Your Last Name Here",
            LabelText = "Patient's Last Name",
            Position = 0,
            ReturnType = ReturnType.Next,
            ContentType = EVVORIOEntry.ContentType.FamilyName,
            Keyboard = Keyboard.Plain,
        };

        EVVORIOLabeledDatepickerEntryControl DOBEntry = new EVVORIOLabeledDatepickerEntryControl
        {
            PlaceholderText = "Enter Your Birthday (MM/DD/YYYY)",
            LabelText = "Patient's Date of Birth",
            Position = 1,
            ReturnType = ReturnType.Done,
        };

        /// <summary>
        /// CheckInput later requires this text to parse as an int.
        /// </summary>
        EVVORIOLabeledEntryControl RxNumberEntry = new EVVORIOLabeledEntryControl
        {
            PlaceholderText = "Enter Your Rx Number",
            LabelText = "Rx Number",
            Position = 2,
            ReturnType = ReturnType.Next,
            Keyboard = Keyboard.Numeric
        };

        public PatientVerificationPage(string description, Location Location, Action<bool, RegistrationUser> Completion)
        {
            this.Location = Location;
            this.Completion = Completion;
            LeftNavigationBarActionText = AppResources.Cancel;

            var stackLayout = new StackLayout();
            var scrollView = new ScrollView();
            var explanationBox = new ExplanationBox { Text = description };

            var doneButton = new EVVORIORoundedButton { TitleText = AppResources.BaseWizardPage_ButtonText };
            doneButton.Clicked += (s, e) =>
            {
                Complete();
            };

            LastNameEntry.Margin = new Thickness(10, 10, 10, 00);
            DOBEntry.Margin = new Thickness(10, 10, 10, 0);
            RxNumberEntry.Margin = new Thickness(10, 10, 10, 0);
            doneButton.Margin = new Thickness(10, 10, 10, 0);

            stackLayout.Children.Add(explanationBox);
            stackLayout.Children.Add(LastNameEntry);
            stackLayout.Children.Add(DOBEntry);
            stackLayout.Children.Add(RxNumberEntry);
            stackLayout.Children.Add(doneButton);

            scrollView.Content = stackLayout;

            Content = scrollView;

            CustomBackButtonAction = () =>
            {
                Completion(false, null);
            };
        }


        public void Complete()
        {
            // Null text becomes an empty string so CheckInput reports it as missing, and trimming
            // makes whitespace-only input count as empty too.
            var lastName = LastNameEntry.Entry.Text != null ? LastNameEntry.Entry.Text.Trim() : "";
            var rxNum = RxNumberEntry.Entry.Text != null ? RxNumberEntry.Entry.Text.Trim() : "";
            var dob = DOBEntry.Entry.Text != null ? DOBEntry.Entry.Text.Trim() : "";

            // int.Parse is reached only after CheckInput's TryParse succeeded on the same string,
            // e.g. "1234" passes both, while "12a" is stopped before this call.
            if (CheckInput(lastName, rxNum, dob))
                MakeServiceRequest(lastName, int.Parse(rxNum), dob);
        }

        public virtual async Task MakeServiceRequest(string LastName, int RxNumber, string DOB)
        {
            await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen("Searching For Patient...");
            // Uses the trimmed text, which CheckInput has already parsed successfully.
            DateTime parsedDOB = DateTime.Parse(DOB);

            var verifyResponse = await VerifyPatientByPrescriptionRequest.VerifyPatient(LastName, RxNumber, parsedDOB, Location.DataExchangeIdentifier);
            await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

            if (verifyResponse != null && !verifyResponse.IsError)
            {
                if (verifyResponse.HasMessagesToShow())
                    await verifyResponse.ShowMessages(this);
                // The three IDs are parsed straight into Guids, while the optional fields fall
                // back to "" or Guid.Empty when null or empty, and the email is lower-cased.
                // LastName and BornOn are read again from the entries rather than taken from the
                // trimmed parameters.
                RegistrationUser patient = new RegistrationUser(){
                    PersonID = new Guid(verifyResponse.Data.PersonID),
                    DataExchangeIdentifier = new Guid(verifyResponse.Data.DataExchangeIdentifier),
                    AuthenticationLocationID = new Guid(verifyResponse.Data.AuthenticationLocationID),
                    LastName = LastNameEntry.Entry.Text,
                    FirstName = string.IsNullOrEmpty(verifyResponse.Data.FirstName) ? "" : verifyResponse.Data.FirstName,
                    BornOn = DateTime.Parse(DOBEntry.Entry.Text),
                    NorveNexPatientID = string.IsNullOrEmpty(verifyResponse.Data.NorveNexPatientID) ? Guid.Empty : new Guid(verifyResponse.Data.NorveNexPatientID),
                    EmailAddress = string.IsNullOrEmpty(verifyResponse.Data.EmailAddress) ? "" : verifyResponse.Data.EmailAddress.ToLower(),
                    GlobalUserID = string.IsNullOrEmpty(verifyResponse.Data.GlobalUserID) ? Guid.Empty : new Guid(verifyResponse.Data.GlobalUserID),

                };
                Completion(true, patient);
            }
            else
            {
                // Reached both when the response is null and when it reports an error.
                await DisplayAlert("Error", verifyResponse?.ErrorMessage, "OK");
            }

        }

        /// <summary>
        /// Checks run in stages: every missing field is gathered into one alert, then the Rx number
        /// must parse as an int, then the date of birth as a DateTime. The first stage that fails
        /// shows its alert and returns false, so at most one alert appears per press.
        /// </summary>
        bool CheckInput(string lastName, string rxNum, string dob)
        {
            List<string> errors = new List<string>();
            if (lastName == "")
            {
                errors.Add("enter the patient's last name");
            }
            if (rxNum == "")
            {
                errors.Add("enter the patient's rx number");
            }
            if (dob == "")
            {
                errors.Add("enter the patient's date of birth");
            }
            if (errors.Count > 0)
            {
                // Joins the collected phrases into one message, e.g. when both the name and the
                // date are blank.
                string errorMessage = ErrorMessageBuilder.BuildErrorMessageFrom(errors);
                DisplayAlert("Missing Information", errorMessage, "OK");
                return false;
            }
            int validRx;
            if (!int.TryParse(rxNum, out validRx))
            {
                DisplayAlert("Invalid Rx Number", "Please enter a valid rx number.", "OK");
                return false;
            }
            DateTime validDate;
            if (!DateTime.TryParse(dob, out validDate))
            {
                DisplayAlert("Invalid Date Of Birth", "Please enter a valid date of birth.", "OK");
                return false;
            }
            return true;
        }
    }
}
