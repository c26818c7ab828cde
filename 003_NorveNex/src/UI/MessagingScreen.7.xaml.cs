namespace NorveNex.UI
{
    using FFImageLoading.Forms;
    using NorveNex.UI.UIStandards;
    using Telerik.XamarinForms.Primitives;
    using Xamarin.Forms;

    public partial class MessagingScreen
    {
        #region Incoming Image Message Template

        internal DataTemplate IncomingImageMessageTemplate => new DataTemplate(LoadIncomingImageMessageTemplate);

        private object LoadIncomingImageMessageTemplate()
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
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            // Pharmacy profile picture, shown when the employee image applies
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

            var profileImageFrame = new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 25f,
                HasShadow = false,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.End,
                IsClippedToBounds = true,
                WidthRequest = 50
            };

            var profileImage = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            profileImage.Style = FindStyle("IncomingMessageDisplayInitialsImageStyle");
            profileImage.VerticalOptions = LayoutOptions.FillAndExpand;

            profileImageFrame.Content = profileImage;
            pharmacyImageProfile.Children.Add(profileImageFrame);
            messageLayoutContainer.Children.Add(pharmacyImageProfile);

            // Pharmacy initials, hidden when the employee image applies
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
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            initialsLabel.SetBinding(Label.TextProperty, new Binding("Data.DisplayInitials"));
            initialsLabel.TextColor = Color.White;
            initialsLabel.VerticalOptions = LayoutOptions.CenterAndExpand;

            initialsFrame.Content = initialsLabel;
            pharmacyImageProfileInitials.Children.Add(initialsFrame);
            messageLayoutContainer.Children.Add(pharmacyImageProfileInitials);

            // Sender name
            var senderName = new Label
            {
                StyleId = "SenderName",
                Margin = new Thickness(5, 0, 0, 0),
                FontFamily = "Roboto",
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            Grid.SetRow(senderName, 0);
            Grid.SetColumn(senderName, 1);
            senderName.Style = FindStyle("SenderName");
            senderName.TextColor = ColorConstants.TextDarkColor1;
            senderName.VerticalOptions = LayoutOptions.Center;
            messageLayoutContainer.Children.Add(senderName);

            // Attachment preview
            var pharmacyMessage = new RadBorder
            {
                StyleId = "PharmacyMessage",
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = ColorConstants.TextGrayColor1,
                CornerRadius = new Thickness(7),
                HeightRequest = 175,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 175
            };
            Grid.SetRow(pharmacyMessage, 1);
            Grid.SetColumn(pharmacyMessage, 1);

            var messageImagePreview = new CachedImage
            {
                StyleId = "MessageImagePreview",
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true
            };
            messageImagePreview.SetBinding(CachedImage.SourceProperty, new Binding("Data.AttachmentPlaceholder"));
            messageImagePreview.LoadingPlaceholder = "ImageLoading.png";

            var openAttachmentGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            openAttachmentGesture.Tapped += OpenAttachmentViewer;
            openAttachmentGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            messageImagePreview.GestureRecognizers.Add(openAttachmentGesture);

            pharmacyMessage.Content = messageImagePreview;
            messageLayoutContainer.Children.Add(pharmacyMessage);
            messageParentLayout.Children.Add(messageLayoutContainer);

            // Time stamp
            var timeStamp = new Label
            {
                StyleId = "TimeStamp",
                FontFamily = "Roboto",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                Opacity = 0
            };
            timeStamp.SetBinding(Label.TextProperty, new Binding("Data.Time"));
            timeStamp.TextColor = ColorConstants.TextGrayColor1;
            timeStamp.VerticalOptions = LayoutOptions.Center;
            messageParentLayout.Children.Add(timeStamp);

            return messageParentLayout;
        }

        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var resource))
                return resource as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out resource))
                return resource as Style;
            return null;
        }

        #endregion
    }
}
