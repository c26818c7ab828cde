using FFImageLoading.Forms;
using NorveNex.UI.Messaging;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using Telerik.XamarinForms.ConversationalUI;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NorveNex.UI
{
    public partial class MessagingScreen : EVVORIOThemedContentPage
    {
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;

            var converter = new MessageItemModelConverter();
            resources.Add("MessageItemModelConverter", converter);

            var incomingMessageDisplayInitialsImageStyle = new Style(typeof(CachedImage));
            incomingMessageDisplayInitialsImageStyle.Setters.Add(new Setter
            {
                Property = CachedImage.SourceProperty,
                Value = new Binding("Author.Avatar")
            });
            resources.Add("IncomingMessageDisplayInitialsImageStyle", incomingMessageDisplayInitialsImageStyle);

            var senderName = new Style(typeof(Label));
            senderName.Setters.Add(new Setter
            {
                Property = Label.TextProperty,
                Value = new Binding("Author.Name")
            });
            resources.Add("SenderName", senderName);

            var pharmacyMessageTemplate = new DataTemplate();
            ((IDataTemplate)pharmacyMessageTemplate).LoadTemplate = new PharmacyMessageTemplateLoader
            {
                parentValues = new object[] { pharmacyMessageTemplate, resources, this },
                root = this
            }.LoadDataTemplate;
            resources.Add("PharmacyMessageTemplate", pharmacyMessageTemplate);

            var pharmacyImageMessageTemplate = new DataTemplate();
            ((IDataTemplate)pharmacyImageMessageTemplate).LoadTemplate = new PharmacyImageMessageTemplateLoader
            {
                parentValues = new object[] { pharmacyImageMessageTemplate, resources, this },
                root = this
            }.LoadDataTemplate;
            resources.Add("PharmacyImageMessageTemplate", pharmacyImageMessageTemplate);

            var pharmacyPdfOrTxtMessageTemplate = new DataTemplate();
            ((IDataTemplate)pharmacyPdfOrTxtMessageTemplate).LoadTemplate = new PharmacyPdfOrTxtMessageTemplateLoader
            {
                parentValues = new object[] { pharmacyPdfOrTxtMessageTemplate, resources, this },
                root = this
            }.LoadDataTemplate;
            resources.Add("PharmacyPdfOrTxtMessageTemplate", pharmacyPdfOrTxtMessageTemplate);

            SendingOutgoingMessageTemplate = new DataTemplate();
            ((IDataTemplate)SendingOutgoingMessageTemplate).LoadTemplate = new SendingOutgoingMessageTemplateLoader
            {
                parentValues = new object[] { SendingOutgoingMessageTemplate, resources, this },
                root = this
            }.LoadDataTemplate;
            resources.Add("SendingOutgoingMessageTemplate", SendingOutgoingMessageTemplate);

            OutgoingMessageTemplate = new DataTemplate();
            ((IDataTemplate)OutgoingMessageTemplate).LoadTemplate = new OutgoingMessageTemplateLoader
            {
                parentValues = new object[] { OutgoingMessageTemplate, resources, this },
                root = this
            }.LoadDataTemplate;
            resources.Add("OutgoingMessageTemplate", OutgoingMessageTemplate);

            OutgoingImageMessageTemplate = new DataTemplate();
            ((IDataTemplate)OutgoingImageMessageTemplate).LoadTemplate = new OutgoingImageMessageTemplateLoader
            {
                parentValues = new object[] { OutgoingImageMessageTemplate, resources, this },
                root = this
            }.LoadDataTemplate;
            resources.Add("OutgoingImageMessageTemplate", OutgoingImageMessageTemplate);

            SendingOutgoingImageMessageTemplate = new DataTemplate();
            ((IDataTemplate)SendingOutgoingImageMessageTemplate).LoadTemplate = new SendingOutgoingImageMessageTemplateLoader
            {
                parentValues = new object[] { SendingOutgoingImageMessageTemplate, resources, this },
                root = this
            }.LoadDataTemplate;
            resources.Add("SendingOutgoingImageMessageTemplate", SendingOutgoingImageMessageTemplate);

            FailedToSendOutgoingImageMessageTemplate = new DataTemplate();
            ((IDataTemplate)FailedToSendOutgoingImageMessageTemplate).LoadTemplate = new FailedToSendOutgoingImageMessageTemplateLoader
            {
                parentValues = new object[] { FailedToSendOutgoingImageMessageTemplate, resources, this },
                root = this
            }.LoadDataTemplate;
            resources.Add("FailedToSendOutgoingImageMessageTemplate", FailedToSendOutgoingImageMessageTemplate);

            var failedToSendMessageTemplate = new DataTemplate();
            ((IDataTemplate)failedToSendMessageTemplate).LoadTemplate = new FailedToSendMessageTemplateLoader
            {
                parentValues = new object[] { failedToSendMessageTemplate, resources, this },
                root = this
            }.LoadDataTemplate;
            resources.Add("FailedToSendMessageTemplate", failedToSendMessageTemplate);

            var timeBreakMessageTemplate = new DataTemplate();
            ((IDataTemplate)timeBreakMessageTemplate).LoadTemplate = new TimeBreakMessageTemplateLoader
            {
                parentValues = new object[] { timeBreakMessageTemplate, resources, this },
                root = this
            }.LoadDataTemplate;
            resources.Add("TimeBreakMessageTemplate", timeBreakMessageTemplate);

            var loadMoreMessagesTemplate = new DataTemplate();
            ((IDataTemplate)loadMoreMessagesTemplate).LoadTemplate = new LoadMoreMessagesTemplateLoader
            {
                parentValues = new object[] { loadMoreMessagesTemplate, resources, this },
                root = this
            }.LoadDataTemplate;
            resources.Add("LoadMoreMessagesTemplate", loadMoreMessagesTemplate);

            var customChatItemTemplateSelector = new CustomChatItemTemplateSelector
            {
                FailedToSendMessageTemplate = failedToSendMessageTemplate,
                FailedToSendOutgoingImageMessageTemplate = FailedToSendOutgoingImageMessageTemplate,
                LoadMoreMessagesTemplate = loadMoreMessagesTemplate,
                OutgoingImageMessageTemplate = OutgoingImageMessageTemplate,
                OutgoingMessageTemplate = OutgoingMessageTemplate,
                PharmacyImageMessageTemplate = pharmacyImageMessageTemplate,
                PharmacyMessageTemplate = pharmacyMessageTemplate,
                PharmacyPdfOrTxtMessageTemplate = pharmacyPdfOrTxtMessageTemplate,
                SendingOutgoingImageMessageTemplate = SendingOutgoingImageMessageTemplate,
                SendingOutgoingMessageTemplate = SendingOutgoingMessageTemplate,
                TimeBreakMessageTemplate = timeBreakMessageTemplate
            };
            resources.Add("CustomChatItemTemplateSelector", customChatItemTemplateSelector);

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            NavigationPage.SetHasBackButton(this, false);
            SetValue(ThemeProperty, ThemeManager.Theme.ThemeBlue);

            // Title bar
            var titleGrid = new Grid
            {
                RowSpacing = 0d,
                ColumnSpacing = 0d
            };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            BackButtonRow = new ColumnDefinition { Width = new GridLength(60) };
            titleGrid.ColumnDefinitions.Add(BackButtonRow);
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(44) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });

            BackButton = new ImageButton
            {
                StyleId = "BackButton",
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                HeightRequest = 45d,
                HorizontalOptions = LayoutOptions.Start,
                Source = "ic_back_arrow_white.png",
                WidthRequest = 60d,
                Padding = new Thickness(0, 5, 40, 5)
            };
            Grid.SetRow(BackButton, 0);
            Grid.SetColumn(BackButton, 0);
            BackButton.Clicked += BackButtonClicked;
            titleGrid.Children.Add(BackButton);

            var pharmacyImageFrame = new Frame
            {
                Padding = new Thickness(0),
                CornerRadius = 22f,
                HasShadow = false,
                HeightRequest = 44d,
                HorizontalOptions = LayoutOptions.End,
                IsClippedToBounds = true,
                WidthRequest = 44d,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };
            Grid.SetRow(pharmacyImageFrame, 0);
            Grid.SetColumn(pharmacyImageFrame, 1);
            PharmacyImage = new Image
            {
                StyleId = "PharmacyImage",
                InputTransparent = true,
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Source = "ic_pharmacy.png",
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            pharmacyImageFrame.Content = PharmacyImage;
            titleGrid.Children.Add(pharmacyImageFrame);

            PharmacyInformation = new StackLayout
            {
                StyleId = "PharmacyInformation",
                Margin = new Thickness(5, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(PharmacyInformation, 0);
            Grid.SetColumn(PharmacyInformation, 2);

            PharmacyName = new Label
            {
                StyleId = "PharmacyName",
                Margin = new Thickness(0, 0, 0, 0),
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            PharmacyName.SetValue(Label.FontProperty, new FontTypeConverter().ConvertFromInvariantString("14"));
            PharmacyInformation.Children.Add(PharmacyName);

            PharmacyAddress = new Label
            {
                StyleId = "PharmacyAddress",
                Margin = new Thickness(0, -8, 0, 15),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            PharmacyAddress.SetValue(Label.FontProperty, new FontTypeConverter().ConvertFromInvariantString("10"));
            PharmacyInformation.Children.Add(PharmacyAddress);
            titleGrid.Children.Add(PharmacyInformation);

            MoreInformationButton = new ImageButton
            {
                StyleId = "MoreInformationButton",
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                HeightRequest = 45d,
                HorizontalOptions = LayoutOptions.End,
                Source = "ic_info.png",
                BackgroundColor = Color.Transparent,
                WidthRequest = 45d,
                Padding = new Thickness(10, 10, 10, 10)
            };
            Grid.SetRow(MoreInformationButton, 0);
            Grid.SetColumn(MoreInformationButton, 3);
            MoreInformationButton.Clicked += OpenPharmacyInfoClickedAsync;
            titleGrid.Children.Add(MoreInformationButton);

            NavigationPage.SetTitleView(this, titleGrid);

            var customRadChatControlTemplate = new ControlTemplate();
            ((IDataTemplate)customRadChatControlTemplate).LoadTemplate = new CustomRadChatControlTemplateLoader
            {
                parentValues = new object[] { customRadChatControlTemplate, this },
                root = this
            }.LoadDataTemplate;
            Resources.Add("CustomRadChatControlTemplate", customRadChatControlTemplate);

            // Page content
            MessagingScreenGridLayout = new Grid
            {
                StyleId = "MessagingScreenGridLayout",
                RowSpacing = 0d
            };
            MessagingScreenGridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            MessagingScreenGridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            MessagingScreenGridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            MessagingScreenGridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            MessagingScreenGridLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            DismissKeyboard = new Entry
            {
                StyleId = "DismissKeyboard",
                IsVisible = false
            };
            MessagingScreenGridLayout.Children.Add(DismissKeyboard);

            PharmacyStatusBackground = new StackLayout
            {
                StyleId = "PharmacyStatusBackground",
                BackgroundColor = ColorConstants.NavigationBarPrimaryColor,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0),
                Spacing = 0d,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30d
            };
            Grid.SetRow(PharmacyStatusBackground, 0);

            PharmacyStatus = new Grid
            {
                StyleId = "PharmacyStatus",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                ColumnSpacing = 10d
            };
            PharmacyStatus.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            PharmacyStatus.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            PharmacyStatus.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var pharmacyStatusTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            pharmacyStatusTap.Tapped += DisplayPharmacyHoursAlertClicked;
            PharmacyStatus.GestureRecognizers.Add(pharmacyStatusTap);

            StatusCircle = new Frame
            {
                StyleId = "StatusCircle",
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                CornerRadius = 8f,
                HeightRequest = 16d,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 16d,
                HasShadow = false
            };
            Grid.SetRow(StatusCircle, 0);
            Grid.SetColumn(StatusCircle, 0);
            PharmacyStatus.Children.Add(StatusCircle);

            OpenStatus = new Label
            {
                StyleId = "OpenStatus",
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(OpenStatus, 0);
            Grid.SetColumn(OpenStatus, 1);
            PharmacyStatus.Children.Add(OpenStatus);

            PharmacyStatusBackground.Children.Add(PharmacyStatus);
            MessagingScreenGridLayout.Children.Add(PharmacyStatusBackground);

            Row1 = new StackLayout
            {
                StyleId = "Row1",
                HeightRequest = 35d,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(Row1, 2);

            AboutLabel = new Label
            {
                StyleId = "AboutLabel",
                Margin = new Thickness(10, 0, 0, 0),
                Text = "About: ",
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            Row1.Children.Add(AboutLabel);

            PatientName = new Label
            {
                StyleId = "PatientName",
                HorizontalOptions = LayoutOptions.Fill,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            PatientName.SetValue(Label.FontProperty, new FontTypeConverter().ConvertFromInvariantString("Bold"));
            Row1.Children.Add(PatientName);
            MessagingScreenGridLayout.Children.Add(Row1);

            chat = new NorveNexRadChat
            {
                StyleId = "chat",
                BackgroundColor = ColorConstants.TextfieldLightColor,
                ControlTemplate = customRadChatControlTemplate,
                ItemConverter = converter,
                ItemTemplateSelector = customChatItemTemplateSelector,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(chat, 3);
            chat.SetBinding(RadChat.AuthorProperty, new Binding("MessageAuthor"));
            chat.BindingContext = new ChatViewModel();
            MessagingScreenGridLayout.Children.Add(chat);

            Content = MessagingScreenGridLayout;
        }
    }
}
