/*
 * Shows a stored location's details, looked up by ID in Realm. It fills the header and title,
 * builds a list of tappable rows, then geocodes the address to center the map and pin it. Each row
 * carries its own TappedAction, which the constructor's ItemTapped handler runs. The hours row
 * expands and collapses in place. If no location matches the ID, nothing is populated.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using NorveNex.DependencyServices;
using NorveNex.Models.Utility;
using NorveNex.UI.ReusableControls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Messaging.PharmaInfo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MessagingPharmacyInfoPage : EVVORIOThemedContentPage
	{
		Models.Locations.Location location;

		public MessagingPharmacyInfoPage(string quariDorLocationID)
		{
			InitializeComponent();

			infoList.ItemTapped += (s, e) =>
			{
				// Clearing the selection stops the tapped row from staying highlighted.
				infoList.SelectedItem = null;

				(e.Item as InfoItem)?.TappedAction?.Invoke();
			};

			location = RealmManager.Realm.Find<Models.Locations.Location>(quariDorLocationID);

			if (location != null)
			{
				PopulateInfo();
			}
		}

		/// <summary>
		/// The list is built before the first await, so it shows at once while geocoding runs.
		/// </summary>
		async void PopulateInfo()
		{
			header.Text = location.LocationName;
			Title = location.LocationName;

			SetupInfoList();

			// For example, "12 Main St Springfield IL USA 62701" is the form passed to the
			// geocoder.
			var address = location.Address + " " + location.City + " " + location.State + " " + "USA " + location.ZipCode;
			try
			{
				var locations = await Geocoding.GetLocationsAsync(address);
				// Only the first geocoding match is used, and a null or empty result leaves the
				// map untouched.
				var coords = locations?.FirstOrDefault();

				if (coords != null)
				{
					// The view is centered on the match with a quarter-mile radius.
					map.MoveToRegion(MapSpan.FromCenterAndRadius(
						new Position(coords.Latitude, coords.Longitude),
						Distance.FromMiles(0.25)));

					var pin = new Pin
					{
						Type = PinType.Place,
						Position = new Position(coords.Latitude, coords.Longitude),
						Label = location.LocationName,
						Address =
							location.Address + "\n" +
							location.City + ", " + location.State + " " + location.ZipCode
					};

					map.InfoPin = pin;
				}
			}
			catch (Exception e)
			{
				// Geocoding failures show an alert with the exception message appended instead of
				// ending the page.
				DisplayAlert(AppResources.Error, AppResources.Errors_CouldNotLoadLocation + e.Message, AppResources.Okay);
			}
		}

		void SetupInfoList()
		{
			var infoItems = new ObservableCollection<InfoItem>();
			var timeItems = new ObservableCollection<InfoItem>();

			foreach (var time in location.LocationHours)
			{
				timeItems.Add(new InfoItem()
				{
					Text = time.DisplayString == "" ? "Closed all day." : time.DisplayString,
					Days = time.HeaderString,
					IsTime = true
				});
			}

			var hoursItem = new InfoItem { ImageSource = "ic_clock", Text = "Location Hours", CanExpand = true };
			hoursItem.TappedAction = () =>
			{
				// The index is taken at tap time, so day rows go directly below the hours row, and
				// incrementing it keeps them in their original order.
				var idx = infoItems.IndexOf(hoursItem) + 1;

				foreach (var timeItem in timeItems)
				{
					// IsExpanded still holds the old state here, because it is flipped only after
					// the loop.
					if (hoursItem.IsExpanded)
					{
						infoItems.Remove(timeItem);
					}
					else
					{
						infoItems.Insert(idx++, timeItem);
					}
				}

				hoursItem.IsExpanded = !hoursItem.IsExpanded;
			};

			infoItems.Add(hoursItem);

			var phoneItem = new InfoItem
			{
				ImageSource = "ic_phone_blue",
				Text = location.DisplayPhoneNumber,
				TappedAction = async () => await PhoneNumberUtilities.CallPhoneNumber(location.PhoneNumber, location.PhoneExtension),
			};
			infoItems.Add(phoneItem);

			if (location.EmailAddress != null && location.EmailAddress != "")
			{
				var emailItem = new InfoItem
				{
					ImageSource = "ic_email",
					Text = location.EmailAddress,
					TappedAction = () =>
					{
						var email = location.EmailAddress.Trim();

						Launcher.OpenAsync(new Uri("mailto:" + email + "?subject=" + "Question%20from%20NorveNex%20Patient"));
					}
				};
				infoItems.Add(emailItem);
			}

			if (location.WebsiteAddress != null && location.WebsiteAddress != "")
			{
				var webItem = new InfoItem
				{
					ImageSource = "ic_web",
					Text = location.WebsiteAddress,
					TappedAction = () =>
					{
						var url = location.WebsiteAddress.Trim();

						if (!url.StartsWith("http://") && !url.StartsWith("https://"))
						{
							url = "http://" + url;
						}

						Launcher.OpenAsync(new Uri(url));
					}
				};
				infoItems.Add(webItem);
			}

			var addressItem = new InfoItem
			{
				ImageSource = "ic_location",
				Text = location.FullAddressFormatted,
				TappedAction = () =>
				{
					MapUtilities.LaunchMapApplication(location.Address, location.City, location.State);
				},
			};
			infoItems.Add(addressItem);

			if (!string.IsNullOrEmpty(location.PhoneNumber) || !string.IsNullOrEmpty(location.SmsPhone))
			{
				var contactItem = new InfoItem
				{
					ImageSource = "AddContact.png",
					Text = AppResources.AddToContacts,
					TappedAction = () =>
					{
						DependencyService.Get<IContactsService>().SaveToContacts(location.LocationDisplayName,
																				 location.PhoneNumber,
														   location.PhoneExtension, location.SmsPhone);
					}
				};
				infoItems.Add(contactItem);
			}

			infoList.ItemsSource = infoItems;

			// The list is removed and re-added so the constraints apply. It sits just below the
			// header, and its height is half the parent minus the header height and 10. For a
			// parent of 800 and a header of 60, that is 400 − 70 = 330.
			layout.Children.Remove(infoList);

			layout.Children.Add(infoList,
				yConstraint: Constraint.RelativeToView(header, (parent, sibling) => sibling.Y + sibling.Height),
				heightConstraint: Constraint.RelativeToView(header, (parent, sibling) => parent.Height * .5 - (sibling.Height + 10)));
		}
	}
}
