/*
 * Builds a three-part date entry from a month picker and day and year text entries, and turns them
 * into a nullable DateTime. The constructor fills the month picker with a blank placeholder at
 * index 0, then the twelve months in order, so picker index and month number line up, and the
 * DateTime setter depends on that order. Reading DateTime parses the two entries and the selected
 * month each time, and yields null unless together they form a real date.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls
{
    public partial class EVVORIOSegmentedDatePickerView : ContentView
    {
        /// <summary>
        /// Picker item pairing a month number with its display text; ToString returns only the
        /// text.
        /// </summary>
        public class MonthValue
        {
            public int? MonthNumber { get; set; }
            public string MonthName { get; set; }

            public MonthValue(int number, string name)
            {
                MonthNumber = number;
                MonthName = name;
            }

            public override string ToString()
            {
                return MonthName;
            }
        }


        public EVVORIOPicker RawMonthPicker => dobMonth.Picker;
        public EVVORIOEntry RawDayEntry => dobDay.Entry;
        public EVVORIOEntry RawYearEntry => dobYear.Entry;
        public MonthValue RawMonthValue => (MonthValue)dobMonth.SelectedItem;
        public string RawDayValue => dobDay.Entry.Text; 
        public string RawYearValue => dobYear.Entry.Text;

        public System.DateTime? DateTime
        {
            get
            {
                int day;
                bool isDayAnInteger = int.TryParse(dobDay?.Entry?.Text, out day);

                int year;
                bool isYearAnInteger = int.TryParse(dobYear?.Entry?.Text, out year);

                // Both entries must parse as integers and the month must be above zero, which
                // rules out the -1 placeholder.
                if (isDayAnInteger && isYearAnInteger && dobMonth.SelectedItem is MonthValue && (((MonthValue)dobMonth.SelectedItem)?.MonthNumber ?? -1) > 0)
                {
                    try
                    {
                        // The DateTime constructor throws for impossible dates, such as day 30 in
                        // month 2 or year 0; the empty catch turns that into a null result.
                        return new System.DateTime(year, ((MonthValue)dobMonth.SelectedItem).MonthNumber.Value, day);
                    }
                    catch { }
                }
                return null;
            }

            set
            {
                if (value != null)
                {
                    // Month n sits at index n because of the placeholder at index 0, so a March
                    // date selects index 3.
                    dobMonth.SelectedIndex = value.Value.Month;
                    dobDay.Entry.Text = value.Value.Day.ToString();
                    dobYear.Entry.Text = value.Value.Year.ToString();
                }
                else
                {
                    // Null only resets the month to the blank placeholder; the day and year text
                    // stay as they were, and the getter still returns null.
                    dobMonth.SelectedIndex = 0;
                }
            }
        }

        public void SetCustomTitle(string customTitle)
        {
            // A null, empty or whitespace title falls back to the plain month label.
            if (!string.IsNullOrWhiteSpace(customTitle))
                dobMonth.LabelText = customTitle + " - " + NorveNex.AppResources.EVVORIOSegmentedDatePickerView_MonthLabel;
            else
                dobMonth.LabelText = NorveNex.AppResources.EVVORIOSegmentedDatePickerView_MonthLabel;
        }

        public EVVORIOSegmentedDatePickerView()
        {
            InitializeComponent();

            dobMonth.ItemsSource = new List<MonthValue>
            {
                new MonthValue(-1, " "),
                new MonthValue(1, NorveNex.AppResources.Months_January),
                new MonthValue(2, NorveNex.AppResources.Months_February),
                new MonthValue(3, NorveNex.AppResources.Months_March),
                new MonthValue(4, NorveNex.AppResources.Months_April),
                new MonthValue(5, NorveNex.AppResources.Months_May),
                new MonthValue(6, NorveNex.AppResources.Months_June),
                new MonthValue(7, NorveNex.AppResources.Months_July),
                new MonthValue(8, NorveNex.AppResources.Months_August),
                new MonthValue(9, NorveNex.AppResources.Months_September),
                new MonthValue(10, NorveNex.AppResources.Months_October),
                new MonthValue(11, NorveNex.AppResources.Months_November),
                new MonthValue(12, NorveNex.AppResources.Months_December)
            };
        }
    }
}
