/*
 * Shows a list of medication rows where each tap either marks a row for refill or opens its
 * details. DisplayMedications copies the given rows into an ObservableCollection bound to
 * GenericTableListView. Taps on checkbox rows flip IsSelectedForRefill, and
 * ReturnedCheckedItemList later reads those flags back from the same ItemsSource. Other rows and
 * info icon taps push MedicationDetailsPage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.ConversationalUI;
using NorveNex.UI.ReusableControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Medication
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicationListView : EVVORIOListViewSelectionModeFixed
    {
        /// <summary>
        /// Passed to MedicationDetailsPage on both navigation paths, so set it before the user can
        /// tap.
        /// </summary>
        public bool AllowReminderCreationOnInfoPage { get; set; }
        
        public MedicationListView()
        {
            InitializeComponent();
        }

        public void DisplayMedications(List<MedicationListViewSource> PassedListViewSource)
        {
            GenericTableListView.IsGroupingEnabled = false;
            // Later additions to the passed list do not show up in this view, because the rows are
            // copied into a new collection.
            ObservableCollection<MedicationListViewSource> myObservableCollectionSource = new ObservableCollection<MedicationListViewSource>();

            for (int i = 0; i < PassedListViewSource.Count; i++)
            {
                myObservableCollectionSource.Add(PassedListViewSource[i]);
            }

            GenericTableListView.IsGroupingEnabled = false;
            GenericTableListView.ItemsSource = myObservableCollectionSource;
        }

        public List<NorveNex.Models.Medication.MedicationInformation> ReturnedCheckedItemList()
        {
            // ItemsSource is null until DisplayMedications has run, and Cast then throws, so call
            // DisplayMedications first.
            List<MedicationListViewSource> ListWithSelectedItems = GenericTableListView.ItemsSource.Cast<MedicationListViewSource>().ToList();
            List<NorveNex.Models.Medication.MedicationInformation> NewItemsToRefill = new List<NorveNex.Models.Medication.MedicationInformation>();
            for (int i = 0; i < ListWithSelectedItems.Count; i++)
            {
                // For example, three rows with only the second flagged give a one-item list
                // holding that row's MedInformation.
                if (ListWithSelectedItems[i].IsSelectedForRefill)
                {
                    NewItemsToRefill.Add(ListWithSelectedItems[i].MedInformation);
                }
            }

            return NewItemsToRefill;
        }

        async void ListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem at the end raises this event again with null, and this return
            // ends that second pass. Clearing it also lets the same row be tapped again.
            if (e.SelectedItem == null) return; //To ensure only cell is selected at a given time.

            var selectedItem = (MedicationListViewSource)e.SelectedItem;

            if (selectedItem.HasCheckbox)
            {
                if (selectedItem.IsSelectedForRefill)
                {
                    selectedItem.IsSelectedForRefill = false;
                }
                else
                {
                    selectedItem.IsSelectedForRefill = true;
                }
            }
            else if (selectedItem.MedInformation.RxID != null)
            {
                // Rows with no checkbox and a null RxID do nothing beyond clearing the selection.
                await Navigation.PushAsync(new MedicationDetailsPage(selectedItem.MedInformation, AllowReminderCreationOnInfoPage, false));
            }

            ((ListView)sender).SelectedItem = null;
        }

        async void InfoIconTapGesture(object sender, EventArgs args)
        {
            MedicationListViewSource tappedMedication;
            // Taps come from a rounded button or a tap gesture. For anything other than a button,
            // args must be TappedEventArgs or the cast throws.
            var senderButton = sender as EVVORIORoundedButton;
            if (senderButton != null)
                tappedMedication = (MedicationListViewSource)senderButton.CommandParameter;
            else
                tappedMedication = (MedicationListViewSource)((TappedEventArgs)args).Parameter;
            await Navigation.PushAsync(new MedicationDetailsPage(tappedMedication.MedInformation, AllowReminderCreationOnInfoPage, false));
        }
    }
}
