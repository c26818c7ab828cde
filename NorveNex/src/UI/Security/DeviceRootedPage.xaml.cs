/*
 * Loads the page's compiled XAML: two stacked images above a centred, localised rooted-device
 * message.
 */
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Security
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class DeviceRootedPage : EVVORIOThemedContentPage
    {
		public DeviceRootedPage()
		{
			InitializeComponent();
		}
	}
}
