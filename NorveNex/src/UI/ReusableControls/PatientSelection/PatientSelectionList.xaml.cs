/*
 * Lists a location's people as buttons and passes the chosen patients to a callback supplied by
 * the caller. The constructor builds the buttons at once. ChoosePatient then stores the callback
 * and decides whether the page is needed at all. It shows an alert when the location is missing or
 * has no people, and calls back directly when there is one person. It pushes the page only when
 * there are two or more.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorveNex.Models.Locations;
using NorveNex.Models.Patients;
using NorveNex.Models.Patients.Profile;
using NorveNex.UI.Utilities;
using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls.PatientSelection
{
	public partial class PatientSelectionList : EVVORIOThemedContentPage
    {
		/// <summary>
		/// Only ChoosePatient sets this, and every button handler calls it, so it must be assigned
		/// before the page can be tapped.
		/// </summary>
		private Action<List<Patient>> SelectionAction { get; set; }
        private Location Location { get; set; }
        private bool ShowEveryoneOption { get; set; }

		public PatientSelectionList(string explanation, Location location, bool showEveryoneOption = false)
		{
			InitializeComponent();

			ShowEveryoneOption = showEveryoneOption;

			explanationBox.Text = explanation;

			Location = location;

			LoadPatients();
		}

		/* PRIVATE METHODS */

		private void LoadPatients()
		{
			// Clearing first lets the add-patient callback call this method again without
			// duplicating buttons.
			buttonList.ClearButtons();

			var buttons = new List<EVVORIORoundedButton>();

			foreach (var patient in Location.Persons)
			{
				var button = new EVVORIORoundedButton { TitleText = patient.FullName, HeightRequest = 80 };
				button.Clicked += (sender, args) =>
				{
					// A one-element list lets callers handle a single pick and the everyone choice
					// the same way.
					SelectionAction(new List<Patient> { patient });
				};

				buttons.Add(button);
			}

			if (ShowEveryoneOption)
			{
				var everyoneButton = new EVVORIORoundedButton { TitleText = AppResources.Everyone };
				everyoneButton.Clicked += (sender, args) =>
				{
					// Copies Location.Persons into a new list, so the callback gets every person
					// at the moment of the tap.
					SelectionAction(new List<Patient>(Location.Persons));
				};
				everyoneButton.HeightRequest = 80;
				buttons.Add(everyoneButton);
			}

			var newPatientButton = new EVVORIORoundedButton { TitleText = AppResources.ManagePharmaciesAndPatient_Member_Add };
			newPatientButton.Clicked += async (sender, args) =>
			{
				// After a patient is added, profile info is downloaded behind a loading bar and
				// the buttons are rebuilt from Location.Persons.
				await App.Current.MainPage.Navigation.PushAsync(new AddPatientOrPharmacyPage(this, Location, async () =>
				{
					await LoadingBarUtilities.ShowLoadingWhileDoing(async () =>
					{
						await ProfileInfoManager.DownloadProfileInfo();
					}, AppResources.LoadingMessage_InitialPatientInformationDownload);
					LoadPatients();
				}));
			};
			newPatientButton.HeightRequest = 80;
			buttons.Add(newPatientButton);

			buttonList.AddButtons(buttons);
		}

		/* PUBLIC METHODS */

		public static async Task ChoosePatient(PatientSelectionList patientSelectionPage, Action<List<Patient>> completion)
		{
			patientSelectionPage.SelectionAction = completion;

			// With exactly one person the page is skipped, and that person goes straight to
			// completion in a new list.
			if (patientSelectionPage.Location == null)		
				await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.LocationDataNotFound, AppResources.Okay);
			else if (patientSelectionPage.Location.Persons.Count == 0)
				await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.PatientDataNotFound, AppResources.Okay);
			else if (patientSelectionPage.Location.Persons.Count > 1)
				await App.Current.MainPage.Navigation.PushAsync(patientSelectionPage);
			else
				completion(new List<Patient>(patientSelectionPage.Location.Persons));
		}

	}
}
