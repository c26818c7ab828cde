/*
 * Lets the user choose which phone number receives a validation code. RefreshView picks the
 * layout. With more than one valid contact, it fills a list the user toggles. With one valid
 * number, it shows that number in bold and selects it at once. With none, it shows an error alert.
 * The choice ends up in the public PhoneNumber, PatientPhoneId and PhoneNumberSelected fields.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NorveNex.Models;
using NorveNex.Models.Device;
using NorveNex.Models.Registration;
using NorveNex.Models.ServiceRequests.Security;
using NorveNex.Models.Utility;
using NorveNex.UI.Wizards;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Registration.WizardContentAreas
{
    public partial class ValidationCodeSelectionOptions : WizardContentView
    {
        public string PhoneNumber;
        public Guid? PatientPhoneId;
        /// <summary>
        /// True when a number is chosen, null after the user deselects a list row, and false when
        /// the single-number path found no usable number.
        /// </summary>
        public bool? PhoneNumberSelected;
        public override bool ShowsKeyboard
        {
            get
            {
                return false;
            }
        }

        public Action<bool> NumbersUpdatedAction;

        readonly ObservableCollection<ContactInfo> _contactListViewSource = new ObservableCollection<ContactInfo>();

        public ValidationCodeSelectionOptions (List<ValidationPhoneNumber> cellPhoneNumbers, Action<bool> updatedNumbers = null)
        {
            InitializeComponent ();

            VerticalOptions = LayoutOptions.StartAndExpand;
            ECALabel.Text = AppResources.ValidationCodeSelectionPage_ContentText;
            // On screens shorter than 1334 the image row is collapsed to zero height.
            if (DeviceInformation.Instance.ScreenHeight < 1334) {
                ImageRowDefinition.Height = 0;
            }
            NumbersUpdatedAction = updatedNumbers;
            RefreshView(cellPhoneNumbers);
	    }

        /// <summary>
        /// Because this is async void, nobody awaits the error alert, including the constructor
        /// that calls it. The checks run in order: list first, then a single number, then the
        /// alert.
        /// </summary>
        public async void RefreshView(List<ValidationPhoneNumber> cellPhoneNumbers)
        {
            if (OnboardingWizard.WizardContentAreas.ValidationCodeSelectionOptions.NumberOfValidContacts(cellPhoneNumbers, null) > 1)
            {
                SetUpListView(cellPhoneNumbers);
                return;
            }
            if(OnboardingWizard.WizardContentAreas.ValidationCodeSelectionOptions.FirstValidNumber(cellPhoneNumbers) != null)
            {
                SetSingleSelectionProperties(cellPhoneNumbers);
                var cellOrEmail = OnboardingWizard.WizardContentAreas.ValidationCodeSelectionOptions.FirstValidNumber(cellPhoneNumbers)?.PhoneNumber;
                SingleSelectionLayoutSetup(cellOrEmail);
                return;
            }
            await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.ValidationCodeSelectionPage_NoContactsError, AppResources.Okay);
        }

        void SetUpListView(List<ValidationPhoneNumber> cellPhoneNumbers)
        {
            // The list is unbound while the collection is rebuilt and bound again at the end.
            // Index counts only the kept entries, so it runs from 0 to n-1 in collection order;
            // ClearSelection and the scroll hint rely on that.
            ContactsListView.ItemsSource = null;
            _contactListViewSource.Clear();
            ContactsListView.IsVisible = true;
            ScrollLabel.IsVisible = true;
            short index = 0;
            foreach (var contact in cellPhoneNumbers)
            {
                // Entries with no number or no PatientPhoneID are skipped and never get an index.
                if (string.IsNullOrEmpty(contact.PhoneNumber) || !contact.PatientPhoneID.HasValue)
                {
                    continue;
                }

                var contactInfo = new ContactInfo
                {
                    Contact = contact.PhoneNumber,
                    Index = index,
                    PatientPhoneId = contact.PatientPhoneID
                };
                _contactListViewSource.Add(contactInfo);
                index++;
            }
            ContactsListView.ItemsSource = _contactListViewSource;
        }

        /// <summary>
        /// Tapping a row deselects any other selected row and toggles this one. SelectedItem is
        /// then reset to null so the same row can be tapped again. The reset fires this handler
        /// again with a null item, which the early return ignores.
        /// </summary>
        private void ContactsListView_OnItemSelected(object sender, SelectedItemChangedEventArgs e) {
            var tappedItem = (ContactInfo) e.SelectedItem;
            if (tappedItem == null) {
                return;
            }

            ClearSelection(tappedItem.Index);
            tappedItem.IsSelected = !tappedItem.IsSelected;
            SetUserSelection(tappedItem);
            ((ListView) sender).SelectedItem = null;
        }

        /// <summary>
        /// The number and id are copied even when the row is being deselected; only
        /// PhoneNumberSelected tells the two cases apart.
        /// </summary>
        void SetUserSelection(ContactInfo contactInfo)
        {
            PhoneNumber = contactInfo.Contact;
            PatientPhoneId = contactInfo.PatientPhoneId;
            if (contactInfo.IsSelected)
            {
                PhoneNumberSelected = contactInfo.IsSelected;
                return;
            }
            PhoneNumberSelected = null;
        }

        /// <summary>
        /// Hides the scroll hint once the last row scrolls into view. With four rows, it is hidden
        /// when the row with Index 3 appears.
        /// </summary>
        void ContactsListView_OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if(!ScrollLabel.IsVisible){ return; }

            int lastIndex = _contactListViewSource.Count - 1;
            if(!_contactListViewSource.Any()){ 
                ScrollLabel.IsVisible = false; 
                return;
            }
            if(((ContactInfo) e.Item).Index != lastIndex){ return; }
            ScrollLabel.IsVisible = false;
        }

        void ClearSelection(short index)
        {
            foreach(var item in _contactListViewSource)
            {
                if(item.IsSelected && item.Index != index) {item.IsSelected = false;}
            }
        }

        /// <summary>
        /// Hides the list and adds a new layout with the bold number to row 3 of OuterGrid.
        /// </summary>
        void SingleSelectionLayoutSetup(string cellOrEmailAddress)
        {
            ContactsListView.IsVisible = false;
            ScrollLabel.IsVisible = false;
            var SingleSelectionLayout = new StackLayout()
            {
                Orientation = Xamarin.Forms.StackOrientation.Vertical,
                Margin = new Thickness(20),
            };
            var NumberLabelToAdd = new EVVORIOWizardDescriptionLabel()
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = cellOrEmailAddress,
                FontAttributes = FontAttributes.Bold,
            };
            SingleSelectionLayout.Children.Add(NumberLabelToAdd);
            Grid.SetRow(SingleSelectionLayout, 3);
            OuterGrid.Children.Add(SingleSelectionLayout);
        }

        /// <summary>
        /// A blank or missing first number leaves PhoneNumber and PatientPhoneId unchanged and sets
        /// PhoneNumberSelected to false.
        /// </summary>
        void SetSingleSelectionProperties(IEnumerable<ValidationPhoneNumber> cellPhoneNumbers)
        {
            var phoneNumber = OnboardingWizard.WizardContentAreas.ValidationCodeSelectionOptions.FirstValidNumber(cellPhoneNumbers?.ToList());
            if(phoneNumber != null && phoneNumber.PhoneNumber != null && !string.IsNullOrWhiteSpace(phoneNumber.PhoneNumber))
            {
                PhoneNumberSelected = true;
                PhoneNumber = phoneNumber.PhoneNumber;
                PatientPhoneId = phoneNumber.PatientPhoneID;
                return;
            }
            PhoneNumberSelected = false;
        }
	}
}
