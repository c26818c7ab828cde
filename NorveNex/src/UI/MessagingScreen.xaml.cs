/*
 * Runs the chat page between one patient and one pharmacy location. It rebuilds the Telerik chat
 * list from messages stored in Realm, sends typed text and photos, and keeps the pharmacy header
 * and open state current. The constructor fixes the patient and location Guids that the queries
 * filter by, then fills the header, prunes old messages and builds the list once. OnAppearing and
 * OnDisappearing pair up the MessagesAddedOrDeleted subscription, the connectivity handler and the
 * one-minute status timer, so outside notices refresh the list only while the page shows. Sending
 * adds a placeholder row tagged with a new source ID, calls the server, then finds the row by that
 * ID and moves it to the end with its sent, warning or failed category. The
 * forwardNavigationOccured flag is shared by every page push here: it blocks double pushes and
 * tells OnAppearing not to jump to the newest message on return.
 */
using FFImageLoading;
using FFImageLoading.Forms;
using Forms9Patch;
using Realms;
using NorveNex.DependencyServices;
using NorveNex.Models.Locations;
using NorveNex.Models.Messaging;
using NorveNex.Models.Patients;
using NorveNex.Models.Pharmacy;
using NorveNex.Models.Settings;
using NorveNex.UI.Messaging;
using NorveNex.UI.Messaging.PharmaInfo;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.ReusableControls.Onboarding;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Telerik.XamarinForms.ConversationalUI;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Location = NorveNex.Models.Locations.Location;
using NavigationPage = Xamarin.Forms.NavigationPage;



namespace NorveNex.UI
{
	public partial class MessagingScreen : EVVORIOThemedContentPage
	{
		/// <summary>
		/// The patient this chat is about, parsed once in the constructor. The Realm filters and
		/// server requests key on it, and most queries compare it as lower-case text.
		/// </summary>
		public Guid PioneerRecordId { get; private set; }
		/// <summary>
		/// The pharmacy location's identifier. It selects the Location row (name, address,
		/// XMostRecentMessagesSetting), and in RefreshChatScreen it also narrows the messages
		/// shown.
		/// </summary>
		public Guid DataExchangeIdentifier { get; private set; }
		/// <summary>
		/// True while a swiped row is slid left to show its timestamp. The slide animation runs
		/// once per swipe, and the release code uses this flag to know it must slide the row back.
		/// </summary>
		bool isTranslated;
		/// <summary>
		/// Set just before any push to another page and checked first by every push path, so a
		/// second tap before the push completes does nothing. OnAppearing reads it to keep the
		/// scroll position after returning, then clears it.
		/// </summary>
		bool forwardNavigationOccured;
		/// <summary>
		/// Running TotalX and TotalY samples of the current pan gesture. The first and latest
		/// entries decide whether the drag is mostly horizontal and leftward. Both lists are
		/// cleared when the gesture ends.
		/// </summary>
		readonly List<Double> xList = new List<Double>();
		readonly List<Double> yList = new List<Double>();
		/// <summary>
		/// Owns ListOfMessages, the collection bound as the chat control's ItemsSource, and
		/// MessageAuthor. MessageAuthor is overwritten per message during a rebuild and before a
		/// send, so rows added without an author of their own take whichever author was set last.
		/// </summary>
		readonly ChatViewModel chatViewModel = new ChatViewModel();

		/// <summary>
		/// The row grid, its inner cell and its timestamp label for the swipe in progress. The
		/// Android release handler and the Completed case animate these same references back.
		/// </summary>
		Xamarin.Forms.Grid MessageLayout;
		Xamarin.Forms.Grid MessageCell;
		Xamarin.Forms.Label TimeStampLabel;
		/// <summary>
		/// Messages gained by the last Load more sync, or -1 until one has run. Zero hides the Load
		/// more row on later rebuilds. A positive count sets where RefreshChatScreen scrolls after
		/// a historical pull.
		/// </summary>
		int numberOfHistoricalMessagesPulled = -1;

		/// <summary>
		/// Messages sent from this page instance, plus MessageAddedToRealm notices. It is
		/// subtracted from the stored count before the Load more divisibility test, so new sends
		/// don't change whether a full page of history looks loaded.
		/// </summary>
		int numberOfMessagesSent = 0;
		/// <summary>
		/// Created fresh on every appearance and stopped in OnDisappearing.
		/// </summary>
		private Models.Utility.CancellableTimer Timer;

		/// <summary>
		/// Set when the page opens before any fetch has been recorded and the loading overlay is
		/// up. The first MessagesAddedOrDeleted notice the page handles hides the overlay and
		/// clears this flag.
		/// </summary>
		bool messagesHaveNotFinishedDownloading;
		/// <summary>
		/// Asks the next OnAppearing to focus the entry field once, for pages opened with
		/// startWithChatFocused.
		/// </summary>
		bool focusChatOnNextAppearing;

		/// <summary>
		/// The Guid constructor throws FormatException for text that isn't a Guid, so both
		/// identifiers must be valid before the page can be built. A null populatedText leaves the
		/// entry empty.
		/// </summary>
		public MessagingScreen(string pioneerPersonId, string dataExchangeIdentifier, String populatedText = null, Boolean startWithChatFocused = false)
		{
			InitializeComponent();

			chat.Message = populatedText;
			focusChatOnNextAppearing = startWithChatFocused;

			PioneerRecordId = new Guid(pioneerPersonId);
			DataExchangeIdentifier = new Guid(dataExchangeIdentifier);
			// The collection is bound once, so later Add, RemoveAt and Clear calls on it are what
			// the chat control shows.
			this.chat.ItemsSource = chatViewModel.ListOfMessages;

			// On Android the window resizes for the keyboard while this page shows; OnDisappearing
			// switches it back to pan. The custom back button column is collapsed to zero width,
			// leaving the navigation bar's own back button.
			if (Device.RuntimePlatform == "Android")
			{
				Xamarin.Forms.Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

				NavigationPage.SetHasBackButton(this, true);
				BackButton.WidthRequest = 0;
				this.BackButtonRow.Width = 0;
			}

			// Lets iOS pan recognizers run alongside others, so the row swipe in OnPanUpdated
			// works inside the scrolling list.
			Xamarin.Forms.Application.Current.On<iOS>()
									.SetPanGestureRecognizerShouldRecognizeSimultaneously(true);

			this.InitilizePageValues();

			// Tapping the page background focuses and then unfocuses the hidden DismissKeyboard
			// control. This moves focus away from the entry, so the keyboard closes.
			this.MessagingScreenGridLayout.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
			{
				DismissKeyboard.Focus();
				DismissKeyboard.Unfocus();
			}) });

			OnboardingStatus.ReportIfStillIncomplete();
		}

		/// <summary>
		/// Opens the chat with an empty entry box and no forced focus. The Guid is turned back into
		/// text and parsed again by the main constructor.
		/// </summary>
		public MessagingScreen(string pioneerPersonId, Guid dataExchangeIdentifier) : this(pioneerPersonId, dataExchangeIdentifier.ToString())
		{
		}


		/// <summary>
		/// The header name and pharmacy details are set before the list is built from Realm.
		/// RemoveOlderMessages returns at once and prunes on a background task.
		/// </summary>
		private void InitilizePageValues()
		{
			this.PatientName.Text = GetPatientName(this.PioneerRecordId, this.DataExchangeIdentifier);
			this.SetPharmacyDetails(this.DataExchangeIdentifier);
			this.RemoveOlderMessages();
			this.RefreshChatScreen(false);
		}

		/// <summary>
		/// Scrolls to the newest row only on a fresh appearance. After returning from a page pushed
		/// from here, the old position is kept.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (!forwardNavigationOccured)
			{
				var count = chat.Items.Count();

				chat.ScrollTo(count);
			}
			forwardNavigationOccured = false;
			if (focusChatOnNextAppearing)
			{
				// The entry is found by name inside the chat control's first logical child, the
				// template that holds the input area.
				chat.LogicalChildren[0].FindByName<EVVORIOExpandableEditor>("chatEntry").Focus();
				focusChatOnNextAppearing = false;
			}

			// Subscribing here and unsubscribing in OnDisappearing means outside notices and
			// network changes reach the page only while it is on screen.
			this.SubscribeToDoActions<Models.ServiceRequests.MessageCenterSenderClass>();
			Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

			// Neither call is awaited. ShowTutorials carries on after its first await, and
			// CheckForNewMessages runs its work on a background task.
			this.ShowTutorials();

			this.CheckForNewMessages();

			// Re-reads the pharmacy name, address and open state at a one-minute interval while
			// the page is visible.
			this.Timer = new Models.Utility.CancellableTimer(TimeSpan.FromMinutes(1), () =>
			{
				this.SetPharmacyOpenStatus(this.DataExchangeIdentifier.ToString());
			});
			this.Timer?.Start();
		}


		protected async Task ShowTutorials()
		{
			// First throws when Realm holds no OnboardingStatus, so one must exist.
			OnboardingStatus onboarding = RealmManager.All<OnboardingStatus>().First();

			if (!onboarding.MessagingTutorialCompleted)
			{
				await Task.Run(() =>
				{
					DependencyService.Get<DependencyServices.IOnboarding>().ShowOnboardingPopup(new OnboardingController());
				});

				// The tutorial flag is written only after the popup call returns, so the popup
				// does not show on later visits once it has been shown.
				RealmManager.Write(() => onboarding.MessagingTutorialCompleted = true);
			}

			// While the patient's last fetch time still equals this fixed value, the loading
			// overlay is raised. The first MessagesAddedOrDeleted notice the page handles hides
			// it.
			if (Patient.GetPatient(this.PioneerRecordId.ToString(), this.DataExchangeIdentifier.ToString()).TimeOfLastMessageFetch
				.Equals(new DateTime(1970, 1, 1)))
			{
				this.MessagesNotFinishedDownloading();
			}

			if (Device.RuntimePlatform == "Android")
			{
				Xamarin.Forms.Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
			}
		}

		/// <summary>
		/// This also runs when another page is pushed over this one. The timer, subscriptions and
		/// connectivity handler are dropped while the user is away and rebuilt by the next
		/// OnAppearing. Old messages are pruned on leaving as well.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			this.RemoveOlderMessages();
			this.Timer?.Stop();
			MessagingCenter.Unsubscribe<Models.ServiceRequests.MessageCenterSenderClass, string>(this, "MessagesAddedOrDeleted");
			Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;

			if (Device.RuntimePlatform == "Android")
			{
				Xamarin.Forms.Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
			}
		}

		async Task MessagesNotFinishedDownloading()
		{
			this.messagesHaveNotFinishedDownloading = true;

			// The cancel callback is empty, so the overlay stays until SubscribeToDoActions hides
			// it.
			await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(
				AppResources.LoadingMessage_PatientMessages,
				AppResources.Cancel,
				() =>
				{
				});
		}
		/// <summary>
		/// Records the last row's message ID before fetching, then compares it after the fetch with
		/// the newest stored message for this patient. Only a difference triggers a rebuild, which
		/// is posted to the main thread because this work runs on a background task. When no stored
		/// message has an ID, nothing happens.
		/// </summary>
		public void CheckForNewMessages()
		{
			Task.Run(async () =>
			{
				var latestChatMessageID = chatViewModel.ListOfMessages.LastOrDefault()?.MessageID;
				await SyncMessagesRequest.FetchRecentMessagesForPatient(this.PioneerRecordId.ToString(), this.DataExchangeIdentifier.ToString());
				// Takes the newest by SentOn among all stored messages about this patient, at any
				// location.
				var latestMessageID = RealmManager.Realm.All<Message>().ToList()
												.Where(m => m.MessageAboutUsers.Any(u => u.PioneerRecordID.ToLower() == this.PioneerRecordId.ToString().ToLower()))
												.OrderBy(m => m.SentOn)
												.ToList().LastOrDefault()?.MessageID;

				if (latestMessageID != null && latestChatMessageID != latestMessageID)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						this.RefreshChatScreen(false);
					});
				}
			});
		}

		/// <summary>
		/// Joins first and last name with a space. If both are null or blank, the result is only
		/// whitespace and the NoName resource is returned instead. The patient must be found, since
		/// its fields are read directly.
		/// </summary>
		public string GetPatientName(Guid pioneerPersonId, Guid dataExchangeIdentifier)
		{
			Patient patient = Patient.GetPatient(pioneerPersonId.ToString(), dataExchangeIdentifier.ToString());
			var name = patient.FirstName + " " + patient.LastName;
			if (!string.IsNullOrWhiteSpace(name))
			{
				return name;
			}
			else
			{
				return AppResources.MessagingScreen_NoNameString;
			}
		}

		/// <summary>
		/// LocationName is preferred over Name for the header. When both are empty, the label keeps
		/// its existing text, and the address label does the same.
		/// </summary>
		public void SetPharmacyDetails(Guid dei)
		{
			Location location = LocationManager.GetLocationWithDataExchangeIdentifier(dei.ToString());

			if (!string.IsNullOrEmpty(location.LocationName))
			{
				this.PharmacyName.Text = location.LocationName;
			}
			else if (!string.IsNullOrEmpty(location.Name))
			{
				this.PharmacyName.Text = location.Name;
			}

			if (!string.IsNullOrEmpty(location.Address))
			{
				this.PharmacyAddress.Text = location.Address;
			}

			// A location with no Features object counts as having Contact us. The &= can only
			// switch the button off: a false feature hides and disables it, and a true one leaves
			// the button as it was.
			var isContactUsFeatureEnabled = location.Features is null || location.Features.ContactUs;

			this.MoreInformationButton.IsVisible &= isContactUsFeatureEnabled;
			this.MoreInformationButton.IsEnabled &= isContactUsFeatureEnabled;

			// The status row starts hidden. SetPharmacyOpenStatus shows it only once a status says
			// the pharmacy is not temporarily closed.
			this.PharmacyStatus.IsVisible = false;
			this.SetPharmacyOpenStatus(dei.ToString());
		}

		/// <summary>
		/// Reads the location and its server status on a background task and posts every label
		/// change to the main thread. When Name and Address are non-empty, they replace the header
		/// text SetPharmacyDetails set. Without a QuariDorLocationID, no status is fetched.
		/// </summary>
		public void SetPharmacyOpenStatus(string dei)
		{
			Task.Run(async () =>
			{
				Location location = LocationManager.GetLocationWithDataExchangeIdentifier(dei);
				var name = location.Name;
				var address = location.Address;

				Device.BeginInvokeOnMainThread(() =>
				{
					if (!string.IsNullOrEmpty(name))
					{
						this.PharmacyName.Text = name;
					}

					if (!string.IsNullOrEmpty(address))
					{
						this.PharmacyAddress.Text = address;
					}

					if (!string.IsNullOrEmpty(name))
					{
						this.PharmacyName.Text = name;
					}
				});

				if (!(location.QuariDorLocationID is null))
				{
					try
					{
						LocationStatus status = await PharmacyStatusManager.getLocationStatus(new Guid(location.DataExchangeIdentifier));

						// A null TemporarilyClosed counts as closed here, so the status row is
						// shown only when the server says false.
						if (!(status.TemporarilyClosed ?? true))
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								if (!string.IsNullOrEmpty(status.Header))
								{
									this.OpenStatus.Text = status.Header;
								}
								this.PharmacyStatusBackground.IsVisible = true;
								this.PharmacyStatus.IsVisible = true;
								// States other than the three listed leave the circle's colour
								// unchanged.
								switch (status.CurrentState)
								{
									case Models.Pharmacy.State.Open:
										this.StatusCircle.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PioneerGreen"];
										break;
									case Models.Pharmacy.State.Closing_Soon:
										this.StatusCircle.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PioneerOrange"];
										break;
									case Models.Pharmacy.State.Closed:
										this.StatusCircle.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PioneerRedBase"];
										break;
								}
							});
						}
					}
					catch (HttpRequestException e)
					{
						// Failures are only logged, and the status row keeps whatever state it
						// had.
						Log.Error($"Error downloading Location Hours. HTTP Request Error: {e.Message}. Stacktrace: {e.StackTrace}.");
					}
					catch (Exception e)
					{
						Log.Error($"Error downloading Location Hours. Message: {e.Message}. Stacktrace: {e.StackTrace}.");
					}
				}
			});
		}
		/// <summary>
		/// Scans the stored messages for the first one whose first about-user is this patient.
		/// First throws when none matches, and the Guid constructor throws on a malformed record
		/// ID.
		/// </summary>
		public Guid? GetPharmacyDEI(Guid PioneerPersonId)
		{
			Message message = RealmManager.Realm.All<Message>()
										.ToList().First(m => m.MessageAboutUsers.Count > 0 &&
															new Guid(m.MessageAboutUsers.First().PioneerRecordID) == PioneerPersonId);
			var dataExchangeIdentifier = message.MessageAboutUsers.First().DataExchangeIdentifierID;
			// A Guid's text is never empty, so this test is the same as HasValue. No identifier
			// returns null; otherwise the stored value is returned.
			if (string.IsNullOrEmpty(dataExchangeIdentifier.HasValue ? dataExchangeIdentifier.ToString() : null))
			{
				dataExchangeIdentifier = null;
				return dataExchangeIdentifier;
			}
			dataExchangeIdentifier = message.MessageAboutUsers.First().DataExchangeIdentifierID;
			return dataExchangeIdentifier.Value;
		}
		/// <summary>
		/// Parses each location's identifier and returns the first one equal to Dei; First throws
		/// when none matches. RefreshChatScreen, RemoveOlderMessages and SendMessage all depend on
		/// the page's location being stored.
		/// </summary>
		public Location GetLocation(Guid Dei)
		{
			return RealmManager.Realm.All<Location>().ToList().First(m => new Guid(m.DataExchangeIdentifier) == Dei);
		}
		/// <summary>
		/// Uses the same lookup as GetLocation and returns that location's QuariDorLocationID
		/// parsed as a Guid, which opens the pharmacy info page.
		/// </summary>
		public Guid GetQuariDorLocationId(Guid Dei)
		{
			return new Guid(RealmManager.Realm.All<Location>().ToList().First(m => new Guid(m.DataExchangeIdentifier) == Dei).QuariDorLocationID);
		}
		/// <summary>
		/// A linear scan over all stored employees. It returns null when the ID is absent, and
		/// callers then fall back to the default name and initials.
		/// </summary>
		public Models.Employees.Employee GetEmployee(Guid employeeID)
		{
			foreach (var employee in RealmManager.Realm.All<Models.Employees.Employee>().ToList())
			{
				if (employee.EmployeeID == employeeID)
				{
					return employee;
				}
			}
			return null;
		}
		public async void BackButtonClicked(System.Object sender, System.EventArgs e)
		{
			await Navigation.PopAsync();
		}

		/// <summary>
		/// Keeps only the XMostRecentMessagesSetting newest messages for this patient. Sorting
		/// oldest first and reversing puts the newest at index 0, so every index at or past the
		/// setting is older. Example: 30 messages and a setting of 20 delete indexes 20 to 29, the
		/// ten oldest. A null setting makes the lifted comparison false and deletes nothing.
		/// </summary>
		public void RemoveOlderMessages()
		{
			Task.Run(() =>
			{
				// Keep list of X most recent messages for this patient in realm database.
				List<Message> list = RealmManager.Realm.All<Message>().ToList()
													.Where(m => m.MessageAboutUsers.Any(u => new Guid(u.PioneerRecordID) == this.PioneerRecordId))
													.OrderBy(m => m.SentOn)
													.ToList();
				list.Reverse();
				var location = this.GetLocation(this.DataExchangeIdentifier);
				List<Message> recordsToDelete = new List<Message>();
				if (list.Count() > location.XMostRecentMessagesSetting && location.XMostRecentMessagesSetting.HasValue)
				{
					for (int i = 0; i < list.Count(); i++)
					{
						if (i >= location.XMostRecentMessagesSetting && location.XMostRecentMessagesSetting.HasValue)
						{
							recordsToDelete.Add(list.ElementAt(i));
						}
					}
				}
				// The list passed here is empty when nothing exceeds the limit.
				RealmManager.Remove(recordsToDelete);
			});
		}
		public async void OpenPharmacyInfoClickedAsync(System.Object sender, System.EventArgs e)
		{
			// A second tap while the info page is being pushed returns here. OnAppearing clears
			// the flag on return.
			if (this.forwardNavigationOccured)
			{
				return;
			}
			this.forwardNavigationOccured = true;
			await Navigation.PushAsync(new MessagingPharmacyInfoPage(this.GetQuariDorLocationId(this.DataExchangeIdentifier).ToString()));
		}
		private async void DisplayPharmacyHoursAlertClicked(System.Object sender, System.EventArgs e)
		{
			// Matches the location by identifier text, ignoring case, and shows its hours
			// description in an alert.
			var location = RealmManager.Realm.All<Location>().ToList().FirstOrDefault(loc => loc.DataExchangeIdentifier.ToLower() == this.DataExchangeIdentifier.ToString().ToLower());
			await DisplayAlert(AppResources.MessagingScreen_Store_Hours, location.LocationHoursDescription, AppResources.Dismiss);
		}

		/// <summary>
		/// Asks the server for messages from the oldest stored SentOn onward and measures what
		/// arrived. Example: 20 stored before and 35 after sets numberOfHistoricalMessagesPulled to
		/// 15 and rebuilds with the historical scroll. 20 before and 20 after sets it to 0, which
		/// hides Load more on later rebuilds, and the row is removed now if it heads the list.
		/// </summary>
		public async void LoadMoreMessageClicked(System.Object sender, System.EventArgs e)
		{
			await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(AppResources.LoadingMessage_LoadingNewMessages);
			var preSyncMessageCount = RealmManager.Realm.All<Message>().ToList()
													.Where(m => m.MessageAboutUsers.Any(u => u.PioneerRecordID.ToLower() == this.PioneerRecordId.ToString().ToLower()))
													.OrderBy(m => m.SentOn)
													.ToList().Count;

			// The oldest stored SentOn for the patient, or null when nothing is stored. It is
			// passed as the sync start date.
			DateTimeOffset? sentOn = RealmManager.Realm.All<Message>().ToList()
													.Where(m => m.MessageAboutUsers.Any(u => u.PioneerRecordID.ToLower() == this.PioneerRecordId.ToString().ToLower()))
													.OrderBy(m => m.SentOn)
													.ToList().FirstOrDefault()?.SentOn;

			// Unsubscribing for the length of the sync keeps any MessagesAddedOrDeleted notice
			// during it from rebuilding the list midway and scrolling to the bottom. The
			// subscription is restored right after the sync.
			MessagingCenter.Unsubscribe<Models.ServiceRequests.MessageCenterSenderClass, string>(this, "MessagesAddedOrDeleted");
			await SyncMessagesRequest.FetchAndSyncMessages(
				this.PioneerRecordId.ToString(),
				this.DataExchangeIdentifier.ToString(),
				startDate: sentOn);
			this.SubscribeToDoActions<Models.ServiceRequests.MessageCenterSenderClass>();

			var postSyncMessageCount = RealmManager.Realm.All<Message>().ToList()
													.Where(m => m.MessageAboutUsers.Any(u => u.PioneerRecordID.ToLower() == this.PioneerRecordId.ToString().ToLower()))
													.OrderBy(m => m.SentOn)
													.ToList().Count;
			this.numberOfHistoricalMessagesPulled = postSyncMessageCount - preSyncMessageCount;
			if (postSyncMessageCount > preSyncMessageCount)
			{
				this.RefreshChatScreen(true);
			}
			else if (this.chatViewModel.ListOfMessages.First().Category == MessageCategory.LoadMoreMessages)
			{
				this.chatViewModel.ListOfMessages.RemoveAt(0);
			}

			await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
		}

		private async void OpenAttachmentViewer(System.Object sender, System.EventArgs e)
		{

			if (this.forwardNavigationOccured)
			{
				return;
			}
			// The tap parameter must be a Telerik TextMessage whose Data is a MessageItemModel, or
			// the cast throws. The row's Attachment path and AttachmentID open the viewer.
			var itemModel = (MessageItemModel)((((e as TappedEventArgs).Parameter as TextMessage) as ChatItem).Data);
			this.forwardNavigationOccured = true;
			await Navigation.PushAsync(new MessageAttachmentViewer(itemModel.Attachment, itemModel.AttachmentID));
		}

		// A PDF or text file from the pharmacy: its row holds the file's path in its third view, as AttachmentView_Tap reads it.
		private void OpenAttachmentViewerPdfOrTxt(System.Object sender, System.EventArgs e)
		{
			AttachmentView_Tap(sender, e);
		}

		// Sends typed text or a base64 picture (or sends a failed row again) through SendMessage.
		Task SendMessageAsync(bool containsAttachment, string messageContents, int? retryIndex = null)
		{
			// The argument order changes here, because SendMessage takes the retry index first.
			return SendMessage(retryIndex, containsAttachment, messageContents);
		}

		// iOS asks for the photo library or the camera only (no storage permission there).
		async Task GetPhotoiOSAsync()
		{
			var action = await DisplayActionSheet(AppResources.MessagingScreen_PhotoPromptiOS, AppResources.Cancel, null, new string[] {
				AppResources.MessagingScreen_PhotoGalleryButton, AppResources.MessagingScreen_TakeNewPictureButton});

			// Maps the chosen button text to a permission. Cancel or a dismissed sheet gives null
			// and ends the method.
			var permission = action == AppResources.MessagingScreen_PhotoGalleryButton ? Mobile.XamarinLib.DevicePermissions.Permission.Photos
				: action == AppResources.MessagingScreen_TakeNewPictureButton ? Mobile.XamarinLib.DevicePermissions.Permission.Camera : (Mobile.XamarinLib.DevicePermissions.Permission?)null;
			if (permission == null)
			{
				return;
			}

			// Permission is requested only when not already granted, then checked again, so a
			// denied request falls through to the alert below.
			if (await Mobile.XamarinLib.DevicePermissions.Permissions.CheckPermission(permission.Value) != Mobile.XamarinLib.DevicePermissions.PermissionStatus.Granted)
			{
				await Mobile.XamarinLib.DevicePermissions.Permissions.RequestPermissions(new[] { permission.Value });
			}

			if (await Mobile.XamarinLib.DevicePermissions.Permissions.CheckPermission(permission.Value) == Mobile.XamarinLib.DevicePermissions.PermissionStatus.Granted)
			{
				var grabber = DependencyService.Get<IPhotoGrabber>();
				var photo = permission == Mobile.XamarinLib.DevicePermissions.Permission.Photos ? await grabber.PickPhotoAsync() : await grabber.TakePhotoAsync();
				// A cancelled pick gives a null photo and so a null stream, which
				// CheckStreamAndSendImageMessage ignores. The send is not awaited.
				CheckStreamAndSendImageMessage(photo?.Stream, null);
			}
			else
			{
				await DisplayAlert(AppResources.InsufficientPermissions,
					permission == Mobile.XamarinLib.DevicePermissions.Permission.Photos ? AppResources.MessagingScreen_PermissionGalleryError : AppResources.MessagingScreen_PermissionCameraError,
					AppResources.StandardButtons_Ok);
			}
		}
	}
}

// The rest of the page, one block per former piece, each with the usings it was written against.
namespace NorveNex.UI
{
    using System;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using System.Linq;
    using Telerik.XamarinForms.ConversationalUI;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System.ComponentModel;
    using NorveNex.Models.Security;
    using NorveNex.Models.Messaging;
    using FFImageLoading.Forms;
    using NorveNex.Models.Locations;
    using Xamarin.Essentials;
    using NorveNex.Models.Employees;
    using Mobile.XamarinLib.DevicePermissions;
    using System.IO;
    using NorveNex.DependencyServices;
    using Realms;
    using NorveNex.UI.Messaging;
    using NorveNex.UI.ReusableControls;
    using Permissions = Mobile.XamarinLib.DevicePermissions.Permissions;
    using PermissionStatus = Mobile.XamarinLib.DevicePermissions.PermissionStatus;

    public partial class MessagingScreen : EVVORIOThemedContentPage
    {
        /// <summary>
        /// Neither task is awaited; each one handles its own prompts and failures.
        /// </summary>
        void CameraButtonClicked(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                GetPhotoAndroidAsync();
            }
            else
            {
                GetPhotoiOSAsync();
            }
        }

        /// <summary>
        /// Reads all three permission states up front by blocking on Result, then asks which source
        /// to use. The gallery needs Photos and Storage, and the camera needs Camera and Storage. A
        /// missing pair is requested together and read again before deciding. Any other action,
        /// such as Cancel, does nothing.
        /// </summary>
        async Task GetPhotoAndroidAsync()
        {
            PermissionStatus cameraPermission = Permissions.CheckPermission(Permission.Camera).Result;
            PermissionStatus photoPermission = Permissions.CheckPermission(Permission.Photos).Result;
            PermissionStatus storeagePermission = Permissions.CheckPermission(Permission.Storage).Result;

            var action = await DisplayActionSheet(AppResources.MessagingScreen_PhotoPromptAndroid, AppResources.Cancel, null, new string[] {
                   AppResources.MessagingScreen_PhotoGalleryButton,  AppResources.MessagingScreen_TakeNewPictureButton});

            if (action == AppResources.MessagingScreen_PhotoGalleryButton)
            {

                if (photoPermission != PermissionStatus.Granted || storeagePermission != PermissionStatus.Granted)
                {
                    await Permissions.RequestPermissions(new Permission[] { Permission.Storage, Permission.Photos });
                    photoPermission = Permissions.CheckPermission(Permission.Photos).Result;

                    storeagePermission = Permissions.CheckPermission(Permission.Storage).Result;
                }

                if (photoPermission == PermissionStatus.Granted && storeagePermission == PermissionStatus.Granted)
                {
                    // A cancelled pick yields a null stream, which sends nothing.
                    var stream = (await DependencyService.Get<IPhotoGrabber>().PickPhotoAsync())?.Stream;
                    CheckStreamAndSendImageMessage(stream, null);
                }
                else
                {
                    await DisplayAlert(AppResources.InsufficientPermissions, AppResources.MessagingScreen_PermissionGalleryError, AppResources.StandardButtons_Ok);
                }

            }
            else if (action == AppResources.MessagingScreen_TakeNewPictureButton)
            {

                if (cameraPermission != PermissionStatus.Granted || storeagePermission != PermissionStatus.Granted)
                {
                    await Permissions.RequestPermissions(new Permission[] { Permission.Storage, Permission.Camera });
                    cameraPermission = Permissions.CheckPermission(Permission.Camera).Result;

                    storeagePermission = Permissions.CheckPermission(Permission.Storage).Result;
                }

                if (cameraPermission == PermissionStatus.Granted && storeagePermission == PermissionStatus.Granted)
                {
                    var stream = (await DependencyService.Get<IPhotoGrabber>().TakePhotoAsync())?.Stream;
                    CheckStreamAndSendImageMessage(stream, null);
                }
                else
                {
                    await DisplayAlert(AppResources.InsufficientPermissions, AppResources.MessagingScreen_PermissionCameraError, AppResources.StandardButtons_Ok);
                }
            }
        }

        void SendButtonClicked(object sender, EventArgs e)
        {
            // Only a non-empty entry is sent. SendMessage reads the text again from chat.Message
            // to build the row.
            if (chat.Message != null && !string.IsNullOrEmpty(chat.Message.ToString()))
            {
                SendMessageAsync(false, chat.Message.ToString());
            }
        }

        async void RetryActionTap(object sender, EventArgs e)
        {
            // The counter is lowered first because resending goes through
            // MakePatientMessageRequest, which raises it again. A retried message is therefore
            // counted once.
            numberOfMessagesSent--;

            // The tap parameter is the failed row itself. Its index in the list is where
            // SendMessage finds it to mark it as sending.
            MessageItemModel message = (MessageItemModel)((TappedEventArgs)e).Parameter;
            if (message != null)
            {
                if (message.Attachment != null)
                {
                    try
                    {
                        // An image retry reloads and decrypts the cached file at the row's
                        // Attachment path. Any failure there, such as a missing file, shows the
                        // missing-data alert instead of resending.
                        byte[] result = FileHandler.LoadAbsolutePathAndDecrypt(message.Attachment);
                        CheckStreamAndSendImageMessage(new MemoryStream(result), chatViewModel.ListOfMessages.IndexOf(message));
                    }
                    catch (Exception)
                    {
                        await DisplayAlert(AppResources.Error, AppResources.ImageMessageError_MissingData, AppResources.Dismiss);
                    }
                }
                else
                {
                    // A text retry resends the row's formatted text as a plain string.
                    SendMessageAsync(false, message.FormattedString.ToString(), chatViewModel.ListOfMessages.IndexOf(message));
                }
            }
        }

        async void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // Swiping a row left reveals its timestamp. Each Running sample is stored. Once there
            // are at least two, the cell slides left by a quarter of the page width if the
            // horizontal travel since the first sample is larger than the vertical travel and
            // points left. Example: on a page 400 wide, the cell moves to -100 and the timestamp
            // to -100 plus its own width plus 10.
            switch (e.StatusType)
            {
                case GestureStatus.Running:

                    xList.Add(e.TotalX);
                    yList.Add(e.TotalY);

                    if (xList.Count > 1 && Math.Abs(xList[0] - xList[(xList.Count - 1)]) > Math.Abs(yList[0] - yList[(yList.Count - 1)]) && xList[0] > xList[(xList.Count - 1)])
                    {
                        MessageLayout = (Grid)sender;
                        MessageCell = (Grid)MessageLayout.FindByName("MessageLayoutContainer");
                        TimeStampLabel = (Label)MessageLayout.FindByName("TimeStamp");

                        // On Android the list is disabled during the swipe, and the slide-back
                        // waits for a MessagePanReleased notice. That handler restores both views,
                        // re-enables the list, unsubscribes itself and resets the gesture state.
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            chat.IsEnabled = false;

                            MessagingCenter.Subscribe<object>(this, "MessagePanReleased", (send) =>
                            {
                                MessageCell.TranslateTo(0, 0, 350);
                                TimeStampLabel.TranslateTo((int)(Application.Current.MainPage.Width / 4), 0, 350);

                                chat.IsEnabled = true;

                                MessagingCenter.Unsubscribe<object>(this, "MessagePanReleased");

                                xList.Clear();
                                yList.Clear();
                                isTranslated = false;
                            });

                        }

                        // Runs once per swipe. The timestamp first jumps right by its own width,
                        // becomes visible, and then slides in beside the cell.
                        if (!isTranslated)
                        {
                            await TimeStampLabel.TranslateTo(TimeStampLabel.Width, 0, 1);
                            MessageCell.TranslateTo((int)(-(Application.Current.MainPage.Width / 4)), 0, 350);
                            TimeStampLabel.Opacity = 1;
                            TimeStampLabel.TranslateTo((int)(-(Application.Current.MainPage.Width / 4)) + TimeStampLabel.Width + 10, 0, 350);

                            isTranslated = true;
                        }
                    }
                    break;

                // Release slides the cell back to 0 and parks the timestamp a quarter width to the
                // right. The samples are cleared for the next gesture whether or not a slide
                // happened.
                case GestureStatus.Completed:

                    if (isTranslated)
                    {
                        MessageCell.TranslateTo(0, 0, 350);
                        TimeStampLabel.TranslateTo((int)(Application.Current.MainPage.Width / 4), 0, 350);
                        isTranslated = false;
                    }

                    xList.Clear();
                    yList.Clear();
                    break;
                default:
                    break;

            }
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Rebuilds the list whenever the device regains internet access. Other changes, such
            // as losing the connection, leave it as it is.
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                RefreshChatScreen();
            }
        }

        /// <summary>
        /// Rebuilds the whole list from Realm. It empties the collection, walks this patient's
        /// messages at this location oldest first, and adds a time break row per day, an optional
        /// Load more row, and one or more rows per message by direction and attachment type. Unread
        /// incoming messages are collected and marked read at the end. With
        /// downloadedHistoricalMessages set, it scrolls to the row just past the newly pulled
        /// messages.
        /// </summary>
        private void RefreshChatScreen(bool downloadedHistoricalMessages = false)
        {
            var payload = new List<Models.Messaging.Message>();

            if (chatViewModel.ListOfMessages.Count > 0)
            {
                // Added to support a bug fix on Telerik Conversational UI Kit where performing list.clear() is not that performant
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    while (chatViewModel.ListOfMessages.Any())
                    {
                        chatViewModel.ListOfMessages.RemoveAt(0);
                    }
                }
                else
                {
                    chatViewModel.ListOfMessages.Clear();
                }
            }

            // Loads every stored message before filtering, then compares the patient ID as
            // lower-case text and the location as a Guid, and sorts by SentOn. The first-of-day
            // list and the Load more placement rely on this ascending order.
            var messageList = RealmManager.Realm.All<Models.Messaging.Message>().ToList().Where(m => m.MessageAboutUsers.Any(u => (u.PioneerRecordID.ToLower() == PioneerRecordId.ToString().ToLower()) && (u.DataExchangeIdentifierID == DataExchangeIdentifier))).ToList().OrderBy(m => m.SentOn).ToList();
            var firstMessageOfDayList = GetFirstMessageOfDayList(messageList);
            var location = GetLocation(DataExchangeIdentifier);
            // True when the stored count, less the messages sent from this page, is a whole
            // multiple of the location's setting. Example: a setting of 20 with 42 stored and 2
            // sent gives 40 % 20 = 0, so Load more can show; 45 stored gives 3 and hides it. A
            // null setting makes the result null, which is not equal to 0.
            var displayLoadMoreMessages = (messageList.Count - numberOfMessagesSent) % location.XMostRecentMessagesSetting == 0;
            // After a Load more sync that brought nothing, the row stays hidden for the life of
            // the page.
            if (numberOfHistoricalMessagesPulled == 0) displayLoadMoreMessages = false;

            for (int i = 0; i < messageList.Count; i++)
            {

                var message = messageList[i];
                // SentOn must be set, and each row shows it in local time.
                DateTimeOffset displayLocalTime = message.SentOn.Value.LocalDateTime;
                var category = MessageCategory.PharmacyMessage;

                // A message that starts a new day gets a time break row before it. The Load more
                // row goes only ahead of the earliest day's break, and only when at least a
                // setting's worth of messages is stored.
                if (firstMessageOfDayList.Contains(message.SentOn.Value))
                {
                    if (firstMessageOfDayList.First() == message.SentOn && messageList.Count >= location.XMostRecentMessagesSetting && displayLoadMoreMessages)
                    {
                        chatViewModel.ListOfMessages.Add(new MessageItemModel
                        {
                            Author = chatViewModel.MessageAuthor,
                            Category = MessageCategory.LoadMoreMessages
                        });
                    }

                    chatViewModel.ListOfMessages.Add(new MessageItemModel
                    {
                        Author = chatViewModel.MessageAuthor,
                        Text = displayLocalTime.ToString("MMM. dd hh:mm tt"),
                        Category = MessageCategory.TimeBreak,
                        Time = displayLocalTime.LocalDateTime.ToString("hh: mm tt")
                    });
                }

                // Messages from the app or by SMS are the patient's own and render as outgoing.
                // Every other source is shown as coming from the pharmacy.
                if (message.SourceType == SourceType.NorveNexMobile || message.SourceType == SourceType.SMS)
                {
                    // The author becomes this sender and stays set for the following break rows
                    // until another message changes it.
                    chatViewModel.MessageAuthor = new Author
                    {
                        Name = message.Sender.DisplayName,
                    };
                    category = MessageCategory.Outgoing;
                    if (message.Attachments.Count > 0)
                    {
                        category = MessageCategory.OutgoingImage;
                        // A pending message whose MessageID is still the empty Guid shows as
                        // sending, and an errored one shows as failed. Otherwise the sent category
                        // stands.
                        if (message.StatusType == StatusType.PendingTransmission && (message.MessageID != null && message.MessageID == Guid.Empty))
                        {
                            category = MessageCategory.SendingOutgoingImage;
                        }
                        else if (message.StatusType == StatusType.Errored)
                        {
                            category = MessageCategory.FailedToSendOutgoingImage;
                        }

                        var attachmentList = message.Attachments.ToList();

                        // Each attachment gets its own row, sharing the message's body, ID and
                        // time.
                        for (int j = 0; j < attachmentList.Count; j++)
                        {
                            var attachment = attachmentList[j];

                            chatViewModel.ListOfMessages.Add(new MessageItemModel
                            {
                                MessageID = message.MessageID,
                                SourceMessageID = message.SourceMessageID?.ToString(),
                                AttachmentID = attachment.AttachmentID.ToString(),
                                Author = chatViewModel.MessageAuthor,
                                Text = message.Body,
                                Attachment = attachment.GetPath(),
                                Category = category,
                                Time = displayLocalTime.LocalDateTime.ToString("hh: mm tt")
                            });
                        }
                    }
                    else
                    {

                        FormattedString fs = new FormattedString();
                        string urlFound = "";
                        if (message.Body != null)
                        {
                            urlFound = GetURLFromText(message.Body);
                        }

                        if (string.IsNullOrEmpty(urlFound))
                        {
                            fs.Spans.Add(new Span
                            {
                                Text = message.Body,
                                ForegroundColor = Color.White
                            });
                        }
                        else
                        {
                            var beforeURL = message.Body.Substring(0, message.Body.IndexOf(urlFound, StringComparison.CurrentCulture));
                            var AfterURL = message.Body.Substring(message.Body.IndexOf(urlFound, StringComparison.CurrentCulture) + urlFound.Length);
                            fs = FormatTextAroundLink(beforeURL, urlFound, AfterURL, message.FileGroupID.ToString());
                        }

                        if (message.StatusType == StatusType.PendingTransmission && (message.MessageID != null && message.MessageID == Guid.Empty))
                        {
                            category = MessageCategory.SendingOutgoing;
                        }
                        else if (message.StatusType == StatusType.Errored)
                        {
                            category = MessageCategory.FailedToSend;
                        }


                        chatViewModel.ListOfMessages.Add(new MessageItemModel
                        {
                            MessageID = message.MessageID,
                            SourceMessageID = message.SourceMessageID?.ToString(),
                            Author = chatViewModel.MessageAuthor,
                            FormattedString = fs,
                            Category = category,
                            Time = displayLocalTime.LocalDateTime.ToString("hh: mm tt")
                        });
                    }
                }
                else
                {
                    // Incoming rows. The sender's record ID must parse as a Guid. The name carries
                    // the employee's title when known, and an unknown employee gets the default
                    // name and initials.
                    var pharmacistName = EmployeeNameWithTitle(new Guid(message.Sender.PioneerRecordID));
                    var messageEmployee = GetEmployee(new Guid(message.Sender.PioneerRecordID));

                    string messageAuthor = null;
                    bool DisplayImage = false;
                    string DisplayInitials = "";

                    // Every incoming message not yet marked Read is queued for the read update
                    // sent after the loop.
                    if (message.StatusType != StatusType.Read)
                    {
                        payload.Add(message);
                    }
                    if (messageEmployee != null)
                    {
                        if (!string.IsNullOrEmpty(messageEmployee.EmployeeProfileImage))
                        {
                            // An avatar is used only if an image file named after the employee ID
                            // already exists in the temp folder. A set profile field alone is not
                            // enough.
                            var employeeImage = Path.Combine(Path.GetTempPath(), messageEmployee.EmployeeID + ".png");
                            if (File.Exists(employeeImage))
                            {
                                messageAuthor = employeeImage;
                                DisplayImage = true;
                            }
                        }
                        // Initials prefer DisplayInitials, then the first letters of the first and
                        // last name, then the default resource. Example: a first name starting
                        // with a and a last name starting with l give AL.
                        if (!string.IsNullOrEmpty(messageEmployee.DisplayInitials))
                        {
                            DisplayInitials = messageEmployee.DisplayInitials.ToUpper();
                        }
                        else if (!string.IsNullOrEmpty(messageEmployee.FirstName) && !string.IsNullOrEmpty(messageEmployee.LastName))
                        {
                            DisplayInitials = messageEmployee.FirstName.Substring(0, 1).ToUpper() + messageEmployee.LastName.Substring(0, 1).ToUpper();
                        }
                        else
                        {
                            DisplayInitials = AppResources.MessagingScreen_DefaultEmployeeInitials;
                        }
                    }
                    else
                    {
                        DisplayInitials = AppResources.MessagingScreen_DefaultEmployeeInitials;
                    }

                    chatViewModel.MessageAuthor = new Author
                    {
                        Name = pharmacistName,
                        Avatar = messageAuthor
                    };

                    if (message.Attachments.Count > 0)
                    {

                        var attachmentList = message.Attachments.ToList();

                        var bodyShown = false;
                        for (int j = 0; j < attachmentList.Count; j++)
                        {

                            var attachment = attachmentList[j];

                            // PDF and text attachments get a file row with a size and no body, so
                            // a message whose attachments are all of these types shows no body
                            // row. Rows whose file path is empty are skipped.
                            if (attachment.AttachmentType == AttachmentType.Pdf || attachment.AttachmentType == AttachmentType.Txt)
                            {

                                var isPdf = attachment.AttachmentType == AttachmentType.Pdf;

                                var path = attachment.GetPath();
                                if (string.IsNullOrEmpty(path)) continue;
                                var fileName = !string.IsNullOrEmpty(attachment.AttachmentFileName) ? attachment.AttachmentFileName : "";
                                var fileSize = "0";

                                try
                                {
                                    // Any failure reading the file's length leaves the size text
                                    // as "0". Example: 5000 bytes shows as 4 with the kilobyte
                                    // suffix.
                                    fileSize = GetFileSize((int)new FileInfo(path).Length);
                                }
                                catch { };

                                category = MessageCategory.PharmacyPdfOrTxtFile;

                                chatViewModel.ListOfMessages.Add(new MessageItemModel
                                {
                                    MessageID = message.MessageID,
                                    Author = chatViewModel.MessageAuthor,
                                    Text = fileName,
                                    FileSize = fileSize,
                                    IsPDF = isPdf,
                                    Attachment = path,
                                    AttachmentID = attachment.AttachmentID.ToString(),
                                    ShowEmployeeImage = DisplayImage,
                                    DisplayInitials = DisplayInitials,
                                    Category = category,
                                    Time = displayLocalTime.LocalDateTime.ToString("hh: mm tt")
                                });
                                continue;
                            }


                            // The body is shown once, above the first image; each image is shown.
                            if (message.Body != null && !bodyShown)
                            {
                                bodyShown = true;

                                category = MessageCategory.PharmacyMessage;

                                FormattedString fs = new FormattedString();

                                string urlFound = GetURLFromText(message.Body);

                                if (string.IsNullOrEmpty(urlFound))
                                {
                                    fs.Spans.Add(new Span
                                    {
                                        Text = message.Body,
                                        ForegroundColor = Color.White
                                    });
                                }
                                else
                                {

                                    var beforeURL = message.Body.Substring(0, message.Body.IndexOf(urlFound));
                                    var AfterURL = message.Body.Substring(message.Body.IndexOf(urlFound) + urlFound.Length);
                                    fs = FormatTextAroundLink(beforeURL, urlFound, AfterURL, message.FileGroupID.ToString());
                                }

                                chatViewModel.ListOfMessages.Add(new MessageItemModel
                                {
                                    MessageID = message.MessageID,
                                    Author = chatViewModel.MessageAuthor,
                                    FormattedString = fs,
                                    ShowEmployeeImage = DisplayImage,
                                    DisplayInitials = DisplayInitials,
                                    Category = category,
                                    Time = displayLocalTime.LocalDateTime.ToString("hh: mm tt")
                                });
                            }

                            // Each image row also carries the body text in Text, alongside the
                            // path.
                            category = MessageCategory.PharmacyImage;


                            chatViewModel.ListOfMessages.Add(new MessageItemModel
                            {
                                MessageID = message.MessageID,
                                Author = chatViewModel.MessageAuthor,
                                Text = message.Body,
                                Attachment = attachment.GetPath(),
                                AttachmentID = attachment.AttachmentID.ToString(),
                                ShowEmployeeImage = DisplayImage,
                                DisplayInitials = DisplayInitials,
                                Category = category,
                                Time = displayLocalTime.LocalDateTime.ToString("hh: mm tt")
                            });
                        }
                    }
                    else
                    {
                        // With no attachments this is a plain pharmacy message, and its first URL
                        // is linked the same way as outgoing text. The category keeps its
                        // PharmacyMessage starting value.
                        FormattedString fs = new FormattedString();

                        string urlFound = GetURLFromText(message.Body);

                        if (string.IsNullOrEmpty(urlFound))
                        {
                            fs.Spans.Add(new Span
                            {
                                Text = message.Body,
                                ForegroundColor = Color.White
                            });
                        }
                        else
                        {

                            var beforeURL = message.Body.Substring(0, message.Body.IndexOf(urlFound, StringComparison.CurrentCulture));
                            var AfterURL = message.Body.Substring(message.Body.IndexOf(urlFound, StringComparison.CurrentCulture) + urlFound.Length);
                            fs = FormatTextAroundLink(beforeURL, urlFound, AfterURL, message.FileGroupID.ToString());
                        }

                        chatViewModel.ListOfMessages.Add(new MessageItemModel
                        {
                            MessageID = message.MessageID,
                            Author = chatViewModel.MessageAuthor,
                            FormattedString = fs,
                            ShowEmployeeImage = DisplayImage,
                            DisplayInitials = DisplayInitials,
                            Category = category,
                            Time = displayLocalTime.LocalDateTime.ToString("hh: mm tt")
                        });
                    }

                }
            }

            // Works out where to scroll after a historical pull. Time break rows don't count as
            // messages, so they push the target down; any other row, Load more included, counts
            // down. Example: 3 pulled and a list starting break, message, message, break, message
            // passes 2 breaks, giving 2 + 3 = 5.
            if (downloadedHistoricalMessages == true)
            {
                //"-1" means the pull to refresh gesture was completed, but I10 wasn't entered yet (or isn't needed if there is no need for the user to enter in credentials). So add 1s repeating until it becomes 0 and then stop counting
                //"0" means I10s are authenticated and decrypted so indent by the same value as the number of new messages.
                var adjustIndexByNumber = numberOfHistoricalMessagesPulled;

                var adjustedIndex = 0;
                // With -1 the count becomes 0, the loop stops at once, and the resulting index of
                // -1 is clamped to 0 below.
                if (numberOfHistoricalMessagesPulled == -1)
                {
                    adjustIndexByNumber++;
                }

                for (int i = 0; i < chatViewModel.ListOfMessages.Count; i++)
                {
                    var currentMessage = chatViewModel.ListOfMessages[i];
                    if (adjustIndexByNumber == 0)
                    {
                        break;
                    }
                    if (currentMessage.Category == MessageCategory.TimeBreak)
                    {
                        adjustedIndex++;
                    }
                    else
                    {
                        adjustIndexByNumber--;
                    }
                }

                var scrollIndex = adjustedIndex + numberOfHistoricalMessagesPulled;

                if (scrollIndex < 0)
                {
                    scrollIndex = 0;
                }
                chat.ScrollTo(scrollIndex);
            }

            //Marks all fetched (for a particular patient) messages associated with an employee as read.
            if (payload.Count > 0)
            {
                // Sent once per rebuild with every unread incoming message, and the list is
                // cleared afterwards.
                UpdatePatientMessagesReadRequest.UpdatePatientMessagesRead(payload);
                payload.Clear();
            }
        }
    }
}

namespace NorveNex.UI
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Forms9Patch;
    using Newtonsoft.Json;
    using NorveNex.DependencyServices;
    using NorveNex.Models;
    using NorveNex.Models.Employees;
    using NorveNex.Models.Locations;
    using NorveNex.Models.Messaging;
    using NorveNex.Models.Headers;
    using NorveNex.Models.Patients;
    using NorveNex.Models.Security;
    using NorveNex.Models.Settings;
    using NorveNex.Models.Utility;
    using NorveNex.UI.Messaging;
    using NorveNex.UI.ReusableControls;
    using Serilog;
    using SkiaSharp;
    using Telerik.XamarinForms.ConversationalUI;
    using Telerik.XamarinForms.Primitives;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Location = NorveNex.Models.Locations.Location;

    public partial class MessagingScreen : EVVORIOThemedContentPage
    {
        //allows you to split links from text and create/format them as needed
        FormattedString FormatTextAroundLink(string txtBeforeLink, string link, string txtAfterLink, string fileGroupID = null)
        {
            //checks if there is markdown format for a hyperlink
            var linkIsMarkdown = ContainsMarkdownFormat(txtBeforeLink, txtAfterLink);
            //We need a formatted string to contain text and hyperlinks.
            var formattedString = new FormattedString();

            // One recognizer is built for the first link; later links found in the loop get their
            // own.
            var tgr = CreateTGR(link, fileGroupID);

            //if we have markdown format we need to remove the text before and after the link so only the link is visible, we find the index of the first character after the link to add the last part of the text and ignore the opening bracket in the text after the link.
            if (linkIsMarkdown)
            {
                // In the markdown case, the first '[' and first ']' in the preceding text bound
                // the label. Example: a preceding text of 'see [site](' gives 'see ' as plain text
                // and 'site' as the link label. The URL itself is not shown, and the ')' is
                // dropped from the following text.
                var startIndex = txtBeforeLink.IndexOf("[");
                var text = txtBeforeLink.Substring(0, startIndex);

                formattedString.Spans.Add(new Span { Text = text, ForegroundColor = Color.White, FontAttributes = FontAttributes.None });
                var closedBracketIndex = txtBeforeLink.IndexOf("]") - startIndex - 1;
                var textLink = txtBeforeLink.Substring(startIndex + 1, closedBracketIndex);

                var linkSpan = new Span { Text = textLink, ForegroundColor = Color.Blue, TextDecorations = TextDecorations.Underline };
                linkSpan.GestureRecognizers.Add(tgr);
                formattedString.Spans.Add(linkSpan);

                txtAfterLink = txtAfterLink.Substring(1);
            }
            else
            {
                formattedString.Spans.Add(new Span { Text = txtBeforeLink, ForegroundColor = Color.White, FontAttributes = FontAttributes.None });
                var linkSpan = new Span { Text = link, ForegroundColor = Color.Blue, TextDecorations = TextDecorations.Underline };
                linkSpan.GestureRecognizers.Add(tgr);
                formattedString.Spans.Add(linkSpan);
            }

            //check for more urls in the string after the original hyperlink
            var continueSearching = false;
            do
            {
                var foundURL = GetURLFromText(txtAfterLink);
                if (string.IsNullOrEmpty(foundURL))
                {
                    formattedString.Spans.Add(new Span { Text = txtAfterLink, ForegroundColor = Color.White, FontAttributes = FontAttributes.None });
                    continueSearching = true;
                }
                else
                {
                    //there is another URL within the text
                    //save text before url and reset text after url
                    var urlIndex = txtAfterLink.IndexOf(foundURL);
                    txtBeforeLink = txtAfterLink.Substring(0, urlIndex);
                    txtAfterLink = txtAfterLink.Substring(urlIndex + foundURL.Length);
                    // Markdown is decided separately for each link, from the text around it.
                    var urlIsMarkdown = ContainsMarkdownFormat(txtBeforeLink, txtAfterLink);
                    //if there is no markdown for the found url then add in the text and url displaying it as normal
                    if (!urlIsMarkdown)
                    {
                        formattedString.Spans.Add(new Span { Text = txtBeforeLink, ForegroundColor = Color.White, FontAttributes = FontAttributes.None });
                        tgr = CreateTGR(foundURL, fileGroupID);
                        var linkSpan = new Span { Text = foundURL, ForegroundColor = Color.Blue, TextDecorations = TextDecorations.Underline };
                        linkSpan.GestureRecognizers.Add(tgr);
                        formattedString.Spans.Add(linkSpan);
                    }

                    //this part is very similar to the code for a markdown link above, just with different text, adjusted to work for another URL 
                    if (urlIsMarkdown)
                    {
                        var startIndex = txtBeforeLink.IndexOf("[");
                        var text = txtBeforeLink.Substring(0, startIndex);
                        formattedString.Spans.Add(new Span { Text = text, ForegroundColor = Color.White, FontAttributes = FontAttributes.None });
                        var closedBracketIndex = txtBeforeLink.IndexOf("]") - startIndex - 1;
                        var textLink = txtBeforeLink.Substring(startIndex + 1, closedBracketIndex);
                        tgr = CreateTGR(foundURL, fileGroupID);

                        var linkSpan = new Span { Text = textLink, ForegroundColor = Color.Blue, TextDecorations = TextDecorations.Underline };
                        linkSpan.GestureRecognizers.Add(tgr);
                        formattedString.Spans.Add(linkSpan);
                        txtAfterLink = txtAfterLink.Substring(1);
                    }
                }
            } while (!continueSearching);

            return formattedString;
        }

        /// <summary>
        /// True only for the shape [label](url). The following text must start with ')', and the
        /// preceding text must end with '](' and contain a '[' before that. Empty following text,
        /// or preceding text shorter than two characters, makes Substring throw, and that returns
        /// false.
        /// </summary>
        private bool ContainsMarkdownFormat(string txtBeforeLink, string txtAfterLink)
        {
            bool stringContainsMarkdown = false;
            bool containsCorrectlyPlacedParens = false;
            bool containsOpenBracket = false;

            try
            {
                if (txtAfterLink.Substring(0, 1) == ")")
                {
                    stringContainsMarkdown = !stringContainsMarkdown;
                }
            }
            catch
            {
                return false;
            }

            try
            {
                int startPosition = txtBeforeLink.Length - (2);
                if (txtBeforeLink.Substring(startPosition, 2) == "](")
                {
                    containsCorrectlyPlacedParens = !containsCorrectlyPlacedParens;
                    for (int i = txtBeforeLink.Length - 2; i >= 0; i--)
                    {
                        if (txtBeforeLink.Substring(i, 1) == "[")
                        {
                            containsOpenBracket = !containsOpenBracket;
                            break;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            if (stringContainsMarkdown && containsCorrectlyPlacedParens && containsOpenBracket)
            {
                return true;
            }
            return false;
        }

        //helper method that finds the url within a string and returns it stripped of extra characters, if there is a url in the string
        string GetURLFromText(string text)
        {
            // The general URL pattern wins over the app-specific one when both match. No match
            // returns an empty string, which callers test with IsNullOrEmpty. Regex.Match throws
            // on null, so the text must not be null.
            var regex = RegexUtilities.ValidURL;
            var regexRx = RegexUtilities.ValidNorveNexURL;
            var matches1 = regex.Match(text);
            var matches2 = regexRx.Match(text);
            if (matches1.Success)
                return matches1.Value;
            if (matches2.Success)
                return matches2.Value;
            return "";
        }

        //helper method that finds the url within a string and checks for special cases 
        TapGestureRecognizer CreateTGR(string link, string fileGroupID = null)
        {
            // Store links open in the device's own store app only on the matching platform. On the
            // other platform they fall through to the in-app viewer.
            var tgr = new TapGestureRecognizer();
            tgr.Tapped += (s, e) =>
            {
                if ((link.Contains("https://apps.apple.com") && Device.RuntimePlatform == Device.iOS) ||
                    (link.Contains("https://play.google.com") && Device.RuntimePlatform == Device.Android))
                {
                    Launcher.OpenAsync(link);
                    return;
                }

                // A link in a message with a file group opens the portal's consolidated view for
                // that group instead of the URL. The captured link variable is overwritten, so
                // later taps use the new value too.
                if (!string.IsNullOrEmpty(fileGroupID))
                {
                    link = PatientPortal.BaseUrl + "/consolidatedview/" + fileGroupID;
                    if (forwardNavigationOccured)
                    {
                        return;
                    }
                    forwardNavigationOccured = true;
                }
                else
                {
                    if (!link.Contains("http"))
                    {
                        link = "https://" + link;
                    }
                    if (forwardNavigationOccured)
                    {
                        return;
                    }
                    forwardNavigationOccured = true;
                }
                Navigation.PushAsync(new NorveNexWebViewer(link));
            };
            return tgr;
        }

        public static string GetFileSize(int number)
        {
            // Finds the first power of 1024 the size doesn't reach and divides by the power below
            // it, truncating. Example: for 5000 bytes, 5000 / 1024 is 4 and 5000 / 1048576 is 0,
            // so it returns 4 followed by suffixes[1]. Sizes past the last suffix come back as the
            // bare number.
            for (int i = 0; i < suffixes.Count; i++)
            {
                if (number / (int)Math.Pow(1024, i + 1) == 0)
                {
                    return (number / (int)Math.Pow(1024, i)) + suffixes[i];
                }
            }

            return number.ToString();
        }

        /// <summary>
        /// Given an employee's guid, return a string with the employee's name with Title
        /// </summary>
        /// <returns>
        /// Employee's name followed by the title in parentheses
        /// </returns>
        /// <param name="employeeId"></param>
        public string EmployeeNameWithTitle(Guid employeeId)
        {
            Employee employee = GetEmployee(employeeId);
            if (employee != null)
            {
                string name;

                //Choose the best name from the employee object
                if (!string.IsNullOrEmpty(employee.DisplayName))
                    name = employee.DisplayName;
                else if (!string.IsNullOrEmpty(employee.FirstName) || !string.IsNullOrEmpty(employee.LastName))
                    name = employee.FirstName + " " + employee.LastName;
                else
                    return AppResources.MessagingScreen_DefaultEmployeeName;

                // The title is appended only to a real name; the default name gets none. Example:
                // DisplayName N with type T gives 'N (T)'.
                if (!string.IsNullOrEmpty(employee.EmployeeType))
                    name += " (" + employee.EmployeeType + ")";

                return name;
            }
            return AppResources.MessagingScreen_DefaultEmployeeName;
        }
        /// <summary>
        /// Returns the earliest SentOn of each calendar day, in order of first appearance, which is
        /// ascending when the input is sorted. Identical timestamps are kept once. Days come from
        /// DateTimeOffset.Date, the date in each value's own offset. Example: 09:00 and 14:00 on
        /// one day and 08:00 on the next give the 09:00 and 08:00 values.
        /// </summary>
        public List<DateTimeOffset> GetFirstMessageOfDayList(List<Message> PatientMessages)
        {
            IDictionary<DateTimeOffset, DateTime> groupSentOn = new Dictionary<DateTimeOffset, DateTime>();

            foreach (var message in PatientMessages)
            {
                var onDateTime = message.SentOn.Value;
                var onDay = onDateTime.Date;
                if (!groupSentOn.ContainsKey(onDateTime))
                {
                    groupSentOn.Add(onDateTime, onDay);
                }
            }

            var unqKeyValuesByDate = (from element in groupSentOn
                                      group element by element.Value
                         into groups
                                      select groups.OrderBy(p => p.Key).First());
            var unqList = new List<DateTimeOffset>();
            foreach (var item in unqKeyValuesByDate)
            {
                unqList.Add(item.Key);
            }
            return unqList;
        }
        //Saved message is stored directly in the realm, this function converts it to a mobile message
        async void AddMessageToViewModel(int messageIndex, MessageCategory category, string sourceMessageID, string attachmentID, string errorTitle = null, string errorMessage = null)
        {
            // Updates the row's category and source ID, and its attachment ID only when one is
            // given. Then, on the main thread, it removes the row and adds it back at the end, so
            // the changed row is drawn anew and becomes the last row; rows after it move up one.
            // The short delays separate the removal, the add and the scroll. It is async void, so
            // callers carry on without waiting. The alert shows only when both title and message
            // are non-empty.
            var CurrentMessage = chatViewModel.ListOfMessages.ElementAt(messageIndex);
            CurrentMessage.Category = category;
            CurrentMessage.SourceMessageID = sourceMessageID;
            if (!string.IsNullOrEmpty(attachmentID))
            {
                CurrentMessage.AttachmentID = attachmentID;
            }

            await Device.InvokeOnMainThreadAsync(async () =>
            {
                chatViewModel.ListOfMessages.RemoveAt(messageIndex);
                await Task.Delay(50);
                chatViewModel.ListOfMessages.Add(CurrentMessage);
                await Task.Delay(50);
                chat.ScrollTo(chat.Items.Count());

                if (!string.IsNullOrEmpty(errorTitle) && !string.IsNullOrEmpty(errorMessage))
                {
                    await DisplayAlert(errorTitle, errorMessage, AppResources.StandardButtons_Ok);
                }
            });
        }

        #region Messaging Options
        async void ChatEntry_Focused(object sender, FocusEventArgs e)
        {
            // On iOS if the user is currently typing the keyboard will jiggle pretty badly
            // The text not being there then being there again causes this issue so it is a workaround. 
            if (Device.RuntimePlatform == Device.iOS)
            {
                var entry = (EVVORIOExpandableEditor)sender;
                var text = entry.Text;
                entry.Text = "";
                await Task.Delay(1);
                entry.Text = text;
            }
        }

        //Function that checks the stream on a Validate response, converting it to a image data string base64 encoded if valid
        async void CheckStreamAndSendImageMessage(Stream stream, int? retryIndex = null)
        {
            // A null stream, as from a cancelled pick, does nothing. The source stream is disposed
            // once copied, whether or not the image passed, and the send is not awaited.
            if (stream != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // Copy image data to MemoryStream
                    stream.CopyTo(ms);
                    //Validate the image as a png, jpeg, or gif before trying to send the image data
                    if (ImageUtilities.IsValidImage(ms.ToArray()))
                    {
                        string base64 = Convert.ToBase64String(ms.ToArray());
                        SendMessageAsync(true, base64, retryIndex);
                    }
                    else
                    {
                        Log.Error($@"A user's image message data was corrupted before they were able to send it up to Larkspur.");
                        await DisplayAlert(AppResources.Error, AppResources.ImageMessageError_Corrupted, AppResources.Dismiss);
                    }
                    stream.Dispose();
                    ms.Dispose();
                }
            }
        }

        async void CheckIfFirstMessageOfDay()
        {
            //Add the notification of the start of a new date
            //Add a tag for the object in viewmodel if it is a time break stamp
           
            var ListOfMessages = RealmManager.Realm.All<Message>().ToList().Where(m => m.MessageAboutUsers.Any(u => u.PioneerRecordID.ToLower() == PioneerRecordId.ToString().ToLower())).OrderBy(m => m.SentOn);
            // Looks at all stored messages about this patient, at any location.
            List<DateTimeOffset> firstMessageOfDays = GetFirstMessageOfDayList(ListOfMessages.ToList());
            List<DateTime> listOfDate = new List<DateTime>();

            foreach (var item in firstMessageOfDays)
            {
                listOfDate.Add(item.Date);
            }

            // When no stored message falls on today's local date, a time break stamped now is
            // appended, so the first send of the day sits under its own break.
            if (!listOfDate.Contains(DateTimeOffset.Now.LocalDateTime.Date))
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    chatViewModel.ListOfMessages.Add(new MessageItemModel
                    {
                        Author = chatViewModel.MessageAuthor,
                        Text = DateTimeOffset.Now.LocalDateTime.ToString("MMM. dd hh:mm tt"),
                        Category = MessageCategory.TimeBreak
                    });
                });
            }
        }

        /// <summary>
        /// An image is sent with null text, and a text message with no attachment. The sent counter
        /// rises after every request whatever the response, keeping RefreshChatScreen's Load more
        /// test in step with messages added this session.
        /// </summary>
        public async Task<CreatePatientMessageResponse> MakePatientMessageRequest(string messageContent, Location Location, Guid PatientRecordId, Attachment Attachment, string sourceMessageID = null)
        {            
            //Get the current user
            var CurrentUser = CreateSenderObject(Location);
            var PatientMessageAboutUser = CreateAboutUserObject(Location, PatientRecordId);

            //Send a message with or without an attachment (attachment will have content in message too)
            if (Attachment != null)
            {
                var response =  await CreatePatientMessageRequest.CreatePatientMessage(CurrentUser, PatientMessageAboutUser, null, Attachment, this, sourceMessageID);
                
                numberOfMessagesSent++;
                
                return response;
            }

            CreatePatientMessageResponse serverResponse = await CreatePatientMessageRequest.CreatePatientMessage(CurrentUser, PatientMessageAboutUser, messageContent, null, this, sourceMessageID);
            
            numberOfMessagesSent++;
            
            return serverResponse;
        }

        User CreateSenderObject(Location Location)
        {
            //Get the name of the current user
            var patient = NorveNex.Models.Patients.Patient.GetPrimaryPatientByDataExchangeIdentifierID(Location.DataExchangeIdentifier);
            // The sender is the primary patient registered at the location. Both that record ID
            // and the location identifier must parse as Guids.
            var pioneerPersonID = patient.GetPioneerPersonID(Location.DataExchangeIdentifier);
            string name = GetPatientName(new Guid(pioneerPersonID), new Guid(Location.DataExchangeIdentifier));

            User currentUser = new User
            {
                DisplayName = name,
                DataExchangeIdentifierID = new Guid(Location.DataExchangeIdentifier),
                PioneerRecordID = pioneerPersonID
            };
            return currentUser;
        }
        /// <summary>
        /// Describes the patient the message concerns, from the page's patient ID and the
        /// location's identifier.
        /// </summary>
        User CreateAboutUserObject(Location Location, Guid PatientRecordId)
        {
            //Get the name of the current user
            var thisName = GetPatientName(PatientRecordId, new Guid(Location.DataExchangeIdentifier));
            
            User messageAboutUser = new User
            {
                DisplayName = thisName,
                DataExchangeIdentifierID = new Guid(Location.DataExchangeIdentifier),
                PioneerRecordID = PatientRecordId.ToString()
            };

            return messageAboutUser;
        }

        public void SubscribeToDoActions<T>() where T : class
        {
            // The notice argument is split on '|' as patient ID and event. The handler runs on the
            // main thread and acts only when the top page of the app's navigation stack is a
            // MessagingScreen, without checking which instance.
            MessagingCenter.Subscribe<T, string>(this, "MessagesAddedOrDeleted", (sender, arg) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                    {
                        //First check that the proper message screen is up
                        if (Application.Current.MainPage.Navigation.NavigationStack.Last().GetType() == typeof(MessagingScreen))
                        {
                            //New message pull is for current patient so update
                            var patientIDUpdated = arg.Split('|').First();

                            // MessageAddedToRealm raises the sent counter, and the loading overlay
                            // is hidden once. A rebuild with a scroll to the bottom follows only
                            // when the ID matches this page's patient exactly as Guid.ToString
                            // writes it: lower-case with hyphens.
                            if (arg.Split('|').Last() == "MessageAddedToRealm")
                            {
                                numberOfMessagesSent++;
                            }
                            //Hide loading screen if messages had been still downloading when navigating to the page
                            if (messagesHaveNotFinishedDownloading)
                            {
                                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
                                messagesHaveNotFinishedDownloading = false;
                            }

                            if (patientIDUpdated == PioneerRecordId.ToString())
                            {
                                RefreshChatScreen(false);
                                int count = chat.Items.Count();
                                chat.ScrollTo(count);
                            }
                        }
                    });
            });
        }

        #endregion
    }
}

namespace NorveNex.UI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Telerik.XamarinForms.ConversationalUI;
    using NorveNex.UI.Messaging;
    using NorveNex.UI.ReusableControls;
    using NorveNex.Models.Messaging;
    using FFImageLoading.Forms;
    using NorveNex.Models.ServiceRequests.Locations;
    using NorveNex.Models.Locations;

    public partial class MessagingScreen : EVVORIOThemedContentPage
    {
        /// <summary>
        /// Index i is the suffix for 1024 to the power i, which GetFileSize relies on. The values
        /// are read from resources once, when the type is first used.
        /// </summary>
        static readonly List<string> suffixes = new List<string>
        {
            AppResources.MessagingScreen_BytesSuffix,
            AppResources.MessagingScreen_KiloBytesSuffix,
            AppResources.MessagingScreen_MegaBytesSuffix,
            AppResources.MessagingScreen_GigaBytesSuffix,
            AppResources.MessagingScreen_TeraBytesSuffix,
            AppResources.MessagingScreen_PetaBytesSuffix
        };

        private async Task SetPharmacyOpenStatus(string pharmacyId, bool hideIfNotOpen)
        {
            // CheckIfOpen reports through two callbacks. The first sets Open in lime or Closed in
            // red and shows the row, and the second hides it. No hours at all hides the row
            // directly.
            QuantitativeLocationHours hours = await HoursRequest.GetHoursForLocation(pharmacyId);
            if (hours != null)
            {
                hours.CheckIfOpen((open) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (open)
                        {
                            OpenStatus.Text = AppResources.MessagingScreen_OpenStatus;
                            StatusCircle.BackgroundColor = Xamarin.Forms.Color.Lime;
                            PharmacyStatus.IsVisible = true;
                        }
                        else
                        {
                            OpenStatus.Text = AppResources.MessagingScreen_ClosedStatus;
                            StatusCircle.BackgroundColor = Xamarin.Forms.Color.Red;
                            PharmacyStatus.IsVisible = true;
                        }
                    });
                }, () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PharmacyStatus.IsVisible = false;
                    });
                });
            }
            else
            {
                PharmacyStatus.IsVisible = false;
            }
        }

        private async void AttachmentView_Tap(object sender, EventArgs e)
        {
            if (forwardNavigationOccured)
            {
                return;
            }

            // The tapped layout's third child must be a CachedImage. The path is taken from the
            // image source's text, starting at its first '/'. The ID is the last path segment up
            // to its first '.'. Example: text ending '/cache/abc.png' gives the path
            // '/cache/abc.png' and the ID 'abc'. With no image or no '/', the error alert shows
            // instead.
            var image = ((StackLayout)sender)?.Children?.ElementAtOrDefault(2) as CachedImage;
            // Find index of the first '/' in source string
            var lastIndex = image?.Source?.ToString().IndexOf('/');
            if (lastIndex >= 0)
            {
                // Obtains the substring from the '/' to the end, which should be the file path
                var remainingString = image?.Source?.ToString().Substring((int)lastIndex);
                // Takes the part after the last '/', which is the file name
                var fileName = remainingString?.Split('/').Last();
                // Strips the '.jpg' or '.png' off the ending
                var attachmentId = fileName?.Split('.').First();
                forwardNavigationOccured = true;
                await Navigation.PushAsync(new Models.Messaging.MessageAttachmentViewer(remainingString, attachmentId));
            }
            else
            {
                await DisplayAlert(AppResources.MessageAttachmentViewer_Error, AppResources.MessageAttachmentViewer_Error_Desc, AppResources.Dismiss);
            }
        }

        /// <summary>
        /// Shows the message at once, then sends it and reports the outcome on that row. A new
        /// message gets a fresh source ID, which the response carries back and which finds the row
        /// afterwards. A retry reuses the failed row's source and attachment IDs and marks that row
        /// as sending. A null response leaves the row in its sending state.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Minor Code Smell", "S2221:\"Exception\" should not be caught when not required by called methods", Justification = "<Pending>")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S3504:Carefully review this usage of \"var\"; \"Attachment\" type was expected", Justification = "<Pending>")]
        async Task SendMessage(int? retryIndex = null, bool containsAttachment = false, string messageContents = null)
        {

            Attachment attachmentInNewMessage = null;
            String sourceMessageID = null;
            // Not awaited, so the day's first time break may be posted around the same time as the
            // new row.
            CheckIfFirstMessageOfDay();
            //1. Add message to view model 
            if (!retryIndex.HasValue)
            {
                var author = GetLocation(DataExchangeIdentifier);
                var senderObject = CreateSenderObject(author);
                // A fresh source ID ties this placeholder row to the server's response below.
                sourceMessageID = Guid.NewGuid().ToString();

                chatViewModel.MessageAuthor = string.IsNullOrEmpty(senderObject.DisplayName) ? new Author { Name = "" } : new Author { Name = senderObject.DisplayName };
                DateTimeOffset date = DateTimeOffset.Now;
                if (!containsAttachment)
                {
                    var formattedString = new FormattedString();
                    // The row is built from the entry text itself, not from messageContents; the
                    // two hold the same text when the send comes from SendButtonClicked.
                    var URL = GetURLFromText(chat.Message.ToString());
                    if (string.IsNullOrEmpty(URL))
                    {
                        formattedString.Spans.Add(new Span { Text = chat.Message.ToString(), ForegroundColor = Xamarin.Forms.Color.White });
                    }
                    else
                    {
                        var firstCharacterIndexOfURL = chat.Message.ToString().IndexOf(URL, StringComparison.CurrentCulture);
                        var lastCharacterIndexOfURL = firstCharacterIndexOfURL + URL.Length;
                        var stringToBeAddedToTheLeft = chat.Message.ToString().Substring(0, firstCharacterIndexOfURL);
                        var stringToBeAddedToTheRight = chat.Message.ToString().Substring(lastCharacterIndexOfURL);

                        formattedString = FormatTextAroundLink(stringToBeAddedToTheLeft, URL, stringToBeAddedToTheRight);
                    }
                    await Device.InvokeOnMainThreadAsync(() =>
                    chatViewModel.ListOfMessages
                    .Add(new MessageItemModel()
                    {
                        Author = chatViewModel.MessageAuthor,
                        SourceMessageID = sourceMessageID,
                        FormattedString = formattedString,
                        Category = MessageCategory.SendingOutgoing,
                        Time = date.LocalDateTime.ToString("hh: mm tt"),
                    })
                );
                }
                else
                {
                    // An image needs base64 content. Empty content shows an alert, and nothing is
                    // sent.
                    if (string.IsNullOrEmpty(messageContents))
                    {
                        await DisplayAlert(AppResources.Error, AppResources.ImageMessageError_MissingData, AppResources.Dismiss);
                        return;
                    }

                    // The attachment is typed as PNG and named "none" in every case. The base64
                    // text is its body, and a new ID names its cached file.
                    attachmentInNewMessage = new Attachment
                    {
                        AttachmentType = NorveNex.Models.Messaging.AttachmentType.Png,
                        AttachmentFileName = "none",
                        AttachmentBytes = messageContents,
                        AttachmentID = Guid.NewGuid()
                    };

                    // Saving to the cache first gives the row a local file path to display while
                    // the upload runs.
                    attachmentInNewMessage.SaveToCache();
                    var filePath = Attachment.GetPathForAttachment(attachmentInNewMessage.AttachmentID, NorveNex.Models.Messaging.AttachmentType.Png);

                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        var newMessage = new MessageItemModel()
                        {
                            Author = chatViewModel.MessageAuthor,
                            SourceMessageID = sourceMessageID,
                            Attachment = filePath,
                            AttachmentID = attachmentInNewMessage.AttachmentID.ToString(),
                            Category = MessageCategory.SendingOutgoingImage,
                            Time = date.LocalDateTime.ToString("hh: mm tt"),
                        };
                        chatViewModel.ListOfMessages.Add(newMessage);
                        // The placeholder is set from the image source after the row is added.
                        newMessage.AttachmentPlaceholder = newMessage.AttachmentImageSource;
                        chat.ScrollTo(chat.Items.Count());
                    });
                }

                // The entry is cleared only after a text send; an image leaves any typed text in
                // place.
                if (!containsAttachment)
                    chat.Message = "";
            }
            else
            {
                // The failed row keeps its place until AddMessageToViewModel moves it to the end
                // as sending.
                MessageItemModel erroredMessage = chatViewModel.ListOfMessages.ElementAt(retryIndex.Value);
                AddMessageToViewModel(retryIndex.Value,
                    containsAttachment ? MessageCategory.SendingOutgoingImage : MessageCategory.SendingOutgoing,
                    erroredMessage.SourceMessageID, erroredMessage.AttachmentID);

                sourceMessageID = erroredMessage.SourceMessageID;

                if (containsAttachment)
                {
                    // The retried attachment keeps the failed row's attachment ID and carries the
                    // freshly read base64 content.
                    attachmentInNewMessage = new Attachment
                    {
                        AttachmentType = NorveNex.Models.Messaging.AttachmentType.Png,
                        AttachmentFileName = "none",
                        AttachmentBytes = messageContents,
                        AttachmentID = new Guid(erroredMessage.AttachmentID)
                    };
                }
            }

            CreatePatientMessageResponse response = await MakePatientMessageRequest(messageContents, GetLocation(DataExchangeIdentifier), PioneerRecordId, attachmentInNewMessage, sourceMessageID);
            if (response != null)
            {
                MessageItemModel sourceMessage = null;
                // The row is found by the source ID the response carries rather than by index,
                // because rows may have moved or been rebuilt while the request ran.
                foreach (MessageItemModel message in chatViewModel.ListOfMessages)
                {
                    if (message.SourceMessageID == response.SourceMessageID)
                    {
                        sourceMessage = message;
                        break;
                    }
                }

                if (sourceMessage != null)
                {
                    int messageIndex = chatViewModel.ListOfMessages.IndexOf(sourceMessage);

                    // failed to send message
                    if (!string.IsNullOrEmpty(response.UserErrorMessage) || response.IsError)
                    {
                        AddMessageToViewModel(messageIndex,
                            containsAttachment ? MessageCategory.FailedToSendOutgoingImageMessage : MessageCategory.FailedToSendOutgoingMessage,
                            response.SourceMessageID,
                            null,
                            AppResources.Errors_SendingMessageTitle,
                            !string.IsNullOrEmpty(response.UserErrorMessage) ? response.UserErrorMessage : response.ErrorMessage);
                    }

                    // message sent but attachment failed
                    else if (!string.IsNullOrEmpty(response.UserWarningMessage))
                    {
                        // A warning still counts as sent. The first returned attachment ID
                        // replaces the local one, and the warning is shown.
                        AddMessageToViewModel(messageIndex,
                            containsAttachment ? MessageCategory.SentOutgoingImageMessage : MessageCategory.SentOutgoingMessage,
                            response.SourceMessageID,
                            response.AttachmentIds?[0].ToString() ?? null,
                            AppResources.Warning,
                            response.UserWarningMessage);
                    }

                    // regular success message
                    else
                    {
                        // A plain success updates the row with no alert.
                        AddMessageToViewModel(messageIndex,
                            containsAttachment ? MessageCategory.SentOutgoingImageMessage : MessageCategory.SentOutgoingMessage,
                            response.SourceMessageID,
                            response.AttachmentIds?[0].ToString() ?? null);
                    }
                }
            }
        }
    }
}
