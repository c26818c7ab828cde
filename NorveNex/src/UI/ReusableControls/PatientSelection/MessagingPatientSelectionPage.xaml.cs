/*
 * Offers one button per selectable patient and pharmacy pair, and hands the tapped pair to a
 * selection action. The static ChoosePatient methods set that action, then alert when there is
 * nothing to choose, answer directly when there is one pair, or push the page.
 * GetMessagingPatientSelectionPage instead wraps the action so that it yields the patient's record
 * ID and the pharmacy's identifier. GetChoices serves both the check made before pushing and the
 * buttons LoadPatients builds. When a pharmacy was given, an extra button leads to adding a
 * member; afterwards the profile data is downloaded again and the buttons are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.Models.Locations;
using NorveNex.Models.Messaging;
using NorveNex.Models.Patients;
using NorveNex.Models.Patients.Profile;
using NorveNex.UI.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.ReusableControls.PatientSelection
{
    /// <summary>
    /// Picks whose conversation to open: one button per patient at the given pharmacy (or at every pharmacy),
    /// each with its unread messages or its last message under the name. The options are set after
    /// construction, so the buttons are built each time the page appears.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagingPatientSelectionPage : EVVORIOThemedContentPage
    {
        /// <summary>
        /// Null until one of the static methods sets it; a tap before that does nothing, through
        /// the null-conditional invoke.
        /// </summary>
        private Action<Patient, Location> SelectionAction { get; set; }
        private readonly Location location;
        private readonly string explanation;

        public bool ShowAllLocations { get; set; }
        public bool ShowPrimaryPatient { get; set; }
        public bool ShowMessagePreview { get; set; }
        public bool ShowInstructions { get; set; }
        public bool ShowAddMemberButton { get; set; } = true;

        public MessagingPatientSelectionPage() : this(string.Empty, null)
        {
        }

        public MessagingPatientSelectionPage(string explanation, Location location)
        {
            InitializeComponent();

            this.explanation = explanation;
            this.location = location;
            // Without a pharmacy the page lists every pharmacy. A caller may still turn
            // ShowAllLocations on later for a page given one pharmacy.
            ShowAllLocations = location == null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadPatients();
        }

        /* PRIVATE METHODS */

        /// <summary>The (patient, pharmacy) pairs to choose from.</summary>
        private List<(Patient Patient, Location Location)> GetChoices()
        {
            // A null location forces all pharmacies even when ShowAllLocations is off. Null
            // entries in the stored list are skipped.
            var locations = ShowAllLocations || location == null ? LocationManager.GetAllLocations() : new List<Location> { location };
            var choices = new List<(Patient, Location)>();
            foreach (var pharmacy in locations.Where(l => l != null))
            {
                foreach (var patient in pharmacy.Persons)
                {
                    // Primary account holders are left out unless ShowPrimaryPatient is set. A
                    // patient listed at two pharmacies yields two pairs, one per pharmacy.
                    if (!ShowPrimaryPatient && patient.IsPrimaryAccountForLocation)
                        continue;
                    choices.Add((patient, pharmacy));
                }
            }
            return choices;
        }

        private string MessagePreview(Patient patient, Location pharmacy)
        {
            // Messages are fetched with the patient's record ID at this pharmacy, so each preview
            // covers only that pharmacy's conversation.
            var messages = patient.GetMessages(patient.GetPioneerPersonID(pharmacy.DataExchangeIdentifier), pharmacy.DataExchangeIdentifier);
            // Only messages that were not sent from the app and are not yet read count. One gives
            // the singular text, and two or more give the plural text. With none, the preview is
            // the body of the latest message by SentOn, or null when there are no messages.
            var unread = messages.Count(m => m.SourceType != SourceType.NorveNexMobile && m.StatusType != StatusType.Read);
            if (unread > 0)
                return unread == 1 ? AppResources.MessagePreviewText_Singular : AppResources.MessagePreviewText_Plural;
            return messages.OrderBy(m => m.SentOn).LastOrDefault()?.Body;
        }

        private void LoadPatients()
        {
            explanationBox.Text = string.IsNullOrEmpty(explanation) ? AppResources.PS_Default : explanation;
            explanationBox.IsVisible = ShowInstructions;
            // This runs on every appearing and again after a member is added, so old buttons are
            // cleared first or they would pile up.
            buttonList.ClearButtons();

            var choices = GetChoices();
            var buttons = new List<EVVORIORoundedButton>();
            foreach (var (patient, pharmacy) in choices)
            {
                // The pharmacy name is appended only when all pharmacies are shown and the pairs
                // span more than one. Pairs at two pharmacies give "Name (Pharmacy)", and pairs at
                // one give just the name.
                var button = new EVVORIORoundedButton
                {
                    TitleText = ShowAllLocations && choices.Select(c => c.Location).Distinct().Count() > 1 ? $"{patient.FullName} ({pharmacy.LocationName})" : patient.FullName,
                    HeightRequest = 80
                };
                if (ShowMessagePreview)
                    button.SubText = MessagePreview(patient, pharmacy);
                // The handler captures this iteration's patient and pharmacy, since foreach
                // variables are fresh per iteration.
                button.Clicked += (sender, args) => SelectionAction?.Invoke(patient, pharmacy);
                buttons.Add(button);
            }

            // The add-member button is offered only when the page was given a pharmacy, because
            // the add page needs one to add the member to.
            if (ShowAddMemberButton && location != null)
            {
                var newPatientButton = new EVVORIORoundedButton { TitleText = AppResources.ManagePharmaciesAndPatient_Member_Add, HeightRequest = 80 };
                newPatientButton.Clicked += async (sender, args) =>
                {
                    // This page is passed as the page to return to. The completion runs after that
                    // return: it downloads the profile info under a loading bar, then rebuilds the
                    // buttons so the new member appears.
                    await App.Current.MainPage.Navigation.PushAsync(new AddPatientOrPharmacyPage(this, location, async () =>
                    {
                        await LoadingBarUtilities.ShowLoadingWhileDoing(async () =>
                        {
                            await ProfileInfoManager.DownloadProfileInfo();
                        }, AppResources.LoadingMessage_InitialPatientInformationDownload);
                        LoadPatients();
                    }));
                };
                buttons.Add(newPatientButton);
            }

            buttonList.AddButtons(buttons);
        }

        /* PUBLIC METHODS */

        /// <summary>
        /// Hands the chosen patient to completion: directly when there is only one, else through this page,
        /// pushed on navigation.
        /// </summary>
        public static Task ChoosePatient(MessagingPatientSelectionPage page, INavigation navigation, Action<Patient> completion)
            => ChoosePatient(page, navigation, (patient, pharmacy) => completion(patient));

        /// <summary>As ChoosePatient above, handing on the pharmacy chosen with the patient.</summary>
        public static async Task ChoosePatient(MessagingPatientSelectionPage page, INavigation navigation, Action<Patient, Location> completion)
        {
            // The action is set before any branch so that, if the page is pushed, its buttons call
            // it.
            page.SelectionAction = completion;
            var choices = page.GetChoices();

            // A caller may turn ShowAllLocations off without giving a pharmacy, and GetChoices
            // would then still list every pharmacy, so this case is caught first and reported as
            // missing pharmacy data. With exactly one pair, completion runs directly and the page
            // is never pushed.
            if (!page.ShowAllLocations && page.location == null)
                await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.LocationDataNotFound, AppResources.Okay);
            else if (choices.Count == 0)
                await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.PatientDataNotFound, AppResources.Okay);
            else if (choices.Count == 1)
                completion(choices[0].Patient, choices[0].Location);
            else
                await navigation.PushAsync(page);
        }

        /// <summary>
        /// The page set to hand the chosen conversation on as the patient's record ID at the pharmacy and the
        /// pharmacy's DEI; the caller shows it.
        /// </summary>
        public static MessagingPatientSelectionPage GetMessagingPatientSelectionPage(MessagingPatientSelectionPage page, Action<string, string> completion)
        {
            // The record ID is looked up at tap time with the pharmacy's DataExchangeIdentifier,
            // the same pairing MessagePreview uses.
            page.SelectionAction = (patient, pharmacy) => completion(patient.GetPioneerPersonID(pharmacy.DataExchangeIdentifier), pharmacy.DataExchangeIdentifier);
            return page;
        }
    }
}
