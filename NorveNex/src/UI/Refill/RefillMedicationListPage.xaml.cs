using NorveNex.DependencyServices;
using NorveNex.Framework;
using NorveNex.Models;
using NorveNex.Models.Locations;
using NorveNex.Models.Patients;
using NorveNex.ServiceRequests.Refill.GetRefills;
using NorveNex.ServiceRequests.Refill.UpdateRefillMedStatus;
using NorveNex.UI.Medication;
using NorveNex.UI.Refill.Sorting;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using NorveNex.UI.Utilities;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EnumerableExtensions = Xamarin.Forms.Internals.EnumerableExtensions;

namespace NorveNex.UI.Refill
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefillMedicationListPage : EVVORIOThemedContentPage
    {
        public Action<List<RefillPrescriptionInfo>> PassedActionTask;
        public List<Patient> UserPatientList = new List<Patient>();
        public Location UserLocation = new Location();
        private readonly bool MultiplePatientsAvailable;
        private List<RefillPrescriptionInfo> RefillPrescriptionInfoList = new List<RefillPrescriptionInfo>();

        private DateTime LastRanPatientRefillOn = DateTime.MinValue;

        // Track status changes
        private readonly List<MedicationListViewSource> TrackNewInactive = new List<MedicationListViewSource>();
        private readonly List<MedicationListViewSource> TrackNewActive = new List<MedicationListViewSource>();
        private readonly int RefreshInterval = 30;

        public RefillMedicationListPage(List<Patient> patientList, Location location, Action<List<RefillPrescriptionInfo>> refillAction)
        {
            InitializeComponent();

            //Set the passed variables
            UserPatientList = patientList;
            UserLocation = location;
            PassedActionTask = refillAction;
            RefillMedicationCollectionView.GroupHeaderTemplate = MedicationHeaderTemplate;
            MultiplePatientsAvailable = UserPatientList.Count > 1;

            // Add Edit and Done ToolbarItems to Navigation Bar
            // --> For Edit/Done functionality
            ToolbarItems.Add(new ToolbarItem(AppResources.Edit, null, async () =>
            {
                await EditButtonClickedAsync();
            }));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            RefreshMedList();

            MessagingCenter.Instance.Subscribe<App>(this, "OnResume", args =>
            {
                RefreshMedList();
            });
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Instance.Unsubscribe<App>(this, "OnResume");
        }

        #region Methods
        /// <summary>
        /// Refreshes the medication list when necessary. (Current set to once every 30 minutes)
        /// </summary>
        /// <returns>Void - Async Task</returns>
        private async Task RefreshMedList()
        {
            if (DateTime.Now - LastRanPatientRefillOn > TimeSpan.FromMinutes(RefreshInterval))
            {
                try
                {
                    await PrescriptionRefillListCall(UserLocation, UserPatientList);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "REFILL : Get Medications Call Failed");
                    await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                    await DisplayAlert(AppResources.Error, ex.Message, AppResources.Dismiss);
                }
            }
        }

        /// <summary>
        /// Makes Get Refill Info Call and populates the UI, highlighting meds that the user might want refills on
        /// </summary>
        /// <param name="location">The location associated with the UserPatientList parameter</param>
        /// <param name="patientList">The list of patients we are getting medications under</param>
        /// <returns>Void - Async Task</returns>
        private async Task PrescriptionRefillListCall(Location location, List<Patient> patientList)
        {
            await Task.Delay(15); // For some reason the ShowLoading screen will trigger 2 Dismissals and throw us way off. Adding delay seems to fix it
            await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(AppResources.LoadingMessage_Medications);

            var response = await RefillPrescriptionListsRequest.GetPrescriptions(location?.DataExchangeIdentifier, MultiplePatientsAvailable ? null : patientList?.FirstOrDefault()?.NorveNexPatientID);

            if (response.IsError)
            {
                // EVVORIO_37 : Unable to get patient medications (alert the user)
                await DisplayAlert(AppResources.Error, response.ErrorMessage, AppResources.Dismiss);
                await Navigation.PopAsync();
                Log.Error(new Exception($"REFILL : Get Medications Call Failed"), "REFILL : Get Medications Call Failed, {@Details}", new
                {
                    DEI = location?.DataExchangeIdentifier ?? "DEI was null",
                    ErrorMessage = response?.ErrorMessage ?? "Error Message was null",
                    UserMessage = response?.UserMessage ?? "User Message was null",
                    ErrorTextAdditional = response?.ErrorTextAdditional ?? "Error Text Additional was null",
                });
            }
            else
            {
                RefillPrescriptionInfoList = response.Refills;

                ObservableCollection<MedicationListViewSourceGrouping> groups = new ObservableCollection<MedicationListViewSourceGrouping>();
                ObservableCollection<MedicationListViewSource> activeMeds = new ObservableCollection<MedicationListViewSource>();
                ObservableCollection<MedicationListViewSource> inactiveMeds = new ObservableCollection<MedicationListViewSource>();

                if (response.Refills.Count > 0)
                {
                    List<MedicationListViewSource> preSelectedItems = GetSelectedListViewItems();

                    ISortingStrategy sorter = SortingFactory.GetSortingStrategy(SortingFactory.SortingStrategy.RefillPageDefault);
                    List<RefillPrescriptionInfo> sortedRefills = sorter.SortRefills(response.Refills);

                    foreach (RefillPrescriptionInfo responseMedInfo in sortedRefills)
                    {
                        var medicationInfo = responseMedInfo.GetMedicationInfo();
                        Models.Medication.MedicationInformation medInstanceToUse = medicationInfo.GetRealmInstance();

                        // if there is no instance, create one, to be shared with the model later
                        if (medInstanceToUse != null)
                        {
                            RealmManager.Write(() =>
                            {
                                // Update the names on the cached meds
                                medInstanceToUse.PioneerPersonID = medicationInfo.PioneerPersonID;
                                medInstanceToUse.PrescribedItemName = medicationInfo.PrescribedItemName;
                                medInstanceToUse.DispensedItemName = medicationInfo.DispensedItemName;
                            });
                        }
                        else // Add new cache MedicationInformation for this Medication to the patient
                        {
                            RealmManager.Write(() =>
                            {
                                var pat = Patient.GetPatient(responseMedInfo.PatientPersonID, responseMedInfo.DataExchangeIdentifier);
                                pat?.AddMedication(medicationInfo);
                                medInstanceToUse = medicationInfo;
                            });
                        }

                        if (responseMedInfo.PatientStatus == RefillPrescriptionInfo.PatientRxActiveStatusType.Active)
                        {
                            var medicationListViewSource = new MedicationListViewSource(
                                medicationInfo,
                                true,
                                false,
                                responseMedInfo.CanRequestRefill,
                                responseMedInfo.UnAvailableMessage,
                                responseMedInfo.RefillRequestStatus,
                                responseMedInfo.IsSystemActive,
                                responseMedInfo.PatientStatus == RefillPrescriptionInfo.PatientRxActiveStatusType.Active,
                                false,
                                (UserPatientList.Count > 1)
                                );

                            activeMeds.Add(medicationListViewSource);

                            foreach (var item in preSelectedItems)
                            {
                                if (medicationInfo.RxID == item.MedInformation.RxID)
                                {
                                    medicationListViewSource.IsSelectedForRefill = item.IsSelectedForRefill;
                                }
                            }
                        }
                        else
                        {
                            var inactiveMedicationListViewSource = new MedicationListViewSource(
                                medicationInfo,
                                true,
                                false,
                                responseMedInfo.CanRequestRefill,
                                responseMedInfo.UnAvailableMessage,
                                responseMedInfo.RefillRequestStatus,
                                responseMedInfo.IsSystemActive,
                                responseMedInfo.PatientStatus == RefillPrescriptionInfo.PatientRxActiveStatusType.Active,
                                medicationInfo.Discontinued,
                                (UserPatientList.Count > 1)
                                );

                            inactiveMeds.Add(inactiveMedicationListViewSource);
                        }
                    }
                }
                else
                {
                    await DisplayAlert(AppResources.Error, AppResources.RefillMedicationSelectionPage_NoMedicationsReturned, AppResources.StandardButtons_Ok);
                    await Navigation.PopAsync();
                    await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                    return;
                }

                var activeMedsLineItem = new MedicationListViewSourceGrouping(AppResources.RefillMedicationSelectionPage_ActiveTitle, activeMeds);
                var inactiveMedsLineItem = new MedicationListViewSourceGrouping(AppResources.RefillMedicationSelectionPage_InactiveTitle, inactiveMeds);

                if (activeMedsLineItem.Count > 0)
                {
                    groups.Add(activeMedsLineItem);
                }
                if (inactiveMedsLineItem.Count > 0)
                {
                    groups.Add(inactiveMedsLineItem);
                }

                RefillMedicationCollectionView.ItemsSource = groups;
                LastRanPatientRefillOn = DateTime.Now;
            }

            await Task.Delay(10); // For some reason the ShowLoading screen will trigger 2 Dismissals and throw us way off. Adding delay seems to fix it
            await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
        }

        /// <summary>
        /// Returns the list of selected medications for refill at the current time
        /// </summary>
        /// <returns>List of RefillPrescriptionInfo that are selected</returns>
        public List<RefillPrescriptionInfo> GetSelectedMeds()
        {
            var selectedRefillsList = new List<RefillPrescriptionInfo>();

            foreach (var item in GetSelectedListViewItems())
            {
                // Change ListView Data Back to RefillPrescriptionInfo Data and Add to List for Presenter
                RefillPrescriptionInfo selectedRefillPrescriptionInfo = RefillPrescriptionInfoList.Where(refill => refill.RxID == item.MedInformation.RxID).First();
                selectedRefillsList.Add(selectedRefillPrescriptionInfo);
            }

            return selectedRefillsList;
        }

        /// <summary>
        /// Helper method to return a list of  Currently Selected Items in the ListView
        /// </summary>
        /// <returns>A list containing all currently selected Medications</returns>
        private List<MedicationListViewSource> GetSelectedListViewItems()
        {
            if (RefillMedicationCollectionView?.ItemsSource == null)
            {
                return new List<MedicationListViewSource>();
            }

            List<MedicationListViewSourceGrouping> itemsSource = RefillMedicationCollectionView?.ItemsSource.Cast<MedicationListViewSourceGrouping>().ToList();
            List<MedicationListViewSource> selectedMeds = new List<MedicationListViewSource>();

            for (int i = 0; i < itemsSource.Count; i++)
            {
                foreach (var medListViewSource in itemsSource[i])
                {
                    if (medListViewSource.IsSelectedForRefill)
                    {
                        selectedMeds.Add(medListViewSource);
                    }
                }
            }

            return selectedMeds;
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Handles the delegated action of displaying a view cell being pressed (triggering the onToggled method).
        /// This method verifies the medication is active and system active (ie: can be refilled by the user) and toggles the selection state. But the setter method on the medListViewSource, which is what the user clicked.
        /// </summary>
        /// <param name="sender">The object that sent the methods request</param>
        /// <param name="args">So we can get the underlying object and assign it</param>
        private async void ViewCellTapped(object sender, EventArgs args)
        {
            MedicationListViewSource viewSource = (MedicationListViewSource)((TappedEventArgs)args).Parameter;
            if (viewSource.IsActive && viewSource.IsSystemActive && viewSource.CanRequestRefill)
            {
                viewSource.IsSelectedForRefill = !viewSource.IsSelectedForRefill;
            }
            else
            {
                if (!viewSource.IsSystemActive)
                {
                    // InactiveMedication_More_Info
                    string pioneerPersonID = viewSource.MedInformation.PioneerPersonID;
                    string dataExchangeIdentifier = UserLocation.DataExchangeIdentifier;
                    string returnToCustomer = AppResources.InactiveMedication_NorveNexMessage_1 + viewSource.MedicationItemName + AppResources.InactiveMedication_NorveNexMessage_2;
                    var infoDismiss = await DependencyService.Get<ICustomAlert>().ShowCustomAlert(AppResources.InactiveMedication, AppResources.InactiveMedication_Explanation, AppResources.Dismiss, AppResources.MoreInfo, AppResources.Message_My_Pharmacist);
                    switch (infoDismiss)
                    {
                        case CustomAlert.Dismiss:
                            break;
                        case CustomAlert.MoreInfo:
                            if (!await App.Current.MainPage.DisplayAlert(AppResources.MoreInfo, viewSource.UnAvailableMessage, AppResources.Dismiss, AppResources.Message_My_Pharmacist))
                            {
                                await App.Current.MainPage.Navigation.PushAsync(new MessagingScreen(pioneerPersonID, dataExchangeIdentifier, returnToCustomer, true));
                            }
                            break;
                        case CustomAlert.MessageMyPharmacist:
                            await App.Current.MainPage.Navigation.PushAsync(new MessagingScreen(pioneerPersonID, dataExchangeIdentifier, returnToCustomer, true));
                            break;
                    }
                }
                else
                {
                    string messageToShow = viewSource.CanRequestRefill ? AppResources.RefillMedicationSelectionPage_InactiveMedicationSelected : viewSource.UnAvailableMessage;
                    await DisplayAlert(AppResources.Unable_to_refill, messageToShow, AppResources.StandardButtons_Ok);
                    Log.Information("REFILL : User tried to select a Medication that cannot be refilled. Details: {@Details}", new { DEI = UserLocation?.DataExchangeIdentifier ?? "DEI was null", UnavailableMessage = viewSource.UnAvailableMessage ?? "Unavailable Message was null" });
                }
            }
            UpdateRefillCount();
        }

        /// <summary>
        /// Creates Active and Inactive group Headings if Query Features are included for them.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="args">These come in handy in getting the Text to determine if it is Active or Not.</param>
        private void GroupQuestionmarkInfoTapGesture(object sender, EventArgs args)
        {

            MedicationListViewSourceGrouping sourceGrouping = (MedicationListViewSourceGrouping)((TappedEventArgs)args).Parameter;

            // Check if the tap event came from the "Active Medications" header and display the corresponding alert.
            if (sourceGrouping.Heading == AppResources.RefillMedicationSelectionPage_ActiveTitle)
            {
                ButtonUtilities.ClickActionWithDelay((VisualElement)sender, milliseconds: 425, async () =>
                {
                    await Navigation.PushModalAsync(new MedicationActivityStatus(AppResources.MedicationActivityStatus_ActiveMedications, AppResources.MedicationActivityStatus_ActiveMedicationsContentText));
                }, false);
            }
            // Check if the tap event came from the "Inactive Medications" header and display the corresponding alert.
            else if (sourceGrouping.Heading == AppResources.RefillMedicationSelectionPage_InactiveTitle)
            {
                ButtonUtilities.ClickActionWithDelay((VisualElement)sender, milliseconds: 425, async () =>
                {
                    await Navigation.PushModalAsync(new MedicationActivityStatus(AppResources.MedicationActivityStatus_InactiveMedications, AppResources.MedicationActivityStatus_InactiveMedicationsContentText));
                }, false);
            }
            Log.Information("REFILL : User needed more info on Group Headings. Details: {@Details}", new { DEI = UserLocation?.DataExchangeIdentifier ?? "DEI was null", Heading = sourceGrouping.Heading ?? "Heading was null" });
        }

        /// <summary>
        /// Opens the details of the medication whose Learn More was tapped.
        /// </summary>
        private async void LaunchMedDetails(object sender, EventArgs args)
        {
            var source = ((args as TappedEventArgs)?.Parameter ?? (sender as EVVORIORoundedButton)?.CommandParameter) as MedicationListViewSource;
            if (source?.MedInformation != null)
            {
                await Navigation.PushAsync(new MedicationDetailsPage(source.MedInformation, false, true));
            }
        }

         private void ActivityButtonClicked(object sender, EventArgs args)
        {
            MedicationListViewSource source = (MedicationListViewSource)((TappedEventArgs)args).Parameter;
            ToggleMedicationStatus(source);
        }

        /// <summary>
        /// Handles the delegated action of the activity swap button being clicked, which is an indicator to edit the medication.
        /// This method toggles the groupings/medicationListViewSources Medication Information status.
        /// </summary>
        /// <param name="medicationListViewSource">The source so we know what has been toggled.</param>
        private void ToggleMedicationStatus(MedicationListViewSource medicationListViewSource, bool returningMedsToOriginalPosition = false)
        {
            var refresh = false;
            List<MedicationListViewSourceGrouping> itemsSource = RefillMedicationCollectionView?.ItemsSource?.Cast<MedicationListViewSourceGrouping>().ToList();

            if (itemsSource != null)
            {
                if (medicationListViewSource.IsActive)
                {
                    TrackNewActive.Remove(medicationListViewSource);
                    if (!returningMedsToOriginalPosition)
                    {
                        TrackNewInactive.Add(medicationListViewSource);
                    }
                    // Remove the prescription entry from the Active group
                    if (itemsSource.Count >= 1 && itemsSource[0].Heading == AppResources.RefillMedicationSelectionPage_ActiveTitle)
                    {
                        RemoveItemFromSourceGroup(itemsSource[0], medicationListViewSource, ref refresh, ref itemsSource);
                    }

                    // Toggle the Active indicator on the prescription entry and deselect it
                    medicationListViewSource.IsActive = false;
                    medicationListViewSource.IsSelectedForRefill = false;

                    // The inactive group is 2nd in the list
                    if (itemsSource.Count > 1 && itemsSource[1].Heading == AppResources.RefillMedicationSelectionPage_InactiveTitle)
                    {
                        // Add prescription entry to the sorted position of the Inactive group
                        SortAndInsertItem(itemsSource[1], medicationListViewSource);
                    }
                    else if (itemsSource.Count == 1 && itemsSource[0].Heading == AppResources.RefillMedicationSelectionPage_InactiveTitle)
                    {
                        // Add prescription entry to the sorted position of the Inactive group
                        SortAndInsertItem(itemsSource[0], medicationListViewSource);
                    }
                    // NOTE: The active group has been removed
                    else if ((itemsSource.Count == 1 && itemsSource[0].Heading == AppResources.RefillMedicationSelectionPage_ActiveTitle) || itemsSource.Count == 0)
                    {
                        // Create new Inactive group with single prescription entry
                        var inactive = new ObservableCollection<MedicationListViewSource> { medicationListViewSource };
                        itemsSource.Add(new MedicationListViewSourceGrouping(AppResources.RefillMedicationSelectionPage_InactiveTitle, inactive));
                        refresh = true;
                    }
                    Log.Information("REFILL : User Updated One of their Medications. Details: {@Details}", new { DEI = UserLocation?.DataExchangeIdentifier ?? "DEI was null", CurrentTab = "Inactive" });
                }
                else
                {
                    TrackNewInactive.Remove(medicationListViewSource);
                    if (!returningMedsToOriginalPosition)
                    {
                        TrackNewActive.Add(medicationListViewSource);
                    }
                    // Remove the prescription entry from the Inactive group
                    if (itemsSource.Count > 1 && itemsSource[1].Heading == AppResources.RefillMedicationSelectionPage_InactiveTitle)
                    {
                        // Remove prescription entry from the Inactive group
                        RemoveItemFromSourceGroup(itemsSource[1], medicationListViewSource, ref refresh, ref itemsSource);
                    }
                    else if (itemsSource.Count == 1 && itemsSource[0].Heading == AppResources.RefillMedicationSelectionPage_InactiveTitle)
                    {
                        // Remove prescription entry from the Inactive group
                        RemoveItemFromSourceGroup(itemsSource[0], medicationListViewSource, ref refresh, ref itemsSource);
                    }

                    // Toggle the Active indicator
                    medicationListViewSource.IsActive = true;

                    // The active group is 1st in the list
                    if (itemsSource.Count >= 1 && itemsSource[0].Heading == AppResources.RefillMedicationSelectionPage_ActiveTitle)
                    {
                        // Add prescription entry to the sorted position of the Active group.
                        SortAndInsertItem(itemsSource[0], medicationListViewSource);
                    }
                    // NOTE: Both active and inactive groups have been removed
                    else
                    {
                        // Create new Active group with single prescription entry
                        var inactive = new ObservableCollection<MedicationListViewSource> { medicationListViewSource };
                        itemsSource.Insert(0, new MedicationListViewSourceGrouping(AppResources.RefillMedicationSelectionPage_ActiveTitle, inactive));
                        refresh = true;
                    }
                    Log.Information("REFILL : User Updated One of their Medications. Details: {@Details}", new { DEI = UserLocation?.DataExchangeIdentifier ?? "DEI was null", CurrentTab = "Active" });
                }
                if (refresh)
                {
                    // Reset the items source so the list refreshes
                    RefillMedicationCollectionView.ItemsSource = itemsSource;
                }
            }

            // Keep clear and accurate track of the current refill count
            UpdateRefillCount();
        }

        /// <summary>
        /// Toggles the Edit/Done state of the view and toggles the medication status of the items the user has currently set.
        /// </summary>
        /// <returns>Void - Async Task</returns>
        private async Task EditButtonClickedAsync()
        {
            if (ToolbarItems != null && ToolbarItems.Count > 0 && ToolbarItems[0].Text == AppResources.Edit)
            {
                ToolbarItems[0].Text = AppResources.Done;
                ContinueRefillButton.IsVisible = false;
            }
            else if (ToolbarItems != null && ToolbarItems.Count > 0 && ToolbarItems[0].Text == AppResources.Done)
            {
                ToolbarItems[0].Text = AppResources.Edit;
                await RunMedStatusUpdate();
                ContinueRefillButton.IsVisible = true;
            }
            FlipActivityButtons();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Method to insert a single MedicationListViewSource in order in a MedicationListViewSourceGrouping
        /// </summary>
        /// <param name="viewSource">The group to sort.</param>
        /// <param name="item">The item to add to the group.</param>
        /// <returns>None.</returns>
        private void SortAndInsertItem(MedicationListViewSourceGrouping viewSource, MedicationListViewSource item)
        {
            // These use LastName/FirstName since PersonID is a string GUID and does not sort meaningfully
            var sortedItems = new List<MedicationListViewSource>(viewSource)
                                            {
                                                   item
                                            }
                                                .OrderBy(refill => Patient.GetPatient(refill.MedInformation.PioneerPersonID, UserLocation.DataExchangeIdentifier)?.LastName)
                                                .ThenBy(refill => Patient.GetPatient(refill.MedInformation.PioneerPersonID, UserLocation.DataExchangeIdentifier)?.FirstName)
                                                .ThenBy(refill => refill.MedInformation.RefillRequestSortOrder);
            viewSource.Insert(EnumerableExtensions.IndexOf(sortedItems, item), item);
        }

        /// <summary>
        /// Removes a single MedicationListViewSource from a MedicationListViewSourceGrouping, if the group remaining is 1. The group is then removed.
        /// </summary>
        /// <param name="group">The collection containing the MedicationListViewSources.</param>
        /// <param name="item">The MedicationListViewSource to remove.</param>
        /// <param name="refresh">To indicate the state of the ListView has changed.</param>
        /// <param name="itemsSource">The collection containing the MedicationListViewSourceGroup.</param>
        private void RemoveItemFromSourceGroup(MedicationListViewSourceGrouping group, MedicationListViewSource item, ref bool refresh, ref List<MedicationListViewSourceGrouping> itemsSource)
        {
            if (group.Count == 1)
            {
                // Remove the item AND the group header if the list will be empty (we want to hide empty headers)
                group.Remove(item);
                HideHeader(group, ref itemsSource);
                refresh = true;
            }
            else if (group.Count > 1)
            {
                // If more than one item is in the group, only remove the item
                group.Remove(item);
            }
        }

        /// <summary>
        /// Removes a group from a collection of groups.
        /// </summary>
        /// <param name="group">The group to remove.</param>
        /// <param name="itemsSource">The group, and corresponding heading, removed.</param>
        private void HideHeader(MedicationListViewSourceGrouping group, ref List<MedicationListViewSourceGrouping> itemsSource)
        {
            // Since the group header is the MedicationListViewSourceGrouping itself, remove the entire grouping
            itemsSource.Remove(group);
        }

        /// <summary>
        /// Helper method to Swap the View Cell Buttons of the CV List Items from Health Feed to Active/Inactive Buttons.
        /// Only called when the user clicks Edit.
        /// </summary>
        private void FlipActivityButtons()
        {
            if (RefillMedicationCollectionView?.ItemsSource != null)
            {
                List<MedicationListViewSourceGrouping> itemsSource = RefillMedicationCollectionView?.ItemsSource.Cast<MedicationListViewSourceGrouping>().ToList();
                // Iterate through the groupings of the ItemsSource
                for (int i = 0; i < itemsSource.Count; i++)
                {
                    // Access each list of MedicationListViewSources in each grouping and toggle the edit state.
                    foreach (var prescriptionEntry in itemsSource[i])
                    {
                        prescriptionEntry.IsEditing = !prescriptionEntry.IsEditing;
                    }
                }
            }

        }

        /// <summary>
        /// Tracks the current refill count, and updates the Text on the refill count appropriately.
        /// </summary>
        private void UpdateRefillCount()
        {
            // If the user has selected more than one medication for refill show the count
            if (GetSelectedListViewItems()?.Count > 1)
            {
                // Set plural text and replace text if needed
                ContinueRefillButton.TitleText = AppResources.RefillMedicationSelectionPage_ButtonPluralText.Replace("#COUNT#", GetSelectedListViewItems().Count().ToString());
            }
            // Otherwise, just show the singular text
            else
            {
                // Set singular text
                ContinueRefillButton.TitleText = AppResources.RefillMedicationSelectionPage_ButtonText;
            }
        }
        #endregion

        #region Service Request Logic
        private async void ContinueButton_Clicked(object sender, EventArgs e)
        {
            if (GetSelectedListViewItems().Count == 0)
            {
                await App.Current.MainPage.DisplayAlert(AppResources.MedicationRefill_NoneSelected, AppResources.MedicationRefill_NoneSelected_Desc, AppResources.Okay);
                return;
            }

            var meds = GetSelectedMeds();
            PassedActionTask(meds);
        }

        private async Task RunMedStatusUpdate()
        {
            if (TrackNewActive.Count > 0)
            {
                await RunStatusCall(true, TrackNewActive);
            }
            if (TrackNewInactive.Count > 0)
            {
                await RunStatusCall(false, TrackNewInactive);
            }
        }

        /// <summary>
        /// Saves the new status of the moved medications; if the pharmacy refuses, tells the user and moves them back.
        /// </summary>
        /// <param name="active">Whether the medications were moved to Active</param>
        /// <param name="medications">The tracked medications, emptied once saved or returned</param>
        /// <returns>Void - Async Task</returns>
        private async Task RunStatusCall(bool active, List<MedicationListViewSource> medications)
        {
            await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(AppResources.LoadingMessage_UpdatingMedicationStatuses);
            var response = await UpdateRefillMedStatusRequest.SendUpdateRefillMedStatusRequest(UserLocation?.DataExchangeIdentifier, active, medications.Select(m => m.MedInformation.RxID).ToList());
            await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

            if (response.IsError)
            {
                string medNames = string.Join(", ", medications.Select(m => m.MedicationItemName).Where(name => !string.IsNullOrWhiteSpace(name)));
                await DisplayAlert(AppResources.Error, AppResources.RefillMedicationSelectionPage_StatusErrorPretext + (string.IsNullOrEmpty(medNames) ? AppResources.RefillMedicationSelectionPage_StatusErrorDefaultMedName : medNames), AppResources.StandardButtons_Ok);
                Log.Error(new Exception("REFILL : Update Medication Status Call Failed"), "REFILL : Update Medication Status Call Failed, {@Details}", new
                {
                    DEI = UserLocation?.DataExchangeIdentifier ?? "DEI was null",
                    Active = active.ToString(),
                    ErrorMessage = response.ErrorMessage ?? "Error Message was null",
                });

                foreach (var medication in medications.ToList())
                {
                    ToggleMedicationStatus(medication, true);
                }
            }

            medications.Clear();
        }
        #endregion
    }
}
