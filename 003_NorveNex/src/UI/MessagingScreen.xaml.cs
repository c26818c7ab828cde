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



namespace NorveNex.UI
{
	public partial class MessagingScreen : EVVORIOThemedContentPage
	{
		public Guid PioneerRecordId { get; private set; }
		public Guid DataExchangeIdentifier { get; private set; }
		bool isTranslated;
		bool forwardNavigationOccured;
		readonly List<Double> xList = new List<Double>();
		readonly List<Double> yList = new List<Double>();
		readonly ChatViewModel chatViewModel = new ChatViewModel();

		Xamarin.Forms.Grid MessageLayout;
		Xamarin.Forms.Grid MessageCell;
		Xamarin.Forms.Label TimeStampLabel;
		int numberOfHistoricalMessagesPulled = -1;

		int numberOfMessagesSent = 0;
		private Models.Utility.CancellableTimer Timer;

		bool messagesHaveNotFinishedDownloading;
		bool focusChatOnNextAppearing;

		public MessagingScreen(string pioneerPersonId, string dataExchangeIdentifier, String populatedText = null, Boolean startWithChatFocused = false)
		{
			InitializeComponent();

			Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
			chat.Message = populatedText;
			focusChatOnNextAppearing = startWithChatFocused;

			PioneerRecordId = new Guid(pioneerPersonId);
			DataExchangeIdentifier = new Guid(dataExchangeIdentifier);
			this.chat.ItemsSource = chatViewModel.ListOfMessages;

			if (Device.RuntimePlatform == "Android")
			{
				Xamarin.Forms.Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

				NavigationPage.SetHasBackButton(this, true);
				BackButton.WidthRequest = 0;
				this.BackButtonRow.Width = 0;
			}

			Xamarin.Forms.Application.Current.On<iOS>()
									.SetPanGestureRecognizerShouldRecognizeSimultaneously(true);

			this.InitilizePageValues();

			this.MessagingScreenGridLayout.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
			{
				DismissKeyboard.Focus();
				DismissKeyboard.Unfocus();
			}) });

			OnboardingStatus.ReportIfStillIncomplete();
		}


		private void InitilizePageValues()
		{
			this.PatientName.Text = GetPatientName(this.PioneerRecordId, this.DataExchangeIdentifier);
			this.SetPharmacyDetails(this.DataExchangeIdentifier);
			this.RemoveOlderMessages();
			this.RefreshChatScreen(false);
		}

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
				chat.LogicalChildren[0].FindByName<EVVORIOExpandableEditor>("chatEntry").Focus();
				focusChatOnNextAppearing = false;
			}

			this.SubscribeToDoActions<Models.ServiceRequests.MessageCenterSenderClass>();

			this.ShowTutorials();

			this.CheckForNewMessages();

			this.Timer = new Models.Utility.CancellableTimer(TimeSpan.FromMinutes(1), () =>
			{
				this.SetPharmacyOpenStatus(this.DataExchangeIdentifier.ToString());
			});
			this.Timer?.Start();
		}


		protected async Task ShowTutorials()
		{
			OnboardingStatus onboarding = RealmManager.All<OnboardingStatus>().First();

			if (!onboarding.MessagingTutorialCompleted)
			{
				await Task.Run(() =>
				{
					DependencyService.Get<DependencyServices.IOnboarding>().ShowOnboardingPopup(new OnboardingController());
				});

				RealmManager.Write(() => onboarding.MessagingTutorialCompleted = true);
			}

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

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			this.RemoveOlderMessages();
			this.Timer?.Stop();
			MessagingCenter.Unsubscribe<Models.ServiceRequests.MessageCenterSenderClass, string>(this, "MessagesAddedOrDeleted");

			if (Device.RuntimePlatform == "Android")
			{
				Xamarin.Forms.Application.Current.On<Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Pan);
			}
		}

		async Task MessagesNotFinishedDownloading()
		{
			this.messagesHaveNotFinishedDownloading = true;

			await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(
				AppResources.LoadingMessage_PatientMessages,
				AppResources.Cancel,
				() =>
				{
				});
		}
		public void CheckForNewMessages()
		{
			Task.Run(async () =>
			{
				var latestChatMessageID = chatViewModel.ListOfMessages.Last().MessageID;
				await SyncMessagesRequest.FetchRecentMessagesForPatient(this.PioneerRecordId.ToString(), this.DataExchangeIdentifier.ToString());
				var latestMessageID = RealmManager.Realm.All<Message>().ToList()
												.Where(m => m.MessageAboutUsers.Any(u => u.PioneerRecordID.ToLower() == this.PioneerRecordId.ToString().ToLower()))
												.OrderBy(m => m.SentOn)
												.ToList().LastOrDefault()?.MessageID;

				if (latestChatMessageID != null && latestMessageID != null && latestChatMessageID != latestMessageID)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						this.RefreshChatScreen(false);
					});
				}
			});
		}

		public string GetPatientName(Guid pioneerPersonId, Guid dataExchangeIdentifier)
		{
			Patient patient = Patient.GetPatient(pioneerPersonId.ToString(), dataExchangeIdentifier.ToString());
			var name = patient.FirstName + " " + patient.LastName;
			if (!string.IsNullOrEmpty(name))
			{
				return name;
			}
			else
			{
				return AppResources.MessagingScreen_NoNameString;
			}
		}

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

			var isContactUsFeatureEnabled = location.Features is null || location.Features.ContactUs;

			this.MoreInformationButton.IsVisible &= isContactUsFeatureEnabled;
			this.MoreInformationButton.IsEnabled &= isContactUsFeatureEnabled;

			this.PharmacyStatus.IsVisible = false;
			this.SetPharmacyOpenStatus(dei.ToString());
		}

		public void SetPharmacyOpenStatus(string dei)
		{
			Task.Run(async () =>
			{
				Location location = LocationManager.GetLocationWithDataExchangeIdentifier(dei);

				if (!string.IsNullOrEmpty(location.Name))
				{
					this.PharmacyName.Text = location.Name;
				}

				if (!string.IsNullOrEmpty(location.Address))
				{
					this.PharmacyAddress.Text = location.Address;
				}

				if (!string.IsNullOrEmpty(location.Name))
				{
					this.PharmacyName.Text = location.Name;
				}

				if (!(location.QuariDorLocationID is null))
				{
					try
					{
						LocationStatus status = await PharmacyStatusManager.getLocationStatus(new Guid(location.DataExchangeIdentifier));

						if (!(status.TemporarilyClosed ?? true))
						{
							if (!string.IsNullOrEmpty(status.Header))
							{
								this.OpenStatus.Text = status.Header;
							}

							Device.BeginInvokeOnMainThread(() =>
							{
								this.PharmacyStatusBackground.IsVisible = false;
								this.PharmacyStatus.IsVisible = true;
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
						Log.Error($"Error downloading Location Hours. HTTP Request Error: {e.Message}. Stacktrace: {e.StackTrace}.");
					}
					catch (Exception e)
					{
						Log.Error($"Error downloading Location Hours. Message: {e.Message}. Stacktrace: {e.StackTrace}.");
					}
				}
			});
		}
		public Guid? GetPharmacyDEI(Guid PioneerPersonId)
		{
			Message message = RealmManager.Realm.All<Message>()
										.ToList().First(m => m.MessageAboutUsers.Count > 0 &&
															new Guid(m.MessageAboutUsers.First().PioneerRecordID) == PioneerPersonId);
			var dataExchangeIdentifier = message.MessageAboutUsers.First().DataExchangeIdentifierID;
			if (string.IsNullOrEmpty(dataExchangeIdentifier.HasValue ? dataExchangeIdentifier.ToString() : null))
			{
				dataExchangeIdentifier = null;
				return dataExchangeIdentifier;
			}
			dataExchangeIdentifier = message.MessageAboutUsers.First().DataExchangeIdentifierID;
			return dataExchangeIdentifier.Value;
		}
		public Location GetLocation(Guid Dei)
		{
			return RealmManager.Realm.All<Location>().ToList().First(m => new Guid(m.DataExchangeIdentifier) == Dei);
		}
		public Guid GetQuariDorLocationId(Guid Dei)
		{
			return new Guid(RealmManager.Realm.All<Location>().ToList().First(m => new Guid(m.DataExchangeIdentifier) == Dei).QuariDorLocationID);
		}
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
				RealmManager.Remove(recordsToDelete);
			});
		}
		public async void OpenPharmacyInfoClickedAsync(System.Object sender, System.EventArgs e)
		{
			if (this.forwardNavigationOccured)
			{
				return;
			}
			this.forwardNavigationOccured = true;
			await Navigation.PushAsync(new MessagingPharmacyInfoPage(this.GetQuariDorLocationId(this.DataExchangeIdentifier).ToString()));
		}
		private async void DisplayPharmacyHoursAlertClicked(System.Object sender, System.EventArgs e)
		{
			var location = RealmManager.Realm.All<Location>().ToList().FirstOrDefault(loc => loc.DataExchangeIdentifier.ToLower() == this.DataExchangeIdentifier.ToString().ToLower());
			await DisplayAlert(AppResources.MessagingScreen_Store_Hours, location.LocationHoursDescription, AppResources.Dismiss);
		}

		public async void LoadMoreMessageClicked(System.Object sender, System.EventArgs e)
		{
			await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(AppResources.LoadingMessage_LoadingNewMessages);
			var preSyncMessageCount = RealmManager.Realm.All<Message>().ToList()
													.Where(m => m.MessageAboutUsers.Any(u => u.PioneerRecordID.ToLower() == this.PioneerRecordId.ToString().ToLower()))
													.OrderBy(m => m.SentOn)
													.ToList().Count;

			DateTimeOffset? sentOn = RealmManager.Realm.All<Message>().ToList()
													.Where(m => m.MessageAboutUsers.Any(u => u.PioneerRecordID.ToLower() == this.PioneerRecordId.ToString().ToLower()))
													.OrderBy(m => m.SentOn)
													.ToList().FirstOrDefault()?.SentOn;

			MessagingCenter.Unsubscribe<Models.ServiceRequests.MessageCenterSenderClass, string>(this, "MessagesAddedOrDeleted");
			await SyncMessagesRequest.FetchAndSyncMessages(
				this.PioneerRecordId.ToString(),
				this.DataExchangeIdentifier.ToString(),
				sentOn: sentOn);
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
			var itemModel = (MessageItemModel)((((e as TappedEventArgs).Parameter as TextMessage) as ChatItem).Data);
			this.forwardNavigationOccured = true;
			await Navigation.PushAsync(new MessageAttachmentViewer(itemModel.Attachment, itemModel.AttachmentID));
		}
	}
}
