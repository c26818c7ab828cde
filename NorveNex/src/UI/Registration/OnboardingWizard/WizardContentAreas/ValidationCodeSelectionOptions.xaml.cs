/*
 * Shows the contacts a validation code can be sent to and records which one the user picks. The
 * constructor applies layout settings and stores the email, then calls RefreshView. RefreshView
 * rebuilds the contents from a phone list: a tappable checkbox list when there is more than one
 * valid contact, a single plain label when there is one, and an alert followed by a missing-number
 * prompt when there are none. Tapping a row updates the shared selection fields (emailSelected,
 * cellNumberSelected, FormattedCell, CellGuid) and redraws every checkbox. OnSizeAllocated shows a
 * scroll hint label once per appearance when the list is taller than its row.
 */
using NorveNex.Models;
using NorveNex.Models.Device;
using NorveNex.Models.ServiceRequests.Security;
using NorveNex.Models.Utility;
using NorveNex.UI.Wizards;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Registration.OnboardingWizard.WizardContentAreas
{
    public partial class ValidationCodeSelectionOptions : WizardContentView
    {
        /// <summary>
        /// FormattedEmail must be set before RefreshView runs, because RefreshView reads it to
        /// count contacts and to build the email row.
        /// </summary>
        public ValidationCodeSelectionOptions(List<ValidationPhoneNumber> cellPhoneNumbers, string email, bool hasBackButton = true, bool hasLogoutButton = false, Action<ValidationPhoneNumber> completeAction = null)
        {
            InitializeComponent();
            // These phoneRow settings hold only for the single-contact layout, because
            // MultipleSelectionLayoutSetup resets the margin to 0 and fills horizontally.
            phoneRow.Margin = new Thickness(20, 10, 20, 10);
            phoneRow.VerticalOptions = LayoutOptions.StartAndExpand;

            VerticalOptions = LayoutOptions.StartAndExpand;
            HasBackButton = hasBackButton;
            HasLogoutButton = hasLogoutButton;
            CompleteAction = completeAction;
            FormattedEmail = email;

            // When the reported screen height is below 1334, the explanation image row collapses
            // to zero height and leaves more room for the contact rows.
            if (DeviceInformation.Instance.ScreenHeight < 1334)
            {
                imageRowDefinition.Height = 0;
            }

            RefreshView(cellPhoneNumbers);
        }

        public override bool ShowsKeyboard => false;
        /// <summary>
        /// Every tap sets these two flags to opposite values. cellNumberSelected starts true to
        /// match the first valid number, which is pre-checked in the list.
        /// </summary>
        public bool emailSelected;
        public bool cellNumberSelected = true;

        /// <summary>
        /// FormattedCell and CellGuid hold the chosen phone number and its ID. RefreshView sets
        /// them to the first valid number, and SelectedCellPhone overwrites them.
        /// </summary>
        public string FormattedEmail;
        public string FormattedCell;
        public Guid? CellGuid;

        /// <summary>
        /// These hold the checkbox images built by the multiple layout so the tap handlers can
        /// redraw all of them. RefreshView clears them before rebuilding.
        /// </summary>
        List<Image> cellImages = new List<Image>();
        List<Image> emailImages = new List<Image>();

        bool HasBackButton = true;
        bool HasLogoutButton;

        Action<ValidationPhoneNumber> CompleteAction;

        /// <summary>
        /// Looks up "&lt;name&gt;_ImageSource" and "&lt;name&gt;_ContentText" in AppResources. Each
        /// one is applied only when it is non-blank, so the values the view already has stay in
        /// place otherwise.
        /// </summary>
        public override void LoadResourceData(string resourceTypeName)
        {
            base.LoadResourceData(resourceTypeName);
            var aResourceManager = AppResources.ResourceManager;

            if (!string.IsNullOrWhiteSpace(aResourceManager.GetString(resourceTypeName + "_ImageSource")))
            {
                explanationImage.ImageSource = aResourceManager.GetString(resourceTypeName + "_ImageSource");
            }

            if (!string.IsNullOrWhiteSpace(aResourceManager.GetString(resourceTypeName + "_ContentText")))
            {
                contentText.Text = aResourceManager.GetString(resourceTypeName + "_ContentText");
            }
        }

        /// <summary>
        /// These start as placeholders, and MultipleSelectionLayoutSetup replaces both.
        /// OnSizeAllocated measures this StackLayout, so the height it reads belongs to the current
        /// checkbox list.
        /// </summary>
        ScrollView ScrollView = new ScrollView();
        StackLayout StackLayout = new StackLayout();

        /// <summary>
        /// Compares the checkbox stack's height with phoneRow's height. If the stack is 400 and the
        /// row is 250, the hint label is shown. If the stack is 200 and the row is 250, a visible
        /// label is hidden. The flag limits this to one pass per appearance.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            var pageHeight = StackLayout?.Height;
            var scrollLabelHeight = phoneRow?.Height;
            var scrollLabelChild = phoneRow?.Children?.FirstOrDefault()?.GetType();

            // In the single-contact layout the first child is a StackLayout wrapper, not the hint
            // label, so that layout returns here without changes.
            if (!scrollLabelHeight.HasValue || ScrollLabelHasBeenFormatted || scrollLabelChild != typeof(EVVORIOWizardDescriptionLabel))
            {
                return;
            }

            if (pageHeight > scrollLabelHeight)
            {
                phoneRow.Children.First().IsVisible = true;
            }
            else if (pageHeight <= scrollLabelHeight && phoneRow.Children.First().IsVisible)
            {
                phoneRow.Children.First().IsVisible = false;
            }

            ScrollLabelHasBeenFormatted = true;
        }

        /// <summary>
        /// OnDisappearing resets this flag so the hint is measured again the next time the view is
        /// laid out.
        /// </summary>
        bool ScrollLabelHasBeenFormatted = false;

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            ScrollLabelHasBeenFormatted = false;
        }

        /// <summary>
        /// Rebuilds the view from scratch for a new list. With two valid numbers and an email the
        /// count is 3, which gives the checkbox list. One valid number and no email shows that
        /// number as a label. Email alone shows the email. Nothing valid goes to HandleErrorState.
        /// </summary>
        public void RefreshView(List<ValidationPhoneNumber> cellPhoneNumbers)
        {
            cellImages.Clear();
            emailImages.Clear();
            phoneRow.Children.Clear();

            // If no entry passes ValidatePhoneAndID, FirstValidNumber returns null and both fields
            // stay null.
            FormattedCell = cellPhoneNumbers?.Count > 0 ? FirstValidNumber(cellPhoneNumbers)?.PhoneNumber : null;
            CellGuid = cellPhoneNumbers?.Count > 0 ? FirstValidNumber(cellPhoneNumbers)?.PatientPhoneID : null;

            if (NumberOfValidContacts(cellPhoneNumbers, FormattedEmail) > 1)
            {
                MultipleSelectionLayoutSetup(cellPhoneNumbers, FormattedEmail);
            }
            else if (FirstValidNumber(cellPhoneNumbers) != null)
            {
                SingleSelectionLayoutSetup(FirstValidNumber(cellPhoneNumbers).PhoneNumber);
            }
            else if (!string.IsNullOrEmpty(FormattedEmail))
            {
                SingleSelectionLayoutSetup(FormattedEmail);
            }
            else
            {
                HandleErrorState();
            }
        }

        /// <summary>
        /// Is async void, so RefreshView continues without waiting. The alert comes first, then the
        /// missing-number prompt. The prompt's callback pops the prompt page and then shows the new
        /// list.
        /// </summary>
        async void HandleErrorState()
        {
            await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.ValidationCodeSelectionPage_NoContactsError, AppResources.Okay);

            await MissingPhoneNumberPrompt.WrongPhoneNumber(async (phoneList) =>
            {
                await Application.Current.MainPage.Navigation.PopAsync();
                if (AccountManager.UserIsLoggedIn)
                {
                    await LoginUtilities.ShowMultipleNumbersPageIfNeeded(phoneList, HasBackButton, HasLogoutButton, CompleteAction);
                    return;
                }
                // When the user is not logged in, this refreshes the view already on top instead
                // of pushing a page. It does so only if the top page is a
                // ValidationCodeSelectionPage; otherwise nothing is shown.
                var topPage = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() as BaseWizardPage;
                if (topPage?.ResourceTypeName == "ValidationCodeSelectionPage")
                {
                    (topPage?.ContentView as ValidationCodeSelectionOptions)?.RefreshView(phoneList);
                }
            }, HasBackButton, HasLogoutButton);
        }

        /// <summary>
        /// It runs only when more than one contact is valid. Since an email adds at most 1, at
        /// least one number passed ValidatePhoneAndID, so cellPhoneNumbers is non-null here. The
        /// hint label is added as the first child, which OnSizeAllocated checks for. Then a row is
        /// added per number with text and an ID, then the email row, all inside the scroll view.
        /// </summary>
        void MultipleSelectionLayoutSetup(List<ValidationPhoneNumber> cellPhoneNumbers, string email)
        {
            StackLayout = new StackLayout
            {
                Padding = 0,
                Margin = new Thickness(30, 0, 30, 0),
                Spacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            ScrollView = new ScrollView
            {
                IsClippedToBounds = true,
                Content = StackLayout
            };

            phoneRow.HorizontalOptions = LayoutOptions.FillAndExpand;
            phoneRow.Margin = new Thickness(0);

            var scrollLabel = new EVVORIOWizardDescriptionLabel()
            {
                Text = AppResources.ValidationCode_Scroll_Msg,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0, 0, 5),
                BackgroundColor = Color.DarkGray,
                TextColor = Color.White,
                IsVisible = false
            };

            phoneRow.Children.Add(scrollLabel);

            foreach (var entry in cellPhoneNumbers)
            {
                if (!string.IsNullOrEmpty(entry.PhoneNumber) && entry.PatientPhoneID.HasValue)
                {

                    var cellWrapper = new StackLayout
                    {
                        Margin = new Thickness(20, 0, 20, 0),
                        Orientation = StackOrientation.Horizontal
                    };

                    var cellPhoneSelection = new Image
                    {
                        HeightRequest = 30,
                        WidthRequest = 30,
                        Source = ReferenceEquals(entry, FirstValidNumber(cellPhoneNumbers))
                        ? "ic_checked_checkbox.png"
                        : "ic_unselected_checkbox.png",
                    };

                    var descriptionLabel = new EVVORIOWizardDescriptionLabel()
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        Text = entry.PhoneNumber,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center
                    };

                    cellImages.Add(cellPhoneSelection);
                    var cellTap = new TapGestureRecognizer();
                    // Each handler captures this iteration's entry and image, so a tap selects its
                    // own row.
                    cellTap.Tapped += (s, e) => { SelectedCellPhone(entry, cellPhoneSelection); };
                    cellWrapper.GestureRecognizers.Add(cellTap);
                    cellWrapper.Children.Add(cellPhoneSelection);
                    cellWrapper.Children.Add(descriptionLabel);
                    StackLayout.Children.Add(cellWrapper);
                }
            }

            if (!string.IsNullOrEmpty(email))
            {
                var emailWrapper = new StackLayout
                {
                    Margin = new Thickness(20, 0, 20, 0),
                    Orientation = StackOrientation.Horizontal
                };

                var emailSelection = new Image
                {
                    HeightRequest = 30,
                    WidthRequest = 30,
                    Source = "ic_unselected_checkbox.png",
                };

                var descriptionLabel = new EVVORIOWizardDescriptionLabel()
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    Text = email,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };

                emailImages.Add(emailSelection);
                var emailTap = new TapGestureRecognizer();
                emailTap.Tapped += (s, e) => { SelectedEmail(emailSelection); };
                emailWrapper.GestureRecognizers.Add(emailTap);
                emailWrapper.Children.Add(emailSelection);
                emailWrapper.Children.Add(descriptionLabel);
                StackLayout.Children.Add(emailWrapper);
            }

            phoneRow.Children.Add(ScrollView);
        }

        /// <summary>
        /// Marks the email as chosen, clears every phone checkbox and checks only the tapped email
        /// image. FormattedCell and CellGuid keep their last values.
        /// </summary>
        void SelectedEmail(Image emailSelection)
        {
            emailSelected = true;
            cellNumberSelected = false;

            foreach (var cell in cellImages)
            {
                cell.Source = "ic_unselected_checkbox.png";
            }

            foreach (var image in emailImages)
            {
                image.Source = emailSelection == image ? "ic_checked_checkbox.png" : "ic_unselected_checkbox.png";
            }
        }

        /// <summary>
        /// Records the tapped number and its ID, then checks only this row's image and clears the
        /// email checkbox.
        /// </summary>
        void SelectedCellPhone(ValidationPhoneNumber entry, Image cellPhoneSelection)
        {
            cellNumberSelected = true;
            emailSelected = false;
            FormattedCell = entry.PhoneNumber;
            CellGuid = entry.PatientPhoneID;

            foreach (var cell in cellImages)
            {
                cell.Source = cell == cellPhoneSelection ? "ic_checked_checkbox.png" : "ic_unselected_checkbox.png";
            }

            foreach (var image in emailImages)
            {
                image.Source = "ic_unselected_checkbox.png";
            }
        }

        /// <summary>
        /// Shows one large label with no checkbox or tap handler, so the selection fields keep the
        /// values RefreshView set.
        /// </summary>
        void SingleSelectionLayoutSetup(string cellOrEmailAddress)
        {
            var cellWrapper = new StackLayout
            {
                Margin = new Thickness(20, 0, 20, 0),
                Orientation = StackOrientation.Horizontal
            };

            var descriptionLabel = new EVVORIOWizardDescriptionLabel()
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Text = cellOrEmailAddress
            };
            cellWrapper.Children.Add(descriptionLabel);
            phoneRow.Children.Add(cellWrapper);
        }

        /// <summary>
        /// An email counts as 1 when it is non-empty, and each number passing ValidatePhoneAndID
        /// adds 1. For example, an email plus [valid, invalid, valid] gives 3. A null list counts
        /// only the email.
        /// </summary>
        public static int NumberOfValidContacts(List<ValidationPhoneNumber> phoneNumbers, string email = null)
        {
            var count = 0;

            if (!string.IsNullOrEmpty(email))
            {
                count++;
            }

            if (phoneNumbers != null)
            {
                foreach (var phoneNumber in phoneNumbers)
                {
                    if (ValidationPhoneNumber.ValidatePhoneAndID(phoneNumber))
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Returns the first entry that passes ValidatePhoneAndID. A null list, an empty list or a
        /// list where every entry fails returns null.
        /// </summary>
        public static ValidationPhoneNumber FirstValidNumber(List<ValidationPhoneNumber> numbers)
        {
            if (numbers != null)
            {
                foreach (var phoneNumber in numbers)
                {
                    if (ValidationPhoneNumber.ValidatePhoneAndID(phoneNumber))
                    {
                        return phoneNumber;
                    }
                }
            }

            return null;
        }
    }
}
