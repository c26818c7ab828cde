/*
 * A scroll view whose stackLayout is filled with button cells. They are either shaded step by step
 * from ButtonPrimaryColor1 or grouped under section title labels, with 1-high dividers between
 * rows. Both methods only append, so a second call adds more rows after the existing ones.
 */
using NorveNex.UI.UIStandards;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;

namespace NorveNex.UI.ReusableControls.ButtonList
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EVVORIOButtonList : ScrollView
	{
		const int SHADE_STEP_DOWN_INTERVAL = 5;
		public EVVORIOButtonList()
		{
			InitializeComponent();
		}

		public void DisplayButtons(EVVORIOButtonCell[] buttons)
		{
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].BackgroundColor = GetBackgroundColorForIndex(i);
			}
			// For example, with 3 buttons the rows get shades 0, 1 and 2, and the scroll
			// background gets shade 4.
			BackgroundColor = GetBackgroundColorForIndex(buttons.Length + 1);

			foreach (EVVORIOButtonCell cell in buttons)
			{
				stackLayout.Children.Add (cell);
			}
		}

		public void DisplayButtonsWithTitles(List<EVVORIOButtonCell[]> buttons, List<string> titles) {

			foreach (string title in titles) {

				stackLayout.Children.Add (new Label () {
					Text = title,
					FontFamily = DeviceInfo.Platform == DevicePlatform.iOS ? "Roboto-Bold" : "Roboto-Bold.ttf#Roboto-Bold",
					TextColor = ColorConstants.TextLightColor,
					BackgroundColor = ColorConstants.ButtonPrimaryColor4,
					HorizontalTextAlignment = TextAlignment.Start,
					VerticalTextAlignment = TextAlignment.Center,
					HeightRequest = 25,
					Margin = new Thickness (15, 0, 15, 0),
					FontSize = 12
				});

				// A title with no matching group still gets its header. IndexOf returns the first
				// match, so a repeated title shows the first group again.
				if (buttons.Count-1 >= titles.IndexOf(title)) {
					foreach (var button in buttons[titles.IndexOf(title)]) {
						// This goes through the cell's BackgroundColor setter, which also darkens
						// the cell's Grid.
						button.BackgroundColor = ColorConstants.ButtonPrimaryColor2;
						button.HeightRequest = 45;
						button.label.FontSize = 18;
						stackLayout.Children.Add (button);
						stackLayout.Children.Add (new BoxView () {
							Color = ColorConstants.ButtonPrimaryColor1,
							HeightRequest = 1,
							HorizontalOptions = LayoutOptions.Fill,
						});
					}
				}

			}
			BackgroundColor = ColorConstants.ButtonPrimaryColor4;
		}

		Color GetBackgroundColorForIndex(float position)
		{
			// Each step darkens the colour by 5%. For example, a channel of 200 at position 2
			// gives a percent of 0.9, then 180, which is hex B4.
			float percent = Math.Max(0f, (100 - SHADE_STEP_DOWN_INTERVAL * position) / 100);

			int originalR = ((int)(ColorConstants.ButtonPrimaryColor1.R * 255));
			int originalG = ((int)(ColorConstants.ButtonPrimaryColor1.G * 255));
			int originalB = ((int)(ColorConstants.ButtonPrimaryColor1.B * 255));

			int newR = (int)(originalR * percent);
			int newG = (int)(originalG * percent);
			int newB = (int)(originalB * percent);

			string redHex = newR.ToString("X");
			string greenHex = newG.ToString("X");
			string blueHex = newB.ToString("X");

			// ToString("X") drops leading zeros, so one-digit values are padded to keep two digits
			// per channel.
			if(redHex.Length == 1)
			{
				redHex = "0" + redHex;
			}
			if (greenHex.Length == 1)
			{
				greenHex = "0" + greenHex;
			}
			if (blueHex.Length == 1)
			{
				blueHex = "0" + blueHex;
			}

			return Color.FromHex("#" + redHex + greenHex + blueHex);
		}
	}
}
