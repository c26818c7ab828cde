/*
 * Dials a number through the platform's tel: handler, adding an extension after a comma pause when
 * it applies, and shows an error alert on the current page if the number can't be formatted or the
 * device can't call.
 */
using System;
using System.Threading.Tasks;
using NorveNex.Models.Extensions;
using NorveNex.UI.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorveNex.Models.Utility
{
    public static class PhoneNumberUtilities
    {
        public static async Task CallPhoneNumber(string number, string extension = null)
        {
            string phoneNumberString = number.ToURIFormattedPhoneNumber();

            // A null result means the number couldn't be put in URI form, so no call is attempted.
            if (phoneNumberString is null)
            {
                ContentPageUtilities.GetCurrentContentPage().DisplayAlert(AppResources.Error, AppResources.Errors_InvalidPhoneNumber, AppResources.Okay);
                return;
            }

            Uri phoneUri;

            // The extension is added only when it is numeric and the number has no extension of
            // its own; otherwise it is dropped.
            if (!string.IsNullOrEmpty(extension) && extension.IsNumeric() && number.IsPhoneNumberWithoutExtension())
            {
                phoneUri = new Uri($"tel:{phoneNumberString},{extension}");
            }
            else
            {
                phoneUri = new Uri($"tel:{phoneNumberString}");
            }

            if (await Launcher.CanOpenAsync(phoneUri))
            {
                await Launcher.OpenAsync(phoneUri);
            }
            else
            {
                ContentPageUtilities.GetCurrentContentPage().DisplayAlert(AppResources.Error, AppResources.Errors_DeviceCannotCall, AppResources.Okay);
            }
        }
    }
}
