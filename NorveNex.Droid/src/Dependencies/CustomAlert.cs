using System.Linq;
using System.Threading.Tasks;
using NorveNex.DependencyServices;
using Xamarin.Forms;

namespace NorveNex.Droid.Dependencies
{
    /// <summary>An alert with three buttons, shown as a sheet of choices over the current page; the answer is the button's index (closing it counts as the first).</summary>
    public class CustomAlert : ICustomAlert
    {
        public async Task<int> ShowCustomAlert(string title, string message, string btn1, string btn2, string btn3)
        {
            var buttons = new[] { btn1, btn2, btn3 };
            var heading = string.IsNullOrEmpty(message) ? title : title + "\n" + message;
            var page = Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Application.Current.MainPage;
            var choice = await page.DisplayActionSheet(heading, null, null, buttons);
            return choice == null ? 0 : System.Array.IndexOf(buttons, choice);
        }
    }
}
