/*
 * Turns a text entry into a date or time field. Typing and the soft keyboard are switched off, and
 * a tap or gaining focus opens an Android date dialog or a time dialog, chosen by the element's
 * DatePickerMode. The chosen value is written back into the entry's text, and the dialogs also
 * read their starting value from that text. So the text format is shared state: dates are M/d/yyyy
 * and times are h:mm AM/PM. Focus is cleared after each opening so that the next focus opens the
 * dialog again.
 */
using System;
using System.Globalization;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using NorveNex.Droid;
using NorveNex.Droid.Renderers;
using NorveNex.UI.ReusableControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(EVVORIOEntry), typeof(EVVORIOEntryRenderer))]
namespace NorveNex.Droid.Renderers
{
    internal class DatePickerTextfieldRenderer : EVVORIOEntryRenderer
    {
        public DatePickerTextfieldRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // InputType Null and ShowSoftInputOnFocus false keep the keyboard closed, so the
                // text changes only through the dialogs.
                Control.InputType = Android.Text.InputTypes.Null;
                Control.ShowSoftInputOnFocus = false;
                // The handlers are removed before they are added, so each stays subscribed once
                // when OnElementChanged runs again for the same control.
                Control.FocusChange -= Control_FocusChange;
                Control.Click -= Control_Click;
                Control.FocusChange += Control_FocusChange;
                Control.Click += Control_Click;
                // A transparent drawable replaces the entry's default background.
                var gd = new GradientDrawable();
                gd.SetColor(Android.Graphics.Color.Transparent.ToArgb());
                Control.SetBackground(gd);
            }
        }

        private void Control_Click(object sender, EventArgs e)
        {
            if ((Element as EVVORIODatePickerEntry).DatePickerMode == EVVORIODatePickerEntry.ModeEnum.Time)
            {
                ShowTimePicker();
            }
            else
            {
                ShowDatePicker();
            }
        }

        private void Control_FocusChange(object sender, FocusChangeEventArgs e)
        {
            // Only gaining focus opens a dialog; focus is then dropped so that a later focus
            // raises this event again.
            if (e.HasFocus)
            {
                if ((Element as EVVORIODatePickerEntry).DatePickerMode == EVVORIODatePickerEntry.ModeEnum.Time)
                {
                    ShowTimePicker();
                }
                else
                {
                    ShowDatePicker();
                }
                Control.ClearFocus();
            }
        }

        private void ShowDatePicker()
        {
            if (Control.Context != null)
            {
                var datePickerDialog = new Android.App.DatePickerDialog(Control.Context);

                // The exact M/d/yyyy parse reads what OnDateChange writes, and the
                // culture-dependent TryParse is tried only when that fails. Empty or unparsable
                // text falls through to the defaults below.
                if (Control.Text != null && Control.Text != "" && (DateTime.TryParseExact(Control.Text, "M/d/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime controlDate) || DateTime.TryParse(Control.Text, out controlDate)))
                {
                    datePickerDialog.DatePicker.DateTime = controlDate;
                }
                else
                {
                    // Date-of-birth fields start 30 years before now; other fields start today.
                    if ((Element as EVVORIODatePickerEntry)?.IsDateOfBirthField ?? false)
                    {
                        datePickerDialog.DatePicker.DateTime = DateTime.Now.AddYears(-30);
                    }
                    else
                    {
                        datePickerDialog.DatePicker.DateTime = DateTime.Now;
                    }
                }

                datePickerDialog.DateSet += OnDateChange;
                datePickerDialog.SetCanceledOnTouchOutside(true);
                datePickerDialog.Window?.SetDimAmount(0.3f);

                // The minimum is applied only when it is not default(DateTime). It is taken as
                // local time and passed as Unix milliseconds, the unit DatePicker.MinDate uses.
                if ((Element as EVVORIODatePickerEntry) is { } picker1 && picker1.MinimumDate.ToLocalTime() != null && (Element as EVVORIODatePickerEntry)?.MinimumDate != default)
                {
                    datePickerDialog.DatePicker.MinDate = new DateTimeOffset((Element as EVVORIODatePickerEntry).MinimumDate.ToLocalTime()).ToUnixTimeMilliseconds();
                }
                // The maximum follows the same rule.
                if ((Element as EVVORIODatePickerEntry) is { } picker2 && picker2.MaximumDate.ToLocalTime() != null && (Element as EVVORIODatePickerEntry)?.MaximumDate != default)
                {
                    datePickerDialog.DatePicker.MaxDate = new DateTimeOffset((Element as EVVORIODatePickerEntry).MaximumDate.ToLocalTime()).ToUnixTimeMilliseconds();
                }
                datePickerDialog.Show();
            }
        }

        private void ShowTimePicker()
        {
            var timePicker = new Android.Widget.TimePicker(Control.Context);

            // Existing text is parsed by Convert.ToDateTime with the current culture, and only its
            // hour and minute are used.
            if (Control.Text != null && Control.Text != "")
            {
                timePicker.Hour = System.Convert.ToDateTime(Control.Text).Hour;
                timePicker.Minute = System.Convert.ToDateTime(Control.Text).Minute;
            }
            else
            {
                timePicker.Hour = DateTime.Now.Hour;
                timePicker.Minute = DateTime.Now.Minute;
            }

            var dialog = new Android.App.AlertDialog.Builder(Context);
            dialog.SetView(timePicker);

            dialog.SetPositiveButton("OK", (sender, e) =>
            {
                Control.ClearFocus();
                dialog.Dispose();
                timePicker.SetIs24HourView(Java.Lang.Boolean.False);
                // TimePicker.Hour runs 0–23 and is turned into a 12-hour clock: hour 0 gives 12:mm
                // AM, hour 12 gives 12:mm PM, and hour 13 with minute 5 gives 1:05 PM.
                var meridian = timePicker.Hour < 12 ? "AM" : "PM";
                var hour = timePicker.Hour > 12 ? timePicker.Hour - 12 : timePicker.Hour;
                var time = new TimeSpan((hour == 0 ? 12 : hour), timePicker.Minute, 0);
                Control.Text = time.ToString(@"h\:mm") + " " + meridian;
            });

            dialog.SetNegativeButton("Cancel", (sender, e) =>
            {
                Control.ClearFocus();
                dialog.Dispose();
            });

            // Clear empties the text, so the picker next starts at the current time.
            dialog.SetNeutralButton("Clear", (sender, e) =>
            {
                Control.Text = "";
                Control.ClearFocus();
                dialog.Dispose();
            });

            dialog.Show();
        }

        private void OnDateChange(object sender, Android.App.DatePickerDialog.DateSetEventArgs e)
        {
            // DateSetEventArgs.Month counts from 0, hence the +1. Month 0 and day 5 become "1/5/"
            // plus the year, the M/d/yyyy form that ShowDatePicker parses first.
            Control.Text = (e.Month + 1).ToString() + "/" + e.DayOfMonth.ToString() + "/" + e.Year.ToString();
        }
    }
}
