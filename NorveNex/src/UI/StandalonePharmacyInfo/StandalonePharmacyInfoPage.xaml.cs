/*
 * Shows one pharmacy location and offers actions on it: messaging, texting, calling, opening a map
 * and saving it as a contact. The constructor stores the location, fills the name and hours
 * labels, configures the action buttons through SetupButtons and loads the location image. Every
 * event-handler method later reads that stored location. SetupButtons hides the text, call and
 * contact buttons when the phone values they rely on are empty.
 */
using System;
using NorveNex.Models.Settings;
using NorveNex.Models.Patients;
using NorveNex.Models.Security.User;
using NorveNex.Models.Utility;
using NorveNex.Models.ServiceRequests.Locations;
using NorveNex.Models.Locations;
using NorveNex.Models.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using NorveNex.Models.Messaging;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.ReusableControls.PatientSelection;

namespace NorveNex.UI.StandalonePharmacyInfo
{
    public partial class StandalonePharmacyInfoPage : ContentPage
    {
        #region Instance Variables / Properties

        /// <summary>
        /// Set once in the constructor and read by every handler below.
        /// </summary>
        Location location { get; set; }
        #endregion

        #region Constructors / Life Cycle methods

        public StandalonePharmacyInfoPage(Location location)
        {
            InitializeComponent();
            this.location = location;
            NameLabel.Text = location.Name;
            HoursLabel.Text = location.LocationHoursDescription;

            SetupButtons();

            this.LocationImage.LoadLocationImage(location);

            OnboardingStatus.ReportIfStillIncomplete();
        }

        void SetupButtons()
        {
            MessagingButton.TitleText = AppResources.StandalonePharmacyInfo_Message + " " + location.Name;
            // The unread count is read once, when the page is built.
            MessagingButton.SubText = GetUnreadMessageString();

            TextingButton.IsVisible = !string.IsNullOrEmpty(location.SmsPhone);
            TextingButton.TitleText = AppResources.StandalonePharmacyInfo_Text + " " + location.Name;
            TextingButton.SubText = location.SmsPhone.ToFormattedPhone();
            TextingButton.SubTextLabel.TextDecorations = TextDecorations.Underline;

            CallButton.IsVisible = !string.IsNullOrEmpty(location.DisplayPhoneNumber);
            CallButton.TitleText = AppResources.StandalonePharmacyInfo_Call + " " + location.Name;
            CallButton.SubText = location.DisplayPhoneNumber;
            CallButton.SubTextLabel.TextDecorations = TextDecorations.Underline;

            GoToButton.TitleText = AppResources.StandalonePharmacyInfo_Go_To + " " + location.Name;
            GoToButton.SubText = location.FullAddressFormatted;
            GoToButton.SubTextLabel.TextDecorations = TextDecorations.Underline;

            // Shown when at least one number exists. The subtext then lists both numbers or
            // whichever one is set; with only SmsPhone it reads "Sms: " plus the formatted number.
            // With neither number the subtext stays unset, but the button is hidden.
            AddToContactsButton.IsVisible = !string.IsNullOrEmpty(location.DisplayPhoneNumber) || !string.IsNullOrEmpty(location.SmsPhone);
            AddToContactsButton.TitleText = AppResources.AddToContacts;
			if (!string.IsNullOrEmpty(location.DisplayPhoneNumber) && !string.IsNullOrEmpty(location.SmsPhone))
            {
				AddToContactsButton.SubText = "Phone: " + location.DisplayPhoneNumber + "\nSms: " + location.SmsPhone.ToFormattedPhone();
			} else if (!string.IsNullOrEmpty(location.SmsPhone))
            {
				AddToContactsButton.SubText = "Sms: " + location.SmsPhone.ToFormattedPhone();
			} else if (!string.IsNullOrEmpty(location.DisplayPhoneNumber))
            {
				AddToContactsButton.SubText = "Phone: " + location.DisplayPhoneNumber;
			}
            AddToContactsButton.SubTextLabel.TextDecorations = TextDecorations.Underline;
        }

        #endregion

        #region Instance Event Handling Methods

        void GoToMessagingScreen(object sender, EventArgs e)
        {
            // The selection page is limited to this location and shows the primary patient. Once a
            // patient is picked, the callback opens a MessagingScreen with that patient's ID for
            // this location's DataExchangeIdentifier and with the identifier itself.
            MessagingPatientSelectionPage.ChoosePatient(new MessagingPatientSelectionPage("", location)
            {
                ShowAllLocations = false,
                ShowPrimaryPatient = true,
                ShowMessagePreview = true,
                ShowInstructions = true,
                ShowAddMemberButton = false
            }, Navigation, async (Patient) =>
            {
                await Navigation.PushAsync(new MessagingScreen(Patient.GetPioneerPersonID(location.DataExchangeIdentifier), location.DataExchangeIdentifier));
            });
        }

        void SendTextMessage(object sender, EventArgs e)
        {
            try
            {
                // ComposeAsync is not awaited, so the handlers below catch only exceptions raised
                // before it returns its task. The message body starts empty, and the only
                // recipient is the location's SMS number.
                Xamarin.Essentials.Sms.ComposeAsync(new Xamarin.Essentials.SmsMessage("", new string[] { location.SmsPhone }));
            }
            catch (Xamarin.Essentials.FeatureNotSupportedException)
            {
                DisplayAlert(AppResources.StandalonePharmacyInfo_Failed_To_Send_Text, AppResources.StandalonePharmacyInfo_Text_Message_Not_Supported, AppResources.Okay);
            }
            catch (Exception ex)
            {
                DisplayAlert(AppResources.StandalonePharmacyInfo_Failed_To_Send_Text, ex.Message, AppResources.Okay);
            }
        }

        void CallPharmacy(object sender, EventArgs e)
        {
            // Dials the raw PhoneNumber with its extension, not the DisplayPhoneNumber shown on
            // the button.
            PhoneNumberUtilities.CallPhoneNumber(location.PhoneNumber, location.PhoneExtension);
        }

        void OpenPharmacyInMapApplication(object sender, EventArgs e)
        {
            MapUtilities.LaunchMapApplication(location.Address, location.City, location.State);
        }

        string GetUnreadMessageString ()
        {
            // Singular wording is used only for a count of exactly 1: 1 gives "1 unread message",
            // while 0 and 3 give "0 unread messages" and "3 unread messages".
            int unreadMessageCount = Message.GetPatientUnreadMessagesForLocation(location).Count();
			string conversationalUnreadCountString = unreadMessageCount.ToString();
			return conversationalUnreadCountString + (unreadMessageCount == 1 ? " unread message" : " unread messages");
		}

        void AddToContacts (object sender, EventArgs e)
        {
            // Passes the name, phone, extension and SMS number to the platform contacts service.
            // Either number may be empty, since the button also appears when only one is present.
            DependencyService.Get<DependencyServices.IContactsService>().SaveToContacts(location.LocationDisplayName, location.PhoneNumber, location.PhoneExtension, location.SmsPhone);
        }
        #endregion
    }
}
