/*
 * Lets the user pick a later pickup date within limits taken from the location calendar in the
 * refill settings, then passes the accepted date to the caller's callback. Construction sets the
 * picker's minimum and maximum dates and parses the closed dates before any input. The next button
 * runs validation in a fixed order, showing an alert and stopping at the first failed check. A
 * keyboard height handler resizes a spacer layout so the picker stays clear of the on-screen
 * keyboard while the page is visible.
 */
using Forms9Patch;
using NorveNex.Models.Extensions;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using NorveNex.UI.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Refill
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LaterPickUpTimePage : EVVORIOThemedContentPage
    {
        /// <summary>
        /// Receives the accepted date; called only after every validation check passes.
        /// </summary>
        private readonly Action<DateTime?> NextButtonAction;
        private readonly RefillSettingsManager RefillSettingsManager;
        /// <summary>
        /// Filled once at construction from the calendar's closed-date strings and read by
        /// IsLocaitonClosedOn.
        /// </summary>
        private readonly List<DateTime> ClosedDates = new List<DateTime>();

        public LaterPickUpTimePage(RefillSettingsManager refillSettingsManager, Action<DateTime?> nextButtonAction)
        {
            InitializeComponent();

            RefillSettingsManager = refillSettingsManager;
            NextButtonAction = nextButtonAction;

            SetUpLaterPickUpCalendar();
            CheckForClosedDated();

            KeyboardService.Activate();
            // iOS grows the spacer only when the keyboard is taller than it, Android matches any
            // change in height, and otherwise a keyboard height of zero collapses the spacer.
            KeyboardService.HeightChanged += (sender, args) =>
            {
                if (IsVisible)
                {
                    var keyboardHeight = KeyboardService.Height;

                    if ((Device.RuntimePlatform == Device.iOS && keyboardHeight > keyboardAreaLayout.Height) ||
                        (Device.RuntimePlatform == Device.Android && keyboardHeight != keyboardAreaLayout.Height))
                    {
                        keyboardAreaLayout.HeightRequest = keyboardHeight;
                    }
                    else if (keyboardHeight == 0)
                    {
                        keyboardAreaLayout.HeightRequest = 0;
                    }
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focusing on appearance starts date entry right away.
            LaterPickUpTimeDatePicker.Focus();
        }

        private void LaterPickUpTimeDatePicker_Focused(object sender, EventArgs e)
        {
            PickBoxOutLine.BorderColor = ColorConstants.NavigationBarPrimaryColor;
        }

        private void LaterPickUpTimeDatePicker_Unfocused(object sender, EventArgs e)
        {
            PickBoxOutLine.BorderColor = ColorConstants.TextBlackColor;
        }

        private void CalendarImage_Clicked(object sender, EventArgs e)
        {
            // Refocusing happens only while the spacer is collapsed, so a tap while the keyboard
            // area is open does nothing.
            if (keyboardAreaLayout.Height == 0)
            {
                LaterPickUpTimeDatePicker.Focus();
            }
        }

        private void ClickNextButton(object sender, EventArgs args)
        {
            ValidateLaterPickupTime();
        }

        /// <summary>
        /// Sets the picker's bounds from the location calendar, defaulting to tomorrow and to one
        /// month from today when the strings are missing.
        /// </summary>
        private void SetUpLaterPickUpCalendar()
        {
            var nextOpenDateString = RefillSettingsManager?
                              .ConveyanceOptionsResponse?
                              .LocationCalendar?
                              .NextOpen;

            var maxDateString = RefillSettingsManager?
                                .ConveyanceOptionsResponse?
                                .LocationCalendar?
                                .MaxDate;

            if (!string.IsNullOrEmpty(nextOpenDateString))
            {
                // A next open date of today is moved one day later because validation refuses
                // today; for example, next open today gives tomorrow as the minimum, while next
                // open in three days is kept as is.
                LaterPickUpTimeDatePicker.MinimumDate = DateTime.Parse(nextOpenDateString).Date == DateTime.Today.Date
                                                      ? DateTime.Parse(nextOpenDateString).AddDays(1)
                                                      : DateTime.Parse(nextOpenDateString);
            }
            else
            {
                LaterPickUpTimeDatePicker.MinimumDate = DateTime.Today.AddDays(1);
            }

            if (!string.IsNullOrEmpty(maxDateString))
            {
                LaterPickUpTimeDatePicker.MaximumDate = DateTime.Parse(maxDateString);
            }
            else
            {
                LaterPickUpTimeDatePicker.MaximumDate = DateTime.Today.AddMonths(1);
            }
        }

        /// <summary>
        /// Checks run in order: missing or unparsable text, today, before the minimum, after the
        /// maximum, then closed days; the first failure shows its alert and the callback is
        /// skipped.
        /// </summary>
        private void ValidateLaterPickupTime()
        {
            if (string.IsNullOrEmpty(LaterPickUpTimeDatePicker?.Text) || !DateTime.TryParse(LaterPickUpTimeDatePicker?.Text, out var selectedLaterPickUpTime))
            {
                ContentPageUtilities.GetCurrentContentPage()
                               .DisplayAlert(AppResources.Error, AppResources.LaterPickUpTime_Null_ErrorMessage, AppResources.Okay);
            }
            else if (DateTime.Today.Date == selectedLaterPickUpTime.Date)
            {
                ContentPageUtilities.GetCurrentContentPage()
                               .DisplayAlert(AppResources.Error, AppResources.LaterPickUpTime_Today_ErrorMessage, AppResources.Okay);
            }
            else if (selectedLaterPickUpTime.Date < LaterPickUpTimeDatePicker.MinimumDate.Date)
            {
                // The limit is appended in month, day, year form, followed by a period.
                ContentPageUtilities.GetCurrentContentPage()
                                .DisplayAlert(AppResources.Error, AppResources.LaterPickUpTime_Min_ErrorMessage + LaterPickUpTimeDatePicker.MinimumDate.ToString("MMMM dd, yyyy") + ".",
                                AppResources.Okay);
            }
            else if (selectedLaterPickUpTime.Date > LaterPickUpTimeDatePicker.MaximumDate.Date)
            {
                ContentPageUtilities.GetCurrentContentPage()
                                .DisplayAlert(AppResources.Error, AppResources.LaterPickUpTime_Max_ErrorMessage + LaterPickUpTimeDatePicker.MaximumDate.ToString("MMMM dd, yyyy") + ".",
                                AppResources.Okay);
            }
            else if (ClosedDates.Count > 0 && IsLocaitonClosedOn(selectedLaterPickUpTime))
            {
                // Falls back to a default pharmacy name when the location name is missing.
                var pharmacyName = string.IsNullOrEmpty(RefillSettingsManager?.ConveyanceOptionsResponse?.Location?.Name) ? AppResources.LaterPickUpTime_DefaultPharmacyName : RefillSettingsManager.ConveyanceOptionsResponse.Location.Name;
                ContentPageUtilities.GetCurrentContentPage()
                               .DisplayAlert(AppResources.Error, pharmacyName + AppResources.LaterPickUpTime_Closed_ErrorMessage, AppResources.Okay);
            }
            else
            {
                NextButtonAction.Invoke(selectedLaterPickUpTime);
            }
        }

        /// <summary>
        /// Parses each non-empty closed-date string with the invariant culture, adjusting to
        /// universal time; empty entries are skipped and a missing list adds nothing.
        /// </summary>
        private void CheckForClosedDated()
        {
            foreach (var closedDate in RefillSettingsManager?.ConveyanceOptionsResponse?.LocationCalendar?.Closed ?? Enumerable.Empty<string>())
            {
                if (!string.IsNullOrEmpty(closedDate))
                {
                    ClosedDates.Add(DateTime.Parse(closedDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal));
                }
            }
        }

        /// <summary>
        /// Compares calendar dates only, so any time part on either side is ignored.
        /// </summary>
        private bool IsLocaitonClosedOn(DateTime laterPickUpDateTime)
        {
            foreach (var date in ClosedDates)
            {
                if (date.Date == laterPickUpDateTime.Date)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
