/*
 * Shows a medication's written description only when the medication has no ID code to identify it
 * by: converts the bound ID code to true when it is missing or blank.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorveNex.UI.Reminders
{
    public class DescribeMedicationWhenIDCodeNotFoundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrWhiteSpace(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
