/*
 * A Button that, on Android only, passes itself to ButtonUtilities.ClickActionWithDelay with a 425
 * ms delay after each click, and also carries Alignment and HasCornerRadius settings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorveNex.UI.Utilities;

namespace NorveNex.UI.ReusableControls
{
	public class EVVORIOButton : Xamarin.Forms.Button
	{
		public EVVORIOButton()
		{
			Clicked += (sender, args) =>
			{
                if (Device.RuntimePlatform == Device.Android)
				{
					int buttonDelayDuration = 425;
					ButtonUtilities.ClickActionWithDelay((EVVORIOButton) sender, buttonDelayDuration);
				}
			};
		}
		public string Alignment { get; set; }
		public bool HasCornerRadius { get; set; }
		public bool IsClicked { get; set; }
	}
}
