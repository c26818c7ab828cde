/*
 * Shows one rounded button per pharmacy location; tapping a button pushes that location's info
 * page onto the main page's navigation stack.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using NorveNex.UI.ReusableControls;
using NorveNex.Models.Locations;
using NorveNex.UI.Extensions;

namespace NorveNex.UI.StandalonePharmacyInfo
{
    public partial class PharmacyInfoSelectionPage : EVVORIOThemedContentPage
    {
		public PharmacyInfoSelectionPage()
		{
			InitializeComponent();

			List<EVVORIORoundedButton> buttons = new List<EVVORIORoundedButton>();
			
			foreach (var pharmacy in LocationManager.GetAllLocations())
			{
				// Each foreach iteration gets its own pharmacy variable, so every lambda opens the
				// location it was built for.
				buttons.Add(new EVVORIORoundedButton(pharmacy.Name, async () => await App.Current.MainPage.Navigation.PushAsync(new StandalonePharmacyInfoPage(pharmacy))));
			}

			ButtonList.AddButtons(buttons);
		}


	}

}
