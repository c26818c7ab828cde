/*
 * Lets the user pick a pharmacy location and hands it to a callback. ChooseLocation is the only
 * way in: it fetches the locations and then reports none, calls the callback directly for a single
 * one, or pushes this page for several. The page builds one button per location and keeps a copy
 * of the list, and each time it appears it reloads only when that copy differs from a fresh fetch.
 */
using NorveNex.Models.Locations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.ReusableControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExistingLocationSelectionPage : EVVORIOThemedContentPage
	{
		public static async System.Threading.Tasks.Task ChooseLocation(INavigation navigation, Action<Location> completion,
			string instructionText = null)
		{
			var locationList = await LocationManager.GetAllLocationsAsync();
			if (locationList == null || locationList.Count == 0)
			{
				await App.Current.MainPage.DisplayAlert(AppResources.Error,
					AppResources.LocationDataNotFound, AppResources.Dismiss);
			}
			else if (locationList.Count > 1)
			{
				await navigation.PushAsync(new ExistingLocationSelectionPage(completion, instructionText));
			}
			else
			{
				completion(locationList[0]);
			}
		}
		
		private readonly Action<Location> Action;

		private readonly List<Location> PharmacyList = new List<Location>();

		private Task InitialLoad;
		
		private ExistingLocationSelectionPage(Action<Location> action,
			string instructionText = null)
		{
			InitializeComponent();

			Action = action;

			if (!String.IsNullOrEmpty(instructionText))
			{
				InstructionBox.Text = instructionText;
			}

			InitialLoad = LoadLocations();
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			try
			{
				await RefreshLocations();
			}
			catch (Exception)
			{
				await DisplayAlert(AppResources.Error, AppResources.LocationDataNotFound, AppResources.Dismiss);
			}
		}

		private async Task RefreshLocations()
		{
			// The first appearance waits for the load started by the constructor.
			var initialLoad = InitialLoad;
			if (initialLoad != null)
			{
				InitialLoad = null;
				await initialLoad;
			}

			var locationsChanged = await LocationsHaveChanged();

			if (locationsChanged)
			{
				await LoadLocations();
			}
		}

		private async Task LoadLocations()
		{
			var locations = await LocationManager.GetAllLocationsAsync();
			if (locations == null || locations.Count == 0)
			{
				await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.LocationDataNotFound, AppResources.Dismiss);
				await Navigation.PopAsync();
			}
			else
			{
				ButtonList.ClearButtons();
				var buttonList = new List<EVVORIORoundedButton>();

				foreach (var location in locations)
				{
					// Each button's lambda captures its own loop location, so a tap reports the
					// matching pharmacy.
					buttonList.Add(new EVVORIORoundedButton(location.LocationDisplayName, () => { PharmacyTapped(location); }));
				}
				ButtonList.AddButtons(buttonList);
			}

			// This snapshot is what LocationsHaveChanged compares against on later appearances.
			PharmacyList.Clear();

			if (locations != null)
			{
				PharmacyList.AddRange(locations);
			}
		}
		
		private async Task<bool> LocationsHaveChanged()
		{
			var updatedList = await LocationManager.GetAllLocationsAsync();

			if (updatedList == null)
			{
				return PharmacyList.Count != 0;
			}

			// Example: stored [A, B] and fresh [A, C] have equal counts, so the loop below finds C
			// missing and reports a change; membership uses Location's own equality.
			if (PharmacyList.Count != updatedList.Count)
			{
				return true;
			}
			
			foreach (var location in updatedList)
			{
				if (!PharmacyList.Contains(location))
				{
					return true;
				}
			}

			return false;
		}

		private void PharmacyTapped(Location location)
		{
			// The page does not pop itself; the callback decides what navigation follows.
			if (location != null)
			{
				Action(location);
			}
		}
	}
}
