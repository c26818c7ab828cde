/*
 * Lets the user tick pharmacies, or family members at one location, and delete them. The
 * constructor looks up the text and delete action for the requested kind and resets the shared
 * selection lists. It then fills a two-column grid with one checkbox and one name per row. Tapping
 * a checkbox or a name runs LocationSelectedAsync or PatientSelectedAsync. These add the record to
 * a static list, or remove it, and flip the checkbox image. The delete button runs a static action
 * that confirms, deletes the selection and rebuilds the page on top of the navigation stack
 * through ClearAndRefresh. The selections and CurrentLocation are static, so every instance shares
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.DependencyServices;
using NorveNex.Models.Device;
using NorveNex.Models.Locations;
using NorveNex.Models.Patients;
using NorveNex.UI.Home;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.Utilities;
using Xamarin.Forms;

namespace NorveNex.UI.Settings
{
    public partial class RemovePharmaciesOrPatients : EVVORIOThemedContentPage
    {
        /// <summary>
        /// Holds the pharmacies picked for deletion. It is static so the static delete action can
        /// read what the instance click handlers added.
        /// </summary>
        private static List<Location> DeleteLocations = new List<Location>();
        private static List<Patient> DeletePatients = new List<Patient>();
        /// <summary>
        /// Holds the location whose persons are listed in family member mode. Each constructor sets
        /// it, and RemoveSelectedPatients uses it to decide when the whole location is removed.
        /// </summary>
        private static Location CurrentLocation;

        /// <summary>
        /// Maps each kind to its explanation text, delete caption and delete action. Both enum
        /// values have an entry, so the First lookup in the constructor always succeeds.
        /// </summary>
        private static readonly Dictionary<ManageTypeEnum.ManageType, (
            string explanationText,
            string deleteButtonText,
            Func<Task> buttonAction)> ManageDictionary =
            new Dictionary<ManageTypeEnum.ManageType, (
                string explanationText,
                string deleteButtonText,
                Func<Task> buttonAction)>
            {
                {
                    ManageTypeEnum.ManageType.Pharmacy,
                    (
                        explanationText: AppResources.RemoveMemberOrPharmacy_Pharmacy,
                        deleteButtonText: AppResources.RemoveMemberOrPharmacy_Pharmacy_Delete,
                        buttonAction: RemoveSelectedPharmacies
                    )
                },
                {
                    ManageTypeEnum.ManageType.FamilyMember,
                    (
                        explanationText: AppResources.RemoveMemberOrPharmacy_Member,
                        deleteButtonText: AppResources.RemoveMemberOrPharmacy_Member_Delete,
                        buttonAction: RemoveSelectedPatients
                    )
                }
            };

        /// <summary>
        /// Holds the entry picked for this page. The delete button handler reads its action on
        /// every click.
        /// </summary>
        private KeyValuePair<ManageTypeEnum.ManageType, (
            string explanationText,
            string deleteButtonText,
            Func<Task> buttonAction)> ManageObject { get; set; }

        public RemovePharmaciesOrPatients(ManageTypeEnum.ManageType manageType, Location location)
        {
            InitializeComponent();

            ManageObject = ManageDictionary.Where(m => m.Key == manageType).First();

            CurrentLocation = location;

            // Because the lists are static, selections made on an earlier instance of this page
            // would otherwise carry over into this one.
            ClearStaticLists();

            explanationBox.Text = ManageObject.Value.explanationText;

            // Pharmacy mode lists every stored location. Family member mode lists only the persons
            // at the given location.
            switch (manageType)
            {
                case ManageTypeEnum.ManageType.Pharmacy:
                    // The constructor does not wait for this task, so pharmacy rows are added once
                    // the additional locations have loaded.
                    CreatePharmacyList();
                    break;
                case ManageTypeEnum.ManageType.FamilyMember:
                    CreateMemberList(CurrentLocation);
                    break;
            }

            // Any exception from the delete action lands here. The loading screen is hidden,
            // because the action may have shown it, and the exception message appears in an error
            // alert.
            deleteButton1.Clicked +=
                async (a, e) =>
                {
                    try
                    {
                        await ManageObject.Value.buttonAction();
                    }
                    catch (Exception ex)
                    {
                        await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                        await App.Current.MainPage.DisplayAlert(AppResources.Error, ex.Message, AppResources.Okay);
                    }
                };
            deleteButton1.TitleText = ManageObject.Value.deleteButtonText;
        }

        /// <summary>
        /// Assigns new lists rather than clearing the existing ones. ClearAndRefresh also calls
        /// this after each delete.
        /// </summary>
        private void ClearStaticLists()
        {
            DeleteLocations = new List<Location>();
            DeletePatients = new List<Patient>();
        }

        /// <summary>
        /// Puts the primary location first and then the additional ones, one grid row each. For
        /// example, a primary plus two additional locations fill rows 0, 1 and 2, with the primary
        /// in row 0.
        /// </summary>
        private async Task CreatePharmacyList()
        {
            var primaryLocation = LocationManager.GetPrimaryLocation();
            var otherLocations = await LocationManager.GetAdditionalLocationsAsync();

            var allPharmacies = new List<Location> { primaryLocation };

            foreach (var loc in otherLocations)
            {
                allPharmacies.Add(loc);
            }

            for (var pharmacyCount = 0;
                pharmacyCount < allPharmacies.Count();
                pharmacyCount++)
            {
                var imageButton = new EVVORIOBaseImageButton
                {
                    Source = "ic_unselected_checkbox",
                    BackgroundColor = Color.Transparent
                };
                // The location rides in CommandParameter, so the click handler knows which record
                // this checkbox stands for.
                imageButton.CommandParameter = allPharmacies[pharmacyCount];

                imageButton.Clicked += async (sender, args) =>
                {
                    var selectedButton = (EVVORIOBaseImageButton)sender;
                    await LocationSelectedAsync(selectedButton);
                };

                mainGrid.Children.Add(imageButton, 0, pharmacyCount);

                var pharmacyLabel = new Label
                {
                    Text = allPharmacies[pharmacyCount].Name
                };
                pharmacyLabel.VerticalTextAlignment = TextAlignment.Center;
                pharmacyLabel.FontSize = 20;

                // The recognizer holds the checkbox as its CommandParameter. Tapping the name
                // therefore toggles the same checkbox and selection as tapping the box.
                var tapGestureRec = new TapGestureRecognizer
                {
                    CommandParameter = imageButton
                };
                tapGestureRec.Tapped += async (sender, args) =>
                {
                    // Index 0 is the recognizer added below, the only one this label gets.
                    var pharmacyCheckBox =
                        (TapGestureRecognizer)((Label)sender).GestureRecognizers[0];
                    await LocationSelectedAsync((EVVORIOBaseImageButton)pharmacyCheckBox.CommandParameter);
                };
                pharmacyLabel.GestureRecognizers.Add(tapGestureRec);

                mainGrid.Children.Add(pharmacyLabel, 1, pharmacyCount);
            }
        }

        /// <summary>
        /// Deletes each patient fetched for the location in turn. It returns the first non-null
        /// error message and skips the rest. It returns null when every delete succeeds or the
        /// location has no patients. The location itself is not removed here; callers call
        /// LocationManager.RemoveLocation after a null result.
        /// </summary>
        private static async Task<string> RemoveLocation(Location locationToDelete)
        {
            var personList = await locationToDelete.GetPatientsAsync(false);

            //Delete each person registered at the pharmacy, stopping at the first error
            foreach (var person in personList)
            {
                var errorMessage = await person.Delete(App.Current.MainPage, locationToDelete);

                if (errorMessage != null)
                {
                    return errorMessage;
                }
            }
            return null;
        }

        private static async Task RemoveSelectedPharmacies()
        {
            // An empty selection only shows a warning, with no confirmation and no refresh.
            if (DeleteLocations.Count == 0)
            {
                await App.Current.MainPage.DisplayAlert(
                    AppResources.Warning, 
                    AppResources.RemoveMemberOrPharmacy_NoPharmacySelected,
                    AppResources.Okay);
            }
            else
            {
                // The confirm text is singular for exactly one selected location and plural
                // otherwise.
                if (
                    await App.Current.MainPage.DisplayAlert(
                        AppResources.Confirm,
                        DeleteLocations.Count == 1 ? AppResources.RemoveMemberOrPharmacy_LocationConfirm_Singular : AppResources.RemoveMemberOrPharmacy_LocationConfirm_Plural,
                        AppResources.Client_Yes,
                        AppResources.Client_No))
                {
                    var ErrorOccurred = false;

                    // One loading screen covers the whole batch. It is hidden either at the first
                    // error or after every location succeeds.
                    await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(
                        MultipleSelected(ManageTypeEnum.ManageType.Pharmacy)
                            ? AppResources.RemoveMemberOrPharmacy_DeletingPharmacies_Plural
                            : AppResources.RemoveMemberOrPharmacy_DeletingPharmacies_Singular);

                    // Locations are handled in the order they were selected. At the first failure
                    // the loop stops, so locations already handled stay removed and later ones are
                    // left in place.
                    foreach (var location in DeleteLocations)
                    {
                        var errorMessage = await RemoveLocation(location);

                        if (errorMessage != null)
                        {
                            ErrorOccurred = true;

                            await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                            await App.Current.MainPage.DisplayAlert(
                                AppResources.Error,
                                AppResources.RemoveMemberOrPharmacy_Pharmacy_Error + location.LocationName + ": " + errorMessage,
                                AppResources.Okay);

                            break;
                        }

                        // Reached only after every patient of this location was deleted without an
                        // error.
                        LocationManager.RemoveLocation(location);
                    }

                    //Sync any removals to API
                    if (!ErrorOccurred)
                    {
                        // Runs only when no location failed. After an error there is no status
                        // update and no success alert, but the page below is still rebuilt.
                        UpdateDeviceStatusInfoRequest.UpdateDeviceStatusInfo(false);

                        await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                        await App.Current.MainPage.DisplayAlert(
                            AppResources.Success,
                            MultipleSelected(ManageTypeEnum.ManageType.Pharmacy)
                                ? AppResources.RemoveMemberOrPharmacy_Pharmacy_Deleted_Successfully_Plural
                                : AppResources.RemoveMemberOrPharmacy_Pharmacy_Deleted_Successfully_Singular,
                            AppResources.Okay);
                    }

                    //Clears the static list and references it to the new instance of Remove Page BEFORE refreshing the page with ClearAndRefresh
                    await (App.Current.MainPage.Navigation.NavigationStack.Last() as RemovePharmaciesOrPatients).ClearAndRefresh(ManageTypeEnum.ManageType.Pharmacy);
                }
            }
        }
        /// <summary>
        /// Copies the location's persons in their existing order and builds the same
        /// checkbox-and-label rows as the pharmacy list. Here each label shows the patient's
        /// FullName, and the checkbox has no transparent background.
        /// </summary>
        private void CreateMemberList(Location location)
        {
            var allPatients = new List<Patient>();

            foreach (var patient in location.Persons)
            {
                allPatients.Add(patient);
            }

            for (var patientCount = 0;
                patientCount < allPatients.Count();
                patientCount++)
            {
                var imageButton = new EVVORIOBaseImageButton
                {
                    Source = "ic_unselected_checkbox"
                };
                imageButton.CommandParameter = allPatients[patientCount];

                imageButton.Clicked += async (sender, args) =>
                {
                    var selectedButton = (EVVORIOBaseImageButton)sender;
                    await PatientSelectedAsync(selectedButton);
                };

                mainGrid.Children.Add(imageButton, 0, patientCount);

                var patientLabel = new Label
                {
                    Text = allPatients[patientCount].FullName
                };
                patientLabel.VerticalTextAlignment = TextAlignment.Center;
                patientLabel.FontSize = 20;

                var tapGestureRec = new TapGestureRecognizer
                {
                    CommandParameter = imageButton
                };
                tapGestureRec.Tapped += async (sender, args) =>
                {
                    var patientCheckBox =
                        (TapGestureRecognizer)((Label)sender).GestureRecognizers[0];
                    await PatientSelectedAsync((EVVORIOBaseImageButton)patientCheckBox.CommandParameter);
                };
                patientLabel.GestureRecognizers.Add(tapGestureRec);

                mainGrid.Children.Add(patientLabel, 1, patientCount);
            }
        }

        /// <summary>
        /// A patient who is already selected is always deselected first, so the later checks only
        /// guard adding. A login account can never be selected. Selecting a location's primary
        /// account needs a Yes on the warning. Any other patient is added straight away.
        /// </summary>
        private async Task PatientSelectedAsync(EVVORIOBaseImageButton checkBox)
        {
            var patient = (Patient)checkBox.CommandParameter;

            if (DeletePatients.Contains(patient))
            {
                DeletePatients.Remove(patient);

                // A file image source set from a name such as "ic_checked_checkbox" prints as
                // "File: ic_checked_checkbox", so this expression swaps between the checked and
                // unchecked images.
                checkBox.Source = (checkBox.Source.ToString() == "File: ic_checked_checkbox") ? "ic_unselected_checkbox" : "ic_checked_checkbox";
            }
            else if (patient.IsLoginAccount)
            {
                await App.Current.MainPage.DisplayAlert(
                    AppResources.Error,
                    AppResources.RemoveMemberOrPharmacy_PrimaryPatient,
                    AppResources.Okay);
            }
            else if (patient.IsPrimaryAccountForLocation)
            {
                if (await App.Current.MainPage.DisplayAlert(
                        AppResources.Warning,
                        AppResources.RemoveMemberOrPharmacy_PrimaryPatientSecondaryLocation,
                        AppResources.Client_Yes,
                        AppResources.Client_No)) 
                {
                    DeletePatients.Add(patient);
                    checkBox.Source = (checkBox.Source.ToString() == "File: ic_checked_checkbox") ? "ic_unselected_checkbox" : "ic_checked_checkbox";
                }
            }
            else
            {
                DeletePatients.Add(patient);

                checkBox.Source = (checkBox.Source.ToString() == "File: ic_checked_checkbox") ? "ic_unselected_checkbox" : "ic_checked_checkbox";
            }
        }

        /// <summary>
        /// Works the same way as PatientSelectedAsync for locations. Deselecting always works, and
        /// the login's primary location can never be selected.
        /// </summary>
        private async Task LocationSelectedAsync(EVVORIOBaseImageButton checkBox)
        {
            var location = (Location)checkBox.CommandParameter;

            if (DeleteLocations.Contains(location))
            {
                DeleteLocations.Remove(location);

                checkBox.Source = (checkBox.Source.ToString() == "File: ic_checked_checkbox") ? "ic_unselected_checkbox" : "ic_checked_checkbox";
            }
            else if (location.IsLoginPrimaryLocation)
            {
                await App.Current.MainPage.DisplayAlert(
                    AppResources.Error,
                    AppResources.RemoveMemberOrPharmacy_PrimaryPharmacy,
                    AppResources.Okay);
            }
            else
            {
                DeleteLocations.Add(location);

                checkBox.Source = (checkBox.Source.ToString() == "File: ic_checked_checkbox") ? "ic_unselected_checkbox" : "ic_checked_checkbox";
            }
        }

        private static async Task RemoveSelectedPatients()
        {
            // With nothing selected, a warning is shown and the method returns without confirming
            // or refreshing.
            if (DeletePatients.Count() == 0)
            {
                await App.Current.MainPage.DisplayAlert(
                    AppResources.Warning,
                    AppResources.RemoveMemberOrPharmacy_NoPatientSelected,
                    AppResources.Okay);
            }
            else
            {
                if (
                    await App.Current.MainPage.DisplayAlert(
                        AppResources.Confirm,
                        MultipleSelected(ManageTypeEnum.ManageType.FamilyMember)
                            ? AppResources.RemoveMemberOrPharmacy_Confirm_Plural
                            : AppResources.RemoveMemberOrPharmacy_Confirm_Singular,
                        AppResources.Client_Yes,
                        AppResources.Client_No))
                {
                    var errorOccurred = false;

                    foreach (var patient in DeletePatients)
                    {
                        // Applies when a selected patient is the location's primary account or the
                        // only person there. The whole location is removed through RemoveLocation,
                        // which deletes every patient at it, and the app leaves this page. The
                        // loop then stops, so remaining selections are not handled one by one. For
                        // example, selecting the sole person at a location removes the location.
                        if (patient.IsPrimaryAccountForLocation ||
                            CurrentLocation.Persons.Count == 1)
                        {
                            var errorMessage = await RemoveLocation(CurrentLocation);

                            if (errorMessage != null)
                            {
                                errorOccurred = true;

                                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                                await App.Current.MainPage.DisplayAlert(
                                    AppResources.Error,
                                    AppResources.RemoveMemberOrPharmacy_Pharmacy_Error + CurrentLocation.LocationName + ": " + errorMessage,
                                    AppResources.Okay);

                                break;
                            }

                            LocationManager.RemoveLocation(CurrentLocation);

                            // Pops back to the settings page if one is on the stack. Otherwise it
                            // wipes the stack and shows a fresh HomePage.
                            var settingsPage = App.Current.MainPage.Navigation.NavigationStack.Where(p =>
                                p.GetType() == typeof(SettingsPage)).FirstOrDefault();

                            if (settingsPage == null)
                            {
                                await ContentPageUtilities.WipeStackAndPopToPage(new HomePage());
                            }
                            else
                            {
                                await ContentPageUtilities.PopToPage(settingsPage);
                            }

                            break;
                        }
                        else
                        {
                            // Each ordinary patient gets its own loading message containing their
                            // name, and that message is hidden right after their delete.
                            await DependencyService.Get<ILoadingScreen>()
                                .ShowLoadingScreen(AppResources.RemoveMemberOrPharmacy_Deleting + patient.FullName + "...");
                            var errorMessage = await patient.Delete(App.Current.MainPage, CurrentLocation);
                            await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                            // An error here does not stop the loop, so later patients are still
                            // attempted. It does mark the batch as failed, which suppresses the
                            // success alert and the status update.
                            if (errorMessage != null)
                            {
                                errorOccurred = true;
                                await App.Current.MainPage.DisplayAlert(
                                AppResources.Error,
                                errorMessage,
                                AppResources.Okay);
                            }
                        }
                    }

                    if (!errorOccurred)
                    {
                        // The message is singular for exactly one selected patient and plural
                        // otherwise.
                        await App.Current.MainPage.DisplayAlert(
                            AppResources.Success,
                            DeletePatients.Count == 1
                                ? AppResources.RemoveMemberOrPharmacy_Patient_Deleted_Successfully
                                : AppResources.RemoveMemberOrPharmacy_Patients_Deleted_Successfully,
                            AppResources.Okay);

                        UpdateDeviceStatusInfoRequest.UpdateDeviceStatusInfo(false);
                    }

                    //Clears the static list and references it to the new instance of Remove Page BEFORE refreshing the page with ClearAndRefresh
                    var previousPage = App.Current.MainPage.Navigation.NavigationStack.Last();

                    // After a whole-location removal, the top page is no longer a removal page, so
                    // the refresh is skipped.
                    if (previousPage is RemovePharmaciesOrPatients removePage)
                    {
                        await removePage.ClearAndRefresh(ManageTypeEnum.ManageType.FamilyMember);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every grid row, resets the selections and rebuilds the list for the given kind.
        /// Family member mode lists the stored CurrentLocation again.
        /// </summary>
        private async Task ClearAndRefresh(ManageTypeEnum.ManageType type)
        {
            mainGrid.Children.Clear();
            ClearStaticLists();
            switch (type)
            {
                case ManageTypeEnum.ManageType.Pharmacy:
                    await CreatePharmacyList();
                    break;
                case ManageTypeEnum.ManageType.FamilyMember:
                    CreateMemberList(CurrentLocation);
                    break;
            }
        }

        /// <summary>
        /// Returns true only when more than one record of that kind is selected. For example, 2
        /// gives the plural text, while 1 or 0 gives the singular.
        /// </summary>
        private static bool MultipleSelected(ManageTypeEnum.ManageType type)
        {
            switch (type)
            {
                case ManageTypeEnum.ManageType.Pharmacy:
                    return DeleteLocations.Count() > 1;
                case ManageTypeEnum.ManageType.FamilyMember:
                    return DeletePatients.Count() > 1;
                default:
                    return false;
            }
        }
    }
}
