using Xamarin.Forms;
using FFImageLoading.Forms;
using NorveNex.UI.UIStandards;

namespace NorveNex.UI
{
	public partial class MessagingScreen : NorveNex.UI.ReusableControls.EVVORIOThemedContentPage
	{
		private View CreateOutgoingTextMessageView()
		{
			var messageParentLayout = new Grid
			{
				StyleId = "MessageParentLayout"
			};
			var messageLayoutContainer = new Grid
			{
				StyleId = "MessageLayoutContainer"
			};

			var panGestureRecognizer = new PanGestureRecognizer();
			panGestureRecognizer.PanUpdated += OnPanUpdated;
			messageParentLayout.GestureRecognizers.Add(panGestureRecognizer);

			var outgoingMessage = new Telerik.XamarinForms.Primitives.RadBorder
			{
				StyleId = "OutgoingMessage",
				Margin = new Thickness(75, 10, 3, 0),
				BackgroundColor = ColorConstants.TextPrimaryColor,
				CornerRadius = new Thickness(7),
				HorizontalOptions = LayoutOptions.End
			};

			var messageLabel = new Label
			{
				Margin = new Thickness(7),
				FontFamily = "Roboto",
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
			};
			messageLabel.SetBinding(Label.FormattedTextProperty, "Data.FormattedString");
			messageLabel.VerticalOptions = LayoutOptions.Center;

			outgoingMessage.Content = messageLabel;
			messageLayoutContainer.Children.Add(outgoingMessage);
			messageParentLayout.Children.Add(messageLayoutContainer);

			messageParentLayout.Children.Add(CreateTimeStampLabel());
			return messageParentLayout;
		}

		private View CreateOutgoingImageMessageView()
		{
			var messageParentLayout = new Grid
			{
				StyleId = "MessageParentLayout"
			};
			var messageLayoutContainer = new Grid
			{
				StyleId = "MessageLayoutContainer"
			};

			var panGestureRecognizer = new PanGestureRecognizer();
			panGestureRecognizer.PanUpdated += OnPanUpdated;
			messageParentLayout.GestureRecognizers.Add(panGestureRecognizer);

			var outgoingMessage = new Telerik.XamarinForms.Primitives.RadBorder
			{
				StyleId = "OutgoingMessage",
				Margin = new Thickness(75, 10, 3, 0),
				BackgroundColor = ColorConstants.TextGrayColor1,
				CornerRadius = new Thickness(7),
				HeightRequest = 175,
				HorizontalOptions = LayoutOptions.End,
				WidthRequest = 175
			};

			var messageImagePreview = new CachedImage
			{
				StyleId = "MessageImagePreview",
				Aspect = Aspect.AspectFill,
				DownsampleToViewSize = true
			};
			messageImagePreview.SetBinding(CachedImage.SourceProperty, "Data.AttachmentPlaceholder");
			messageImagePreview.LoadingPlaceholder = ImageSource.FromFile("ImageLoading.png");

			var tapGestureRecognizer = new TapGestureRecognizer
			{
				NumberOfTapsRequired = 1
			};
			tapGestureRecognizer.Tapped += OpenAttachmentViewer;
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			messageImagePreview.GestureRecognizers.Add(tapGestureRecognizer);

			outgoingMessage.Content = messageImagePreview;
			messageLayoutContainer.Children.Add(outgoingMessage);
			messageParentLayout.Children.Add(messageLayoutContainer);

			messageParentLayout.Children.Add(CreateTimeStampLabel());
			return messageParentLayout;
		}

		private Label CreateTimeStampLabel()
		{
			var timeStamp = new Label
			{
				StyleId = "TimeStamp",
				FontFamily = "Roboto",
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				HorizontalOptions = LayoutOptions.End,
				Opacity = 0
			};
			timeStamp.SetBinding(Label.TextProperty, "Data.Time");
			timeStamp.TextColor = ColorConstants.TextGrayColor1;
			timeStamp.VerticalOptions = LayoutOptions.Center;
			return timeStamp;
		}
	}
}
