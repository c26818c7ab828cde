using FFImageLoading.Forms;
using NorveNex.UI.UIStandards;
using Telerik.XamarinForms.ConversationalUI;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MessagingScreen :UI.ReusableControls.EVVORIOThemedContentPage
    {
		private DataTemplate CreateIncomingMessageTemplate()
		{
			return new DataTemplate(() =>
			{
				var messageParentLayout = new Grid { StyleId = "MessageParentLayout" };
				var panGesture = new PanGestureRecognizer();
				panGesture.PanUpdated += OnPanUpdated;
				messageParentLayout.GestureRecognizers.Add(panGesture);

				var messageLayoutContainer = new Grid
				{
					StyleId = "MessageLayoutContainer",
					Margin = new Thickness(0, 10, 25, 0),
					ColumnSpacing = 0,
					RowSpacing = 0
				};
				messageLayoutContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				messageLayoutContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				messageLayoutContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				var pharmacyImageProfile = new StackLayout
				{
					StyleId = "PharmacyImageProfile",
					Margin = new Thickness(5, 0, 5, 0),
					VerticalOptions = LayoutOptions.Start
				};
				Grid.SetRowSpan(pharmacyImageProfile, 2);
				Grid.SetColumn(pharmacyImageProfile, 0);
				var showImageTrigger = new DataTrigger(typeof(StackLayout))
				{
					Binding = new Binding("Data.ShowEmployeeImage"),
					Value = "true"
				};
				showImageTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
				pharmacyImageProfile.Triggers.Add(showImageTrigger);

				var imageFrame = new Frame
				{
					Padding = new Thickness(0),
					CornerRadius = 25f,
					HasShadow = false,
					HeightRequest = 50,
					HorizontalOptions = LayoutOptions.End,
					IsClippedToBounds = true,
					WidthRequest = 50
				};
				var employeeImage = new CachedImage
				{
					Aspect = Aspect.AspectFill,
					DownsampleToViewSize = true,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Style = FindTemplateStyle("IncomingMessageDisplayInitialsImageStyle"),
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				imageFrame.Content = employeeImage;
				pharmacyImageProfile.Children.Add(imageFrame);
				messageLayoutContainer.Children.Add(pharmacyImageProfile);

				var pharmacyImageProfileInitials = new StackLayout
				{
					StyleId = "PharmacyImageProfileInitials",
					Margin = new Thickness(5, 0, 5, 0),
					VerticalOptions = LayoutOptions.Start
				};
				Grid.SetRowSpan(pharmacyImageProfileInitials, 2);
				Grid.SetColumn(pharmacyImageProfileInitials, 0);
				var hideInitialsTrigger = new DataTrigger(typeof(StackLayout))
				{
					Binding = new Binding("Data.ShowEmployeeImage"),
					Value = "true"
				};
				hideInitialsTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
				pharmacyImageProfileInitials.Triggers.Add(hideInitialsTrigger);

				var initialsFrame = new Frame
				{
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					BackgroundColor = ColorConstants.TextPrimaryColor,
					CornerRadius = 25f,
					HasShadow = false,
					HeightRequest = 50,
					HorizontalOptions = LayoutOptions.End,
					WidthRequest = 50
				};
				var initialsLabel = new Label
				{
					FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					TextColor = Color.White,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				initialsLabel.SetBinding(Label.TextProperty, "Data.DisplayInitials");
				initialsFrame.Content = initialsLabel;
				pharmacyImageProfileInitials.Children.Add(initialsFrame);
				messageLayoutContainer.Children.Add(pharmacyImageProfileInitials);

				var senderName = new Label
				{
					StyleId = "SenderName",
					Margin = new Thickness(5, 0, 0, 0),
					FontFamily = "Roboto",
					FontAttributes = FontAttributes.Bold,
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					Style = FindTemplateStyle("SenderName"),
					TextColor = ColorConstants.TextDarkColor1,
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetRow(senderName, 0);
				Grid.SetColumn(senderName, 1);
				messageLayoutContainer.Children.Add(senderName);

				var pharmacyMessage = new RadBorder
				{
					StyleId = "PharmacyMessage",
					Margin = new Thickness(0),
					BackgroundColor = ColorConstants.TextGrayColor1,
					CornerRadius = new Thickness(7),
					HorizontalOptions = LayoutOptions.Start
				};
				Grid.SetRow(pharmacyMessage, 1);
				Grid.SetColumn(pharmacyMessage, 1);
				var messageText = new Label
				{
					Margin = new Thickness(7),
					FontFamily = "Roboto",
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				messageText.SetBinding(Label.FormattedTextProperty, "Data.FormattedString");
				pharmacyMessage.Content = messageText;
				messageLayoutContainer.Children.Add(pharmacyMessage);

				messageParentLayout.Children.Add(messageLayoutContainer);

				var timeStamp = new Label
				{
					StyleId = "TimeStamp",
					FontFamily = "Roboto",
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					HorizontalOptions = LayoutOptions.End,
					Opacity = 0,
					TextColor = ColorConstants.TextGrayColor1,
					VerticalOptions = LayoutOptions.Center
				};
				timeStamp.SetBinding(Label.TextProperty, "Data.Time");
				messageParentLayout.Children.Add(timeStamp);

				return messageParentLayout;
			});
		}

		private Style FindTemplateStyle(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out object value))
			{
				return (Style)value;
			}
			return (Style)Application.Current.Resources[key];
		}
	}
}
