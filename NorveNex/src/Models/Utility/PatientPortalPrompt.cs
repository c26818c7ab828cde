/*
 * Shows a single-button alert on the given page and completes once the user dismisses it.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorveNex.Models.Utility
{
    public class PatientPortalPrompt
    {
        public static async Task Show(string title, string message, Page currentPage)
        {
            await currentPage.DisplayAlert(title, message, "Ok");
        }
    }
}
