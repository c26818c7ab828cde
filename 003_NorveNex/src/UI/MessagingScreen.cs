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

        // Named elements of the page, set by InitializeComponent.
        private ColumnDefinition BackButtonRow;
        private ImageButton BackButton;
        private Image PharmacyImage;
        private StackLayout PharmacyInformation;
        private Label PharmacyName;
        private Label PharmacyAddress;
        private ImageButton MoreInformationButton;
        private Grid MessagingScreenGridLayout;
        private Entry DismissKeyboard;
        private StackLayout PharmacyStatusBackground;
        private Grid PharmacyStatus;
        private Frame StatusCircle;
        private Label OpenStatus;
        private StackLayout Row1;
        private Label AboutLabel;
        private Label PatientName;
        private NorveNexRadChat chat;
        private DataTemplate SendingOutgoingMessageTemplate;
        private DataTemplate OutgoingMessageTemplate;
        private DataTemplate OutgoingImageMessageTemplate;
        private DataTemplate SendingOutgoingImageMessageTemplate;
        private DataTemplate FailedToSendOutgoingImageMessageTemplate;

        // Loaders of the page's templates: each builds one chat row (or the chat's control template) from the builders below.
        private sealed class PharmacyMessageTemplateLoader
        {
            internal object[] parentValues;
            internal MessagingScreen root;
            internal object LoadDataTemplate() => root.CreateIncomingMessageTemplate().CreateContent();
        }

        private sealed class PharmacyImageMessageTemplateLoader
        {
            internal object[] parentValues;
            internal MessagingScreen root;
            internal object LoadDataTemplate() => root.LoadIncomingImageMessageTemplate();
        }

        private sealed class PharmacyPdfOrTxtMessageTemplateLoader
        {
            internal object[] parentValues;
            internal MessagingScreen root;
            internal object LoadDataTemplate() => root.LoadDataTemplate();
        }

        private sealed class SendingOutgoingMessageTemplateLoader
        {
            internal object[] parentValues;
            internal MessagingScreen root;
            internal object LoadDataTemplate() => root.CreateSendingMessageLayout();
        }

        private sealed class OutgoingMessageTemplateLoader
        {
            internal object[] parentValues;
            internal MessagingScreen root;
            internal object LoadDataTemplate() => root.CreateOutgoingTextMessageView();
        }

        private sealed class OutgoingImageMessageTemplateLoader
        {
            internal object[] parentValues;
            internal MessagingScreen root;
            internal object LoadDataTemplate() => root.CreateOutgoingImageMessageView();
        }

        private sealed class SendingOutgoingImageMessageTemplateLoader
        {
            internal object[] parentValues;
            internal MessagingScreen root;
            internal object LoadDataTemplate() => root.CreateOutgoingAttachmentSendingView();
        }

        // A text message that could not be sent: a red bubble, tapped to send it again.
        private sealed class FailedToSendMessageTemplateLoader
        {
            internal object[] parentValues;
            internal MessagingScreen root;

            internal object LoadDataTemplate()
            {
                var messageParentLayout = new Grid { StyleId = "MessageParentLayout", Margin = new Thickness(0, 10, 5, 0) };
                var nameScope = new NameScope();
                NameScope.SetNameScope(messageParentLayout, nameScope);

                var panGesture = new PanGestureRecognizer();
                panGesture.PanUpdated += root.OnPanUpdated;
                messageParentLayout.GestureRecognizers.Add(panGesture);
                var retryGesture = new TapGestureRecognizer();
                retryGesture.Tapped += root.RetryActionTap;
                retryGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Data");
                messageParentLayout.GestureRecognizers.Add(retryGesture);

                var messageLayoutContainer = new Grid { StyleId = "MessageLayoutContainer" };
                var messageLabel = new Label
                {
                    FontFamily = "Roboto",
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center
                };
                messageLabel.SetBinding(Label.FormattedTextProperty, "Data.FormattedString");
                messageLayoutContainer.Children.Add(new Telerik.XamarinForms.Primitives.RadBorder
                {
                    StyleId = "OutgoingMessage",
                    BackgroundColor = Color.Red,
                    CornerRadius = new Thickness(7),
                    HorizontalOptions = LayoutOptions.End,
                    Content = new StackLayout { Margin = new Thickness(7), Orientation = StackOrientation.Horizontal, Children = { messageLabel } }
                });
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

                ((INameScope)nameScope).RegisterName("MessageParentLayout", messageParentLayout);
                ((INameScope)nameScope).RegisterName("MessageLayoutContainer", messageLayoutContainer);
                ((INameScope)nameScope).RegisterName("TimeStamp", timeStamp);
                return messageParentLayout;
            }
        }

        // The date that starts a new day of messages, centred in grey.
        private sealed class TimeBreakMessageTemplateLoader
        {
            internal object[] parentValues;
            internal MessagingScreen root;

            internal object LoadDataTemplate()
            {
                var dateLabel = new Label
                {
                    FontFamily = "Roboto",
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = ColorConstants.TextGrayColor2
                };
                dateLabel.SetBinding(Label.TextProperty, nameof(TextMessage.Text));
                return new Grid { Margin = new Thickness(10, 10, 10, 0), Children = { dateLabel } };
            }
        }

        // The row above the oldest message that fetches older ones.
        private sealed class LoadMoreMessagesTemplateLoader
        {
            internal object[] parentValues;
            internal MessagingScreen root;

            internal object LoadDataTemplate()
            {
                var loadMoreButton = new Button
                {
                    Margin = new Thickness(5, 0, 5, 0),
                    BackgroundColor = ColorConstants.ButtonGrayColor2,
                    Text = "Load More Messages",
                    FontFamily = "Roboto",
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.Center
                };
                loadMoreButton.Clicked += root.LoadMoreMessageClicked;
                return new Grid { Margin = new Thickness(10, 0, 10, 0), Children = { loadMoreButton } };
            }
        }

        private sealed class CustomRadChatControlTemplateLoader
        {
            internal object[] parentValues;
            internal MessagingScreen root;
            internal object LoadDataTemplate() => root.CreateChatTemplateLayout();
        }
    }
}

// The rest of the page, one block per former piece, each with the usings it was written against.
namespace NorveNex.UI
{
    using System;
    using System.IO;
    using System.Timers;
    using NorveNex.Models;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using NorveNex.UI.ReusableControls;
    using Telerik.XamarinForms.Common;
    using Telerik.XamarinForms.ConversationalUI;
    using FFImageLoading.Forms;
    using NorveNex.UI.UIStandards;
    using Telerik.XamarinForms.Primitives;
    using System.Linq;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagingScreen : EVVORIOThemedContentPage
    {

        public MessagingScreen()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                Serilog.Log.Error("Error during initializing Messaging Screen {error}, stacktrace: {stackTrace}", ex.Message, ex.StackTrace);
            }
        }
         

        #region [Telerik CV Messaging]
   
        //Read Message data template
        object LoadDataTemplate() {
            var messagingscreen_loaddatatemplate_panguesturecognizer2 = new PanGestureRecognizer();
            messagingscreen_loaddatatemplate_panguesturecognizer2.PanUpdated += (sender, e) =>
            {
                OnPanUpdated(sender, e);
            };

            var root = new Grid { StyleId = "MessageParentLayout" };
            Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(root, nameScope);
            nameScope.RegisterName("MessageParentLayout", root);

            IServiceProvider StyleServiceProvider(params object[] targetAndParents)
            {
                var serviceProvider = new Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
                serviceProvider.Add(typeof(IProvideValueTarget), new Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(targetAndParents.Concat(new object[] { this }).ToArray(), VisualElement.StyleProperty, nameScope));
                return serviceProvider;
            }

            root.GestureRecognizers.Add(messagingscreen_loaddatatemplate_panguesturecognizer2);
            var messagingscreen_loaddatatemplate_grid2 = new Grid { StyleId = "MessageLayoutContainer" };
            nameScope.RegisterName("MessageLayoutContainer", messagingscreen_loaddatatemplate_grid2);
            messagingscreen_loaddatatemplate_grid2.Margin = new Thickness(0, 10, 25, 0);
            messagingscreen_loaddatatemplate_grid2.ColumnSpacing = 0;
            messagingscreen_loaddatatemplate_grid2.RowSpacing = 0;
            var messagingscreen_loaddatatemplate_rowdefinition2 = new RowDefinition();
            messagingscreen_loaddatatemplate_rowdefinition2.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto");
            messagingscreen_loaddatatemplate_grid2.RowDefinitions.Add(messagingscreen_loaddatatemplate_rowdefinition2);
            var messagingscreen_loaddatatemplate_rowdefinition3 = new RowDefinition();
            messagingscreen_loaddatatemplate_rowdefinition3.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto");
            messagingscreen_loaddatatemplate_grid2.RowDefinitions.Add(messagingscreen_loaddatatemplate_rowdefinition3);
            var messagingscreen_loaddatatemplate_columndefinition3 = new ColumnDefinition();
            messagingscreen_loaddatatemplate_columndefinition3.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto");
            messagingscreen_loaddatatemplate_grid2.ColumnDefinitions.Add(messagingscreen_loaddatatemplate_columndefinition3);
            var messagingscreen_loaddatatemplate_stacklayout2 = new StackLayout { StyleId = "PharmacyImageProfile" };
            nameScope.RegisterName("PharmacyImageProfile", messagingscreen_loaddatatemplate_stacklayout2);
            messagingscreen_loaddatatemplate_stacklayout2.SetValue(Grid.RowSpanProperty, 2);
            messagingscreen_loaddatatemplate_stacklayout2.SetValue(Grid.ColumnProperty, 0);
            messagingscreen_loaddatatemplate_stacklayout2.Margin = new Thickness(5, 0, 5, 0);
            messagingscreen_loaddatatemplate_stacklayout2.VerticalOptions = LayoutOptions.Start;
            var messagingscreen_loaddatatemplate_binding3 = new Binding();
            messagingscreen_loaddatatemplate_binding3.Path = "Data.ShowEmployeeImage";
            var messagingscreen_loaddatatemplate_datatrigger4 = new DataTrigger(typeof(StackLayout));
            messagingscreen_loaddatatemplate_datatrigger4.Binding = messagingscreen_loaddatatemplate_binding3;
            messagingscreen_loaddatatemplate_datatrigger4.Value = "true";
            var messagingscreen_loaddatatemplate_setter4 = new Setter();
            messagingscreen_loaddatatemplate_setter4.Property = VisualElement.IsVisibleProperty;
            messagingscreen_loaddatatemplate_setter4.Value = "True";
            messagingscreen_loaddatatemplate_setter4.Value = new VisualElement.VisibilityConverter().ConvertFromInvariantString("True");
            messagingscreen_loaddatatemplate_datatrigger4.Setters.Add(messagingscreen_loaddatatemplate_setter4);
            messagingscreen_loaddatatemplate_stacklayout2.Triggers.Add(messagingscreen_loaddatatemplate_datatrigger4);
            var messagingscreen_loaddatatemplate_frame3 = new Frame();
            messagingscreen_loaddatatemplate_frame3.Padding = new Thickness(0, 0, 0, 0);
            messagingscreen_loaddatatemplate_frame3.CornerRadius = 25F;
            messagingscreen_loaddatatemplate_frame3.HasShadow = false;
            messagingscreen_loaddatatemplate_frame3.HeightRequest = 50;
            messagingscreen_loaddatatemplate_frame3.HorizontalOptions = LayoutOptions.End;
            messagingscreen_loaddatatemplate_frame3.IsClippedToBounds = true;
            messagingscreen_loaddatatemplate_frame3.WidthRequest = 50;
            var messagingscreen_loaddatatemplate_cachedimage4 = new CachedImage();
            messagingscreen_loaddatatemplate_cachedimage4.Aspect = Aspect.AspectFill;
            messagingscreen_loaddatatemplate_cachedimage4.DownsampleToViewSize = true;
            messagingscreen_loaddatatemplate_cachedimage4.HorizontalOptions = LayoutOptions.FillAndExpand;
            var messagingscreen_loaddatatemplate_staticresourceextension4 = new StaticResourceExtension();
            messagingscreen_loaddatatemplate_staticresourceextension4.Key = "IncomingMessageDisplayInitialsImageStyle";
            messagingscreen_loaddatatemplate_cachedimage4.Style = (Xamarin.Forms.Style)messagingscreen_loaddatatemplate_staticresourceextension4.ProvideValue(StyleServiceProvider(messagingscreen_loaddatatemplate_cachedimage4, messagingscreen_loaddatatemplate_frame3, messagingscreen_loaddatatemplate_stacklayout2, messagingscreen_loaddatatemplate_grid2, root));
            messagingscreen_loaddatatemplate_cachedimage4.VerticalOptions = LayoutOptions.FillAndExpand;
            messagingscreen_loaddatatemplate_frame3.Content = messagingscreen_loaddatatemplate_cachedimage4;
            messagingscreen_loaddatatemplate_stacklayout2.Children.Add(messagingscreen_loaddatatemplate_frame3);
            messagingscreen_loaddatatemplate_grid2.Children.Add(messagingscreen_loaddatatemplate_stacklayout2);
            var messagingscreen_loaddatatemplate_stacklayout3 = new StackLayout { StyleId = "PharmacyImageProfileInitials" };
            nameScope.RegisterName("PharmacyImageProfileInitials", messagingscreen_loaddatatemplate_stacklayout3);
            messagingscreen_loaddatatemplate_stacklayout3.SetValue(Grid.RowSpanProperty, 2);
            messagingscreen_loaddatatemplate_stacklayout3.SetValue(Grid.ColumnProperty, 0);
            messagingscreen_loaddatatemplate_stacklayout3.Margin = new Thickness(5, 0, 5, 0);
            messagingscreen_loaddatatemplate_stacklayout3.VerticalOptions = LayoutOptions.Start;
            var messagingscreen_loaddatatemplate_binding5 = new Binding();
            messagingscreen_loaddatatemplate_binding5.Path = "Data.ShowEmployeeImage";
            var messagingscreen_loaddatatemplate_datatrigger5 = new DataTrigger(typeof(StackLayout));
            messagingscreen_loaddatatemplate_datatrigger5.Binding = messagingscreen_loaddatatemplate_binding5;
            messagingscreen_loaddatatemplate_datatrigger5.Value = "true";
            var messagingscreen_loaddatatemplate_setter5 = new Setter();
            messagingscreen_loaddatatemplate_setter5.Property = VisualElement.IsVisibleProperty;
            messagingscreen_loaddatatemplate_setter5.Value = "false";
            messagingscreen_loaddatatemplate_setter5.Value = new VisualElement.VisibilityConverter().ConvertFromInvariantString("false");
            messagingscreen_loaddatatemplate_datatrigger5.Setters.Add(messagingscreen_loaddatatemplate_setter5);
            messagingscreen_loaddatatemplate_stacklayout3.Triggers.Add(messagingscreen_loaddatatemplate_datatrigger5);
            var messagingscreen_loaddatatemplate_frame4 = new Frame();
            messagingscreen_loaddatatemplate_frame4.Margin = new Thickness(0, 0, 0, 0);
            messagingscreen_loaddatatemplate_frame4.Padding = new Thickness(0, 0, 0, 0);
            messagingscreen_loaddatatemplate_frame4.BackgroundColor = ColorConstants.TextPrimaryColor;
            messagingscreen_loaddatatemplate_frame4.CornerRadius = 25F;
            messagingscreen_loaddatatemplate_frame4.HasShadow = false;
            messagingscreen_loaddatatemplate_frame4.HeightRequest = 50;
            messagingscreen_loaddatatemplate_frame4.HorizontalOptions = LayoutOptions.End;
            messagingscreen_loaddatatemplate_frame4.WidthRequest = 50;
            var messagingscreen_loaddatatemplate_label3 = new Label();
            messagingscreen_loaddatatemplate_label3.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Large");
            messagingscreen_loaddatatemplate_label3.HorizontalOptions = LayoutOptions.CenterAndExpand;
            var messagingscreen_loaddatatemplate_binding6 = new Binding();
            messagingscreen_loaddatatemplate_binding6.Path = "Data.DisplayInitials";
            messagingscreen_loaddatatemplate_label3.SetBinding(Label.TextProperty, messagingscreen_loaddatatemplate_binding6);
            messagingscreen_loaddatatemplate_label3.TextColor = Color.White;
            messagingscreen_loaddatatemplate_label3.VerticalOptions = LayoutOptions.CenterAndExpand;
            messagingscreen_loaddatatemplate_frame4.Content = messagingscreen_loaddatatemplate_label3;
            messagingscreen_loaddatatemplate_stacklayout3.Children.Add(messagingscreen_loaddatatemplate_frame4);
            messagingscreen_loaddatatemplate_grid2.Children.Add(messagingscreen_loaddatatemplate_stacklayout3);
            var messagingscreen_loaddatatemplate_label4 = new Label { StyleId = "SenderName" };
            nameScope.RegisterName("SenderName", messagingscreen_loaddatatemplate_label4);
            messagingscreen_loaddatatemplate_label4.SetValue(Grid.RowProperty, 0);
            messagingscreen_loaddatatemplate_label4.SetValue(Grid.ColumnProperty, 1);
            messagingscreen_loaddatatemplate_label4.Margin = new Thickness(5, 0, 0, 0);
            messagingscreen_loaddatatemplate_label4.Font = (Font)new FontTypeConverter().ConvertFromInvariantString("Roboto, Bold");
            messagingscreen_loaddatatemplate_label4.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium");
            var messagingscreen_loaddatatemplate_staticresourceextension5 = new StaticResourceExtension();
            messagingscreen_loaddatatemplate_staticresourceextension5.Key = "SenderName";
            messagingscreen_loaddatatemplate_label4.Style = (Xamarin.Forms.Style)messagingscreen_loaddatatemplate_staticresourceextension5.ProvideValue(StyleServiceProvider(messagingscreen_loaddatatemplate_label4, messagingscreen_loaddatatemplate_grid2, root));
            messagingscreen_loaddatatemplate_label4.TextColor = ColorConstants.TextDarkColor1;
            messagingscreen_loaddatatemplate_label4.VerticalOptions = LayoutOptions.Center;
            messagingscreen_loaddatatemplate_grid2.Children.Add(messagingscreen_loaddatatemplate_label4);
            var messagingscreen_loaddatatemplate_radborder3 = new RadBorder();
            messagingscreen_loaddatatemplate_radborder3.SetValue(Grid.RowProperty, 1);
            messagingscreen_loaddatatemplate_radborder3.SetValue(Grid.ColumnProperty, 1);
            messagingscreen_loaddatatemplate_radborder3.Margin = new Thickness(0, 0, 0, 0);
            messagingscreen_loaddatatemplate_radborder3.BackgroundColor = Color.White;
            messagingscreen_loaddatatemplate_radborder3.BorderColor = ColorConstants.TextGrayColor1;
            messagingscreen_loaddatatemplate_radborder3.BorderThickness = new Thickness(2, 2, 2, 2);
            messagingscreen_loaddatatemplate_radborder3.CornerRadius = new Thickness(7, 7, 7, 7);
            messagingscreen_loaddatatemplate_radborder3.HorizontalOptions = LayoutOptions.Start;
            var messagingscreen_loaddatatemplate_stacklayout4 = new StackLayout();
            messagingscreen_loaddatatemplate_stacklayout4.HorizontalOptions = LayoutOptions.Start;
            messagingscreen_loaddatatemplate_stacklayout4.Orientation = StackOrientation.Horizontal;
            var messagingscreen_loaddatatemplate_tapgesturerecognizer3 = new TapGestureRecognizer();
            messagingscreen_loaddatatemplate_tapgesturerecognizer3.NumberOfTapsRequired = 1;
            messagingscreen_loaddatatemplate_tapgesturerecognizer3.Tapped += OpenAttachmentViewerPdfOrTxt;
            messagingscreen_loaddatatemplate_stacklayout4.GestureRecognizers.Add(messagingscreen_loaddatatemplate_tapgesturerecognizer3);
            var messagingscreen_loaddatatemplate_cachedimage5 = new CachedImage();
            messagingscreen_loaddatatemplate_cachedimage5.Margin = new Thickness(10, 5, 10, 5);
            messagingscreen_loaddatatemplate_cachedimage5.Aspect = Aspect.AspectFill;
            messagingscreen_loaddatatemplate_cachedimage5.DownsampleToViewSize = true;
            messagingscreen_loaddatatemplate_cachedimage5.HorizontalOptions = LayoutOptions.Fill;
            messagingscreen_loaddatatemplate_cachedimage5.Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("PdfPreview.png");
            messagingscreen_loaddatatemplate_cachedimage5.VerticalOptions = LayoutOptions.Fill;
            messagingscreen_loaddatatemplate_cachedimage5.WidthRequest = 30;
            var messagingscreen_loaddatatemplate_binding7 = new Binding();
            messagingscreen_loaddatatemplate_binding7.Path = "Data.IsPDF";
            var messagingscreen_loaddatatemplate_datatrigger6 = new DataTrigger(typeof(CachedImage));
            messagingscreen_loaddatatemplate_datatrigger6.Binding = messagingscreen_loaddatatemplate_binding7;
            messagingscreen_loaddatatemplate_datatrigger6.Value = "false";
            var messagingscreen_loaddatatemplate_setter6 = new Setter();
            messagingscreen_loaddatatemplate_setter6.Property = CachedImage.SourceProperty;
            messagingscreen_loaddatatemplate_setter6.Value = "TextFilePreview.png";
            messagingscreen_loaddatatemplate_setter6.Value = new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("TextFilePreview.png");
            messagingscreen_loaddatatemplate_datatrigger6.Setters.Add(messagingscreen_loaddatatemplate_setter6);
            messagingscreen_loaddatatemplate_cachedimage5.Triggers.Add(messagingscreen_loaddatatemplate_datatrigger6);
            messagingscreen_loaddatatemplate_stacklayout4.Children.Add(messagingscreen_loaddatatemplate_cachedimage5);
            var messagingscreen_loaddatatemplate_stacklayout5 = new StackLayout();
            messagingscreen_loaddatatemplate_stacklayout5.HorizontalOptions = LayoutOptions.Start;
            messagingscreen_loaddatatemplate_stacklayout5.Orientation = StackOrientation.Vertical;
            messagingscreen_loaddatatemplate_stacklayout5.Spacing = 0;
            var messagingscreen_loaddatatemplate_label5 = new Label();
            messagingscreen_loaddatatemplate_label5.Margin = new Thickness(0, 5, 10, 0);
            messagingscreen_loaddatatemplate_label5.Font = (Font)new FontTypeConverter().ConvertFromInvariantString("Roboto, Bold");
            messagingscreen_loaddatatemplate_label5.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small");
            messagingscreen_loaddatatemplate_label5.LineBreakMode = LineBreakMode.WordWrap;
            var messagingscreen_loaddatatemplate_binding8 = new Binding();
            messagingscreen_loaddatatemplate_binding8.Path = "Text";
            messagingscreen_loaddatatemplate_label5.SetBinding(Label.TextProperty, messagingscreen_loaddatatemplate_binding8);
            messagingscreen_loaddatatemplate_label5.TextColor = ColorConstants.TextGrayColor1;
            messagingscreen_loaddatatemplate_label5.VerticalOptions = LayoutOptions.StartAndExpand;
            messagingscreen_loaddatatemplate_stacklayout5.Children.Add(messagingscreen_loaddatatemplate_label5);
            var messagingscreen_loaddatatemplate_label6 = new Label();
            messagingscreen_loaddatatemplate_label6.Font = (Font)new FontTypeConverter().ConvertFromInvariantString("Roboto");
            messagingscreen_loaddatatemplate_label6.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small");
            messagingscreen_loaddatatemplate_label6.LineBreakMode = LineBreakMode.WordWrap;
            var messagingscreen_loaddatatemplate_binding9 = new Binding();
            messagingscreen_loaddatatemplate_binding9.Path = "Data.FileSize";
            messagingscreen_loaddatatemplate_label6.SetBinding(Label.TextProperty, messagingscreen_loaddatatemplate_binding9);
            messagingscreen_loaddatatemplate_label6.TextColor = ColorConstants.TextGrayColor1;
            messagingscreen_loaddatatemplate_label6.VerticalOptions = LayoutOptions.StartAndExpand;
            messagingscreen_loaddatatemplate_stacklayout5.Children.Add(messagingscreen_loaddatatemplate_label6);
            messagingscreen_loaddatatemplate_stacklayout4.Children.Add(messagingscreen_loaddatatemplate_stacklayout5);
            var messagingscreen_loaddatatemplate_cachedimage6 = new CachedImage();
            messagingscreen_loaddatatemplate_cachedimage6.DownsampleToViewSize = true;
            messagingscreen_loaddatatemplate_cachedimage6.IsVisible = (bool)new VisualElement.VisibilityConverter().ConvertFromInvariantString("False");
            var messagingscreen_loaddatatemplate_binding10 = new Binding();
            messagingscreen_loaddatatemplate_binding10.Path = "Data.Attachment";
            messagingscreen_loaddatatemplate_cachedimage6.SetBinding(CachedImage.SourceProperty, messagingscreen_loaddatatemplate_binding10);
            messagingscreen_loaddatatemplate_stacklayout4.Children.Add(messagingscreen_loaddatatemplate_cachedimage6);
            messagingscreen_loaddatatemplate_radborder3.Content = messagingscreen_loaddatatemplate_stacklayout4;
            messagingscreen_loaddatatemplate_grid2.Children.Add(messagingscreen_loaddatatemplate_radborder3);
            root.Children.Add(messagingscreen_loaddatatemplate_grid2);

            var messagingscreen_loaddatatemplate_label7 = new Label { StyleId = "TimeStamp" };
            nameScope.RegisterName("TimeStamp", messagingscreen_loaddatatemplate_label7);
            messagingscreen_loaddatatemplate_label7.Font = (Font)new FontTypeConverter().ConvertFromInvariantString("Roboto");
            messagingscreen_loaddatatemplate_label7.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium");
            messagingscreen_loaddatatemplate_label7.HorizontalOptions = LayoutOptions.End;
            messagingscreen_loaddatatemplate_label7.Opacity = 0;
            var messagingscreen_loaddatatemplate_binding11 = new Binding();
            messagingscreen_loaddatatemplate_binding11.Path = "Data.Time";
            messagingscreen_loaddatatemplate_label7.SetBinding(Label.TextProperty, messagingscreen_loaddatatemplate_binding11);
            messagingscreen_loaddatatemplate_label7.TextColor = ColorConstants.TextGrayColor1;
            messagingscreen_loaddatatemplate_label7.VerticalOptions   = LayoutOptions.Center;
            root.Children.Add(messagingscreen_loaddatatemplate_label7);
            return root;


            }
            #endregion
        }
}

namespace NorveNex.UI
{
    using FFImageLoading.Forms;
    using NorveNex.UI.UIStandards;
    using Telerik.XamarinForms.ConversationalUI;
    using Telerik.XamarinForms.Primitives;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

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

namespace NorveNex.UI
{
    using NorveNex.UI.ReusableControls;
    using NorveNex.UI.UIStandards;
    using Xamarin.Forms;

    public partial class MessagingScreen : EVVORIOThemedContentPage
    {
        // layout of an outgoing message that is still being sent
        private View CreateSendingMessageLayout()
        {
            // define gesture
            var gesture = new PanGestureRecognizer();
            gesture.PanUpdated += OnPanUpdated;

            var layout = new Grid()
            {
                StyleId = "MessageParentLayout",
                GestureRecognizers = { gesture }
            };

            // maing content of Reply outgoung message
            var layoutInnerContent = new Grid()
            {
                StyleId = "MessageLayoutContainer",
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.End,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    },
                    new RowDefinition
                    {
                        Height = GridLength.Auto
                    },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = GridLength.Auto
                    }
                }
            };

            // <label> placeholders inside 1 column x 0 row
            var CustomeContol = new Label
            {
                Margin = new Thickness(0, 10, 3, 0),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                Text = "Sending...",
                TextColor = ColorConstants.TextGrayColor2,
            };
            Grid.SetRow(CustomeContol, 0);
            Grid.SetColumn(CustomeContol, 0);

            var radView = new Telerik.XamarinForms.Primitives.RadBorder
            {
                Margin = new Thickness(75, 0, 3, 5),
                BackgroundColor = Color.FromHex("#7AD8DD"),
                CornerRadius = new Thickness(7),
                StyleId = "SendingOutgoingMessage",
                HorizontalOptions = LayoutOptions.End,
            };
            Grid.SetRow(radView, 1);
            Grid.SetColumn(radView, 0);

            var layoutInnerContentMessageBubble = new Label()
            {
                Margin = new Thickness(7),
                Font = Font.OfSize("Roboto", NamedSize.Medium),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalOptions = LayoutOptions.Center
            };

            layoutInnerContentMessageBubble.SetBinding(Label.FormattedTextProperty, "Data.FormattedString");

            radView.Content = layoutInnerContentMessageBubble;
            layoutInnerContent.Children.Add(CustomeContol);
            layoutInnerContent.Children.Add(radView);
            layout.Children.Add(layoutInnerContent);

            var TimeLabel = new Label()
            {
                StyleId = "TimeStamp",
                Font = Font.OfSize("Roboto", NamedSize.Medium),

                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                Opacity = 0,
                VerticalOptions = LayoutOptions.Center
            };

            TimeLabel.SetBinding(Label.TextProperty, "Data.Time");
            TimeLabel.TextColor = ColorConstants.TextGrayColor1;

            layout.Children.Add(TimeLabel);

            return layout;
        }
    }
}

namespace NorveNex.UI
{
    using Xamarin.Forms;
    using FFImageLoading.Forms;
    using NorveNex.UI.UIStandards;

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

namespace NorveNex.UI
{
    using Xamarin.Forms;
    using Realms;
    using System.Net.NetworkInformation;
    using Xamarin.Essentials;
    using Newtonsoft.Json;
    using System.Net.Http;
    using NorveNex.UI.ReusableControls;
    using NorveNex.UI.UIStandards;
    using System.IO.Compression;
    using Newtonsoft.Json.Linq;
    using System.Data.SqlTypes;
    using Telerik.XamarinForms.Primitives;
    using FFImageLoading.Forms;
    using System.Net.Http.Headers;

    public partial class MessagingScreen : EVVORIOThemedContentPage
    {
        // Row shown for an outgoing picture message while it is still being sent.
        private View CreateOutgoingAttachmentSendingView()
        {
            var nameScope = new Xamarin.Forms.Internals.NameScope();

            var messageParentLayout = new Grid { StyleId = "MessageParentLayout" };
            Xamarin.Forms.Internals.NameScope.SetNameScope(messageParentLayout, nameScope);

            var messageLayoutContainer = new Grid { StyleId = "MessageLayoutContainer" };
            var messageStackLayout = new StackLayout { StyleId = "MessageStackLayout" };

            var sendingLabel = new Label
            {
                Margin = new Thickness(0, 10, 3, 0),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                Text = "Sending...",
                TextColor = ColorConstants.TextGrayColor2
            };

            var outgoingMessage = new RadBorder
            {
                StyleId = "OutgoingMessage",
                Margin = new Thickness(75, 10, 3, 10),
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
                DownsampleToViewSize = true,
                LoadingPlaceholder = Xamarin.Forms.ImageSource.FromFile("ImageLoading.png")
            };
            messageImagePreview.SetBinding(CachedImage.SourceProperty, "Data.AttachmentPlaceholder");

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

            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageParentLayout", messageParentLayout);
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageLayoutContainer", messageLayoutContainer);
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageStackLayout", messageStackLayout);
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("OutgoingMessage", outgoingMessage);
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageImagePreview", messageImagePreview);
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("TimeStamp", timeStamp);

            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            messageParentLayout.GestureRecognizers.Add(panGesture);

            outgoingMessage.Content = messageImagePreview;
            messageStackLayout.Children.Add(sendingLabel);
            messageStackLayout.Children.Add(outgoingMessage);
            messageLayoutContainer.Children.Add(messageStackLayout);
            messageParentLayout.Children.Add(messageLayoutContainer);
            messageParentLayout.Children.Add(timeStamp);

            return messageParentLayout;
        }
    }
}

namespace NorveNex.UI
{
    using FFImageLoading.Forms;
    using NorveNex.UI.UIStandards;
    using Telerik.XamarinForms.Primitives;
    using Xamarin.Forms;

	public partial class MessagingScreen
	{
		private sealed partial class FailedToSendOutgoingImageMessageTemplateLoader
		{
			internal object LoadDataTemplate()
			{
				PanGestureRecognizer panGestureRecognizer = new PanGestureRecognizer();
				TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
				Label label = new Label();
				Color color = ColorConstants.TextGrayColor1;
				CachedImage cachedImage = new CachedImage();
				RadBorder radBorder = new RadBorder();
				StackLayout stackLayout = new StackLayout();
				Xamarin.Forms.Image image = new Xamarin.Forms.Image();
				StackLayout stackLayout2 = new StackLayout();
				Grid grid = new Grid();
				Color textGrayColor = ColorConstants.TextGrayColor1;
				Label label2 = new Label();
				Grid grid2 = new Grid();
				Xamarin.Forms.Internals.NameScope nameScope = new Xamarin.Forms.Internals.NameScope();
				Xamarin.Forms.Internals.NameScope.SetNameScope(grid2, nameScope);
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageParentLayout", grid2);
				if (grid2.StyleId == null)
				{
					grid2.StyleId = "MessageParentLayout";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageLayoutContainer", grid);
				if (grid.StyleId == null)
				{
					grid.StyleId = "MessageLayoutContainer";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageStackLayout", stackLayout2);
				if (stackLayout2.StyleId == null)
				{
					stackLayout2.StyleId = "MessageStackLayout";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageStackLayout2", stackLayout);
				if (stackLayout.StyleId == null)
				{
					stackLayout.StyleId = "MessageStackLayout2";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("OutgoingMessage", radBorder);
				if (radBorder.StyleId == null)
				{
					radBorder.StyleId = "OutgoingMessage";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageImagePreview", cachedImage);
				if (cachedImage.StyleId == null)
				{
					cachedImage.StyleId = "MessageImagePreview";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("AlertIcon", image);
				if (image.StyleId == null)
				{
					image.StyleId = "AlertIcon";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("TimeStamp", label2);
				if (label2.StyleId == null)
				{
					label2.StyleId = "TimeStamp";
				}
				panGestureRecognizer.PanUpdated += root.OnPanUpdated;
				grid2.GestureRecognizers.Add(panGestureRecognizer);
				tapGestureRecognizer.Tapped += root.RetryActionTap;
				tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Data");
				grid2.GestureRecognizers.Add(tapGestureRecognizer);
				stackLayout2.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
				stackLayout2.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
				stackLayout2.SetValue(StackLayout.SpacingProperty, 0.0);
				label.SetValue(View.MarginProperty, new Thickness(0.0, 10.0, 3.0, 0.0));
				label.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, label));
				label.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
				label.SetValue(Label.TextProperty, "Failed to Send");
				label.SetValue(Label.TextColorProperty, Color.Red);
				stackLayout.Children.Add(label);
				radBorder.SetValue(View.MarginProperty, new Thickness(75.0, 0.0, 3.0, 0.0));
				radBorder.SetValue(VisualElement.BackgroundColorProperty, color);
				radBorder.SetValue(RadBorder.CornerRadiusProperty, new Thickness(7.0));
				radBorder.SetValue(VisualElement.HeightRequestProperty, 175.0);
				radBorder.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
				radBorder.SetValue(VisualElement.WidthRequestProperty, 175.0);
				cachedImage.SetValue(CachedImage.AspectProperty, Aspect.AspectFill);
				cachedImage.SetValue(CachedImage.DownsampleToViewSizeProperty, true);
				cachedImage.SetBinding(CachedImage.SourceProperty, "Data.AttachmentPlaceholder");
				cachedImage.SetValue(CachedImage.LoadingPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("ImageLoading.png"));
				radBorder.SetValue(ContentView.ContentProperty, cachedImage);
				stackLayout.Children.Add(radBorder);
				stackLayout2.Children.Add(stackLayout);
				image.SetValue(View.MarginProperty, new Thickness(15.0, 0.0, 25.0, 0.0));
				image.SetValue(VisualElement.HeightRequestProperty, 25.0);
				image.SetValue(Xamarin.Forms.Image.SourceProperty, new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("message_failed_icon.png"));
				image.SetValue(VisualElement.WidthRequestProperty, 25.0);
				stackLayout2.Children.Add(image);
				grid.Children.Add(stackLayout2);
				grid2.Children.Add(grid);
				label2.SetValue(Label.FontProperty, new FontTypeConverter().ConvertFromInvariantString("Roboto"));
				label2.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, label2));
				label2.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
				label2.SetValue(VisualElement.OpacityProperty, 0.0);
				label2.SetBinding(Label.TextProperty, "Data.Time");
				label2.SetValue(Label.TextColorProperty, textGrayColor);
				label2.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
				grid2.Children.Add(label2);
				return grid2;
			}
		}

		private sealed partial class FailedToSendOutgoingImageMessageTemplateLoader
		{
			internal object[] parentValues;

			internal MessagingScreen root;

			public FailedToSendOutgoingImageMessageTemplateLoader()
			{
			}
		}
	}
}

namespace NorveNex.UI
{
    using System;
    using Xamarin.Forms;
    using NorveNex.UI.ReusableControls;
    using NorveNex.UI.UIStandards;
    using Telerik.XamarinForms.ConversationalUI;

    public partial class MessagingScreen : EVVORIOThemedContentPage
    {
        #region Chat Template Layout
        /// <summary>
        /// Creates the control template holding the message list, the connection warning and the message input row
        /// </summary>
        /// <returns>The chat control template</returns>
        public ControlTemplate CreateChatControlTemplate()
        {
            return new ControlTemplate(CreateChatTemplateLayout);
        }

        private View CreateChatTemplateLayout()
        {
            var gridChat = new EVVORIOKeyboardView
            {
                Margin = new Thickness(0),
                RowSpacing = 2
            };
            gridChat.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gridChat.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridChat.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(gridChat, nameScope);

            void RegisterTemplateName(string name, Element element)
            {
                ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName(name, element);
                if (element.StyleId == null)
                    element.StyleId = name;
            }

            // Message list
            var listView = new ChatListView();
            Grid.SetRow(listView, 0);
            listView.SetBinding(Telerik.XamarinForms.Common.StyleManager.InheritedStyleClassProperty, new TemplateBinding("ActualStyleClass"));
            listView.SetBinding(ChatListView.AutoScrollModeProperty, new TemplateBinding("AutoScrollMode"));
            AutomationProperties.SetName(listView, "ChatListView");
            listView.SetBinding(Telerik.XamarinForms.DataControls.ItemsControl.ItemTemplateProperty, new TemplateBinding("ItemTemplateSelector"));
            listView.SetBinding(Telerik.XamarinForms.DataControls.ItemsControl.ItemsSourceProperty, new TemplateBinding("Items"));
            listView.SetBinding(ChatListView.ScrollMediatorProperty, new TemplateBinding("ActualScrollMediator"));
            gridChat.Children.Add(listView);

            // Connection warning
            var connectionWarning = new EVVORIOMessagingConnectionWarning();
            Grid.SetRow(connectionWarning, 1);
            gridChat.Children.Add(connectionWarning);

            // Input row
            var inputGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            Grid.SetRow(inputGrid, 2);
            inputGrid.RowDefinitions.Add(new RowDefinition());
            inputGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            inputGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var separator = new BoxView
            {
                BackgroundColor = ColorConstants.ButtonGrayColor1,
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(separator, 1);
            inputGrid.Children.Add(separator);

            var cameraButton = new ImageButton
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                HeightRequest = OnPlatformValue(50d, 60d),
                HorizontalOptions = LayoutOptions.Start,
                Source = "ic_camera.png",
                VerticalOptions = LayoutOptions.End,
                WidthRequest = OnPlatformValue(50d, 50d),
                Padding = OnPlatformValue(new Thickness(5, 5, 5, 5), new Thickness(5, 10, 5, 10))
            };
            Grid.SetRow(cameraButton, 2);
            Grid.SetColumn(cameraButton, 0);
            cameraButton.Clicked += CameraButtonClicked;
            inputGrid.Children.Add(cameraButton);

            var chatEntryFrame = new Frame
            {
                Margin = new Thickness(50, 5, 10, 5),
                Padding = new Thickness(0),
                CornerRadius = 20,
                HasShadow = false,
                BorderColor = ColorConstants.ButtonGrayColor1,
                InputTransparent = true,
                CascadeInputTransparent = false,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(chatEntryFrame, 2);

            var chatEntryStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Spacing = 0
            };

            var messageEditor = new EVVORIOExpandableEditor
            {
                Placeholder = AppResources.MessagingScreen_Editor_Placeholder,
                Margin = new Thickness(12, 5, 0, 5),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AutoSize = EditorAutoSizeOption.TextChanges,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            messageEditor.SetBinding(VisualElement.WidthRequestProperty, new Binding("ChatWidth"));
            messageEditor.Focused += ChatEntry_Focused;
            messageEditor.SetValue(EVVORIOExpandableEditor.AutoSizeMinimumHeightProperty, 40d);
            messageEditor.AutoSizeMaximumHeight = OnPlatformValue(100d, 75d);
            messageEditor.SetBinding(Editor.TextProperty, new TemplateBinding("Message"));
            chatEntryStack.Children.Add(messageEditor);

            var sendButton = new ImageButton
            {
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                HeightRequest = OnPlatformValue(45d, 55d),
                Source = "ic_send_arrow.png",
                VerticalOptions = LayoutOptions.End,
                WidthRequest = OnPlatformValue(75d, 65d),
                Padding = OnPlatformValue(new Thickness(25, 0, 10, 0), new Thickness(25, 5, 5, 5))
            };
            Grid.SetColumn(sendButton, 1);
            sendButton.SetBinding(Telerik.XamarinForms.Common.StyleManager.InheritedStyleClassProperty, new TemplateBinding("ActualStyleClass"));
            sendButton.Clicked += SendButtonClicked;
            chatEntryStack.Children.Add(sendButton);

            chatEntryFrame.Content = chatEntryStack;
            inputGrid.Children.Add(chatEntryFrame);
            gridChat.Children.Add(inputGrid);

            RegisterTemplateName("gridChat", gridChat);
            RegisterTemplateName("chatListView", listView);
            RegisterTemplateName("inputGrid", inputGrid);
            RegisterTemplateName("chatEntryFrame", chatEntryFrame);
            RegisterTemplateName("chatEntryStack", chatEntryStack);
            RegisterTemplateName("chatEntry", messageEditor);
            RegisterTemplateName("SendButton", sendButton);

            return gridChat;
        }

        private static T OnPlatformValue<T>(T iOSValue, T androidValue)
        {
            return Device.RuntimePlatform == Device.iOS ? iOSValue : androidValue;
        }
        #endregion
    }
}
