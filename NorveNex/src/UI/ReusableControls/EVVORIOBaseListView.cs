/*
 * A ListView that, on Android only, passes itself to ButtonUtilities.ClickActionWithDelay with a
 * 425 ms delay after each item tap; on other platforms taps pass through unchanged.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorveNex.UI.Utilities;

namespace NorveNex.UI.ReusableControls
{
	public class EVVORIOBaseListView : Xamarin.Forms.ListView
	{
		public EVVORIOBaseListView()
		{
			ItemTapped += (sender, args) =>
			{
                if (Device.RuntimePlatform == Device.Android)
                {
                    int buttonDelayDuration = 425;
                    ButtonUtilities.ClickActionWithDelay((EVVORIOBaseListView)sender, buttonDelayDuration);
                }
			};
		}
		public bool IsClicked { get; set; }
	}
}
