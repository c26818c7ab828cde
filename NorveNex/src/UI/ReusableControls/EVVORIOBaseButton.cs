/*
 * A Button that, on Android only, passes itself to ButtonUtilities.ClickActionWithDelay with a 425
 * ms delay after each click; on other platforms clicks pass through unchanged.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorveNex.UI.Utilities;

namespace NorveNex.UI.ReusableControls
{
	public class EVVORIOBaseButton : Xamarin.Forms.Button
	{
		public EVVORIOBaseButton()
		{
			Clicked += (sender, args) =>
			{
                if (Device.RuntimePlatform == Device.Android)
                {
                    int buttonDelayDuration = 425;
                    ButtonUtilities.ClickActionWithDelay((EVVORIOBaseButton)sender, buttonDelayDuration);
                }
			};
		}
		public bool IsClicked { get; set; }
	}
}
