/*
 * Builds the messaging page entirely in code and supplies one view builder for each kind of chat
 * row. InitializeComponent fills the page's ResourceDictionary with two styles, a converter,
 * eleven DataTemplates and a CustomChatItemTemplateSelector, then lays out a title bar, a pharmacy
 * status strip, an About row and a NorveNexRadChat whose ControlTemplate comes from
 * CreateChatTemplateLayout. Each template's LoadTemplate points at a small loader object that
 * keeps the page in root and calls one builder, so a new view tree is made every time the chat
 * needs a row. Most builders share one shape: a MessageParentLayout grid with a pan gesture, a
 * MessageLayoutContainer holding the bubble, and a TimeStamp label at Opacity 0. Style lookups in
 * the builders read the page's Resources, so InitializeComponent must have run before any row is
 * created.
 */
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
        /// <summary>
        /// Nothing visual is built for rows here: each DataTemplate has its LoadTemplate replaced
        /// by a loader's LoadDataTemplate, which Xamarin.Forms calls whenever the chat creates a
        /// row. The template fields must be assigned before the selector's initializer copies them,
        /// otherwise it would receive null. The page then turns on the iOS safe area and hides the
        /// navigation back button in favour of its own BackButton. It also sets ThemeProperty,
        /// installs titleGrid as the navigation title view, and makes MessagingScreenGridLayout the
        /// Content. The title grid has four columns: 60, 44, star and 45 wide.
        /// </summary>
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
        /// <summary>
        /// Sits in title column 0, which is 60 wide. With WidthRequest 60, height 45 and padding
        /// 0,5,40,5, the arrow image is drawn in a 20 by 35 area at the left of the button. Clicks
        /// run BackButtonClicked, since the navigation bar's own back button is hidden.
        /// </summary>
        private ImageButton BackButton;
        /// <summary>
        /// Fills a 44 by 44 Frame whose corner radius of 22 is half its side and which clips its
        /// content, so the picture shows as a circle. It starts as ic_pharmacy.png, and both the
        /// image and its frame ignore touches.
        /// </summary>
        private Image PharmacyImage;
        /// <summary>
        /// Placed in title column 2, the star column, so it gets the width left after the 60, 44
        /// and 45 wide columns. It stacks PharmacyName above PharmacyAddress.
        /// </summary>
        private StackLayout PharmacyInformation;
        /// <summary>
        /// White, font size 14, left-aligned text on the first line of the pharmacy block.
        /// </summary>
        private Label PharmacyName;
        /// <summary>
        /// Font size 10 under the size-14 name. The top margin of -8 pulls it up against the name,
        /// and it also has a bottom margin of 15.
        /// </summary>
        private Label PharmacyAddress;
        /// <summary>
        /// A 45 by 45 button in the last title column, which is also 45 wide. Padding of 10 on each
        /// side leaves the icon a 25 by 25 area. Clicks run OpenPharmacyInfoClickedAsync.
        /// </summary>
        private ImageButton MoreInformationButton;
        /// <summary>
        /// Page content grid with rows Auto, Auto, Auto, Star, Auto. The status strip goes in row
        /// 0, Row1 in row 2 and the chat in row 3, so the star row gives the chat all the height
        /// the Auto rows leave.
        /// </summary>
        private Grid MessagingScreenGridLayout;
        /// <summary>
        /// An Entry with IsVisible false, added with no row set. Invisible elements take no space
        /// in a Xamarin.Forms layout, so it does not shift row 0.
        /// </summary>
        private Entry DismissKeyboard;
        /// <summary>
        /// A strip 30 high in the navigation bar colour, filling row 0 across the page and holding
        /// PharmacyStatus.
        /// </summary>
        private StackLayout PharmacyStatusBackground;
        /// <summary>
        /// Two Auto columns, the dot then the text, 10 apart and centred in the strip. A single tap
        /// anywhere on it runs DisplayPharmacyHoursAlertClicked.
        /// </summary>
        private Grid PharmacyStatus;
        /// <summary>
        /// At 16 by 16 with corner radius 8, half its side, the frame draws as a round dot. No
        /// background colour is set when it is created.
        /// </summary>
        private Frame StatusCircle;
        /// <summary>
        /// White label in the status grid's second column. It is given no text at creation.
        /// </summary>
        private Label OpenStatus;
        /// <summary>
        /// A horizontal row 35 high in grid row 2. It holds the fixed text "About: " followed by
        /// PatientName.
        /// </summary>
        private StackLayout Row1;
        private Label AboutLabel;
        /// <summary>
        /// Set to bold through FontTypeConverter. Tail truncation ends a long name with an ellipsis
        /// instead of wrapping, so Row1 keeps a single line.
        /// </summary>
        private Label PatientName;
        /// <summary>
        /// Grid row 3, the star row. It uses the same MessageItemModelConverter instance stored in
        /// Resources and the selector holding all eleven row templates. Its Author is bound to
        /// MessageAuthor on the new ChatViewModel that becomes its own BindingContext.
        /// </summary>
        private NorveNexRadChat chat;
        /// <summary>
        /// These five outgoing-row templates are fields rather than locals, so they stay reachable
        /// from the page after InitializeComponent returns.
        /// </summary>
        private DataTemplate SendingOutgoingMessageTemplate;
        private DataTemplate OutgoingMessageTemplate;
        private DataTemplate OutgoingImageMessageTemplate;
        private DataTemplate SendingOutgoingImageMessageTemplate;
        private DataTemplate FailedToSendOutgoingImageMessageTemplate;

        // Loaders of the page's templates: each builds one chat row (or the chat's control template) from the builders below.
        private sealed class PharmacyMessageTemplateLoader
        {
            internal object[] parentValues;
            /// <summary>
            /// The page whose builders and event handlers the loaded rows use, so every row's
            /// handlers run on this page instance.
            /// </summary>
            internal MessagingScreen root;
            /// <summary>
            /// Makes a new DataTemplate with CreateIncomingMessageTemplate and calls CreateContent
            /// on it at once, so the template's factory runs once for each incoming text row.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateIncomingMessageTemplate().CreateContent();
        }

        /// <summary>
        /// Loader for incoming picture rows. It calls LoadIncomingImageMessageTemplate directly,
        /// not through the IncomingImageMessageTemplate property, which would wrap the same method
        /// in another DataTemplate.
        /// </summary>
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
            /// <summary>
            /// Incoming PDF or text-file rows come from the page's LoadDataTemplate builder.
            /// </summary>
            internal object LoadDataTemplate() => root.LoadDataTemplate();
        }

        private sealed class SendingOutgoingMessageTemplateLoader
        {
            internal object[] parentValues;
            internal MessagingScreen root;
            /// <summary>
            /// Outgoing text rows still being sent come from CreateSendingMessageLayout, which adds
            /// a "Sending..." caption.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateSendingMessageLayout();
        }

        private sealed class OutgoingMessageTemplateLoader
        {
            internal object[] parentValues;
            internal MessagingScreen root;
            /// <summary>
            /// Outgoing text rows come from CreateOutgoingTextMessageView.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateOutgoingTextMessageView();
        }

        private sealed class OutgoingImageMessageTemplateLoader
        {
            internal object[] parentValues;
            internal MessagingScreen root;
            /// <summary>
            /// Outgoing picture rows come from CreateOutgoingImageMessageView.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateOutgoingImageMessageView();
        }

        private sealed class SendingOutgoingImageMessageTemplateLoader
        {
            internal object[] parentValues;
            internal MessagingScreen root;
            /// <summary>
            /// Outgoing picture rows still being sent come from
            /// CreateOutgoingAttachmentSendingView.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateOutgoingAttachmentSendingView();
        }

        // A text message that could not be sent: a red bubble, tapped to send it again.
        private sealed class FailedToSendMessageTemplateLoader
        {
            internal object[] parentValues;
            internal MessagingScreen root;

            /// <summary>
            /// Builds the same red row as the DataTemplate in the account constructor, except that
            /// the bubble has no fixed height and the row gets its own NameScope with three names
            /// registered in it.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var messageParentLayout = new Grid { StyleId = "MessageParentLayout", Margin = new Thickness(0, 10, 5, 0) };
                var nameScope = new NameScope();
                // Each row gets a fresh NameScope, so every row can register the same three names
                // without clashing; registering one name twice in a single scope throws.
                NameScope.SetNameScope(messageParentLayout, nameScope);

                var panGesture = new PanGestureRecognizer();
                // Handlers are taken from root, so drags and taps reach the page, not the loader.
                panGesture.PanUpdated += root.OnPanUpdated;
                messageParentLayout.GestureRecognizers.Add(panGesture);
                var retryGesture = new TapGestureRecognizer();
                retryGesture.Tapped += root.RetryActionTap;
                // CommandParameter is bound to the item's Data, which RetryActionTap then receives
                // as the Tapped event's Parameter.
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
                // Red background, corner radius 7 and End alignment. The inner StackLayout has a
                // margin of 7, which pads the text inside the bubble.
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
                // Text comes from Data.Time. Because Opacity is 0, the label is laid out but not
                // seen.
                timeStamp.SetBinding(Label.TextProperty, "Data.Time");
                // No row or column is set, so the timestamp overlaps the message container in cell
                // 0,0.
                messageParentLayout.Children.Add(timeStamp);

                ((INameScope)nameScope).RegisterName("MessageParentLayout", messageParentLayout);
                ((INameScope)nameScope).RegisterName("MessageLayoutContainer", messageLayoutContainer);
                ((INameScope)nameScope).RegisterName("TimeStamp", timeStamp);
                // The registered names and StyleIds match, so the elements can be found either
                // way.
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
                // Grey, size-16 Roboto label centred across the row.
                var dateLabel = new Label
                {
                    FontFamily = "Roboto",
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = ColorConstants.TextGrayColor2
                };
                // nameof(TextMessage.Text) compiles to "Text", so the label shows the Text of the
                // bound chat item.
                dateLabel.SetBinding(Label.TextProperty, nameof(TextMessage.Text));
                // The top margin of 10 separates the date line from the row above it.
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
                // Each row wires its own button to the page's LoadMoreMessageClicked through root.
                loadMoreButton.Clicked += root.LoadMoreMessageClicked;
                return new Grid { Margin = new Thickness(10, 0, 10, 0), Children = { loadMoreButton } };
            }
        }

        private sealed class CustomRadChatControlTemplateLoader
        {
            internal object[] parentValues;
            internal MessagingScreen root;
            /// <summary>
            /// Supplies the content of the chat's ControlTemplate: the message list, the connection
            /// warning and the input row.
            /// </summary>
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

        /// <summary>
        /// Parameterless constructor that runs InitializeComponent inside a try block.
        /// </summary>
        public MessagingScreen()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // A failure is logged through Serilog with its message and stack trace and then
                // swallowed. Construction still completes, leaving only whatever part of the page
                // InitializeComponent had built before the exception.
                Serilog.Log.Error("Error during initializing Messaging Screen {error}, stacktrace: {stackTrace}", ex.Message, ex.StackTrace);
            }
        }
         

        #region [Telerik CV Messaging]
   
        //Read Message data template
        object LoadDataTemplate() {
            // The lambda forwards every pan update to OnPanUpdated with the original sender and
            // arguments.
            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += (sender, e) =>
            {
                OnPanUpdated(sender, e);
            };

            // Root of one incoming PDF or text-file row. Like the other builders, it gets its own
            // NameScope so its names are unique only within this row.
            var root = new Grid { StyleId = "MessageParentLayout" };
            Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(root, nameScope);
            nameScope.RegisterName("MessageParentLayout", root);

            // Builds the service provider that StaticResourceExtension.ProvideValue needs. The
            // target element comes first, then its ancestors, then this page, so the resource
            // search reaches the page's Resources, where InitializeComponent stored both keys used
            // below.
            IServiceProvider StyleServiceProvider(params object[] targetAndParents)
            {
                var serviceProvider = new Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
                serviceProvider.Add(typeof(IProvideValueTarget), new Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(targetAndParents.Concat(new object[] { this }).ToArray(), VisualElement.StyleProperty, nameScope));
                return serviceProvider;
            }

            root.GestureRecognizers.Add(panGesture);
            var messageLayoutContainer = new Grid { StyleId = "MessageLayoutContainer" };
            nameScope.RegisterName("MessageLayoutContainer", messageLayoutContainer);
            // The right margin of 25 keeps the start-aligned incoming bubble clear of the row's
            // trailing edge.
            messageLayoutContainer.Margin = new Thickness(0, 10, 25, 0);
            messageLayoutContainer.ColumnSpacing = 0;
            messageLayoutContainer.RowSpacing = 0;
            var senderNameRow = new RowDefinition();
            // GridLengthTypeConverter turns "Auto" into GridLength.Auto. The sender name row and
            // the attachment row both size to their content.
            senderNameRow.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto");
            messageLayoutContainer.RowDefinitions.Add(senderNameRow);
            var attachmentRow = new RowDefinition();
            attachmentRow.Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto");
            messageLayoutContainer.RowDefinitions.Add(attachmentRow);
            var profileImageColumn = new ColumnDefinition();
            profileImageColumn.Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto");
            messageLayoutContainer.ColumnDefinitions.Add(profileImageColumn);
            var pharmacyImageProfile = new StackLayout { StyleId = "PharmacyImageProfile" };
            nameScope.RegisterName("PharmacyImageProfile", pharmacyImageProfile);
            // Spanning both rows, column 0 holds the profile picture beside the name and the
            // bubble.
            pharmacyImageProfile.SetValue(Grid.RowSpanProperty, 2);
            pharmacyImageProfile.SetValue(Grid.ColumnProperty, 0);
            pharmacyImageProfile.Margin = new Thickness(5, 0, 5, 0);
            pharmacyImageProfile.VerticalOptions = LayoutOptions.Start;
            var showEmployeeImageBinding = new Binding();
            showEmployeeImageBinding.Path = "Data.ShowEmployeeImage";
            // When Data.ShowEmployeeImage matches the trigger value "true", the setter makes this
            // picture layer visible.
            var showImageTrigger = new DataTrigger(typeof(StackLayout));
            showImageTrigger.Binding = showEmployeeImageBinding;
            showImageTrigger.Value = "true";
            var showImageSetter = new Setter();
            showImageSetter.Property = VisualElement.IsVisibleProperty;
            showImageSetter.Value = "True";
            // VisibilityConverter turns "True" into the bool true. This second assignment replaces
            // the plain string set just before it.
            showImageSetter.Value = new VisualElement.VisibilityConverter().ConvertFromInvariantString("True");
            showImageTrigger.Setters.Add(showImageSetter);
            pharmacyImageProfile.Triggers.Add(showImageTrigger);
            var profileImageFrame = new Frame();
            profileImageFrame.Padding = new Thickness(0, 0, 0, 0);
            profileImageFrame.CornerRadius = 25F;
            profileImageFrame.HasShadow = false;
            profileImageFrame.HeightRequest = 50;
            profileImageFrame.HorizontalOptions = LayoutOptions.End;
            profileImageFrame.IsClippedToBounds = true;
            profileImageFrame.WidthRequest = 50;
            var profileImage = new CachedImage();
            profileImage.Aspect = Aspect.AspectFill;
            profileImage.DownsampleToViewSize = true;
            profileImage.HorizontalOptions = LayoutOptions.FillAndExpand;
            // "IncomingMessageDisplayInitialsImageStyle" binds CachedImage.Source to
            // Author.Avatar, so the picture comes from the chat item's author.
            var profileImageStyleResource = new StaticResourceExtension();
            profileImageStyleResource.Key = "IncomingMessageDisplayInitialsImageStyle";
            profileImage.Style = (Xamarin.Forms.Style)profileImageStyleResource.ProvideValue(StyleServiceProvider(profileImage, profileImageFrame, pharmacyImageProfile, messageLayoutContainer, root));
            profileImage.VerticalOptions = LayoutOptions.FillAndExpand;
            profileImageFrame.Content = profileImage;
            pharmacyImageProfile.Children.Add(profileImageFrame);
            messageLayoutContainer.Children.Add(pharmacyImageProfile);
            // Initials layer in the same cell as the picture. Added later and with an opaque
            // background, it covers the picture until the trigger below hides it.
            var pharmacyImageProfileInitials = new StackLayout { StyleId = "PharmacyImageProfileInitials" };
            nameScope.RegisterName("PharmacyImageProfileInitials", pharmacyImageProfileInitials);
            pharmacyImageProfileInitials.SetValue(Grid.RowSpanProperty, 2);
            pharmacyImageProfileInitials.SetValue(Grid.ColumnProperty, 0);
            pharmacyImageProfileInitials.Margin = new Thickness(5, 0, 5, 0);
            pharmacyImageProfileInitials.VerticalOptions = LayoutOptions.Start;
            var hideInitialsBinding = new Binding();
            hideInitialsBinding.Path = "Data.ShowEmployeeImage";
            var hideInitialsTrigger = new DataTrigger(typeof(StackLayout));
            hideInitialsTrigger.Binding = hideInitialsBinding;
            hideInitialsTrigger.Value = "true";
            var hideInitialsSetter = new Setter();
            hideInitialsSetter.Property = VisualElement.IsVisibleProperty;
            hideInitialsSetter.Value = "false";
            // VisibilityConverter turns "false" into the bool false. When Data.ShowEmployeeImage
            // matches "true", the initials are hidden and the picture behind them shows.
            hideInitialsSetter.Value = new VisualElement.VisibilityConverter().ConvertFromInvariantString("false");
            hideInitialsTrigger.Setters.Add(hideInitialsSetter);
            pharmacyImageProfileInitials.Triggers.Add(hideInitialsTrigger);
            var initialsFrame = new Frame();
            initialsFrame.Margin = new Thickness(0, 0, 0, 0);
            initialsFrame.Padding = new Thickness(0, 0, 0, 0);
            // A 50 by 50 frame with corner radius 25 draws a filled circle in the primary text
            // colour behind the white initials.
            initialsFrame.BackgroundColor = ColorConstants.TextPrimaryColor;
            initialsFrame.CornerRadius = 25F;
            initialsFrame.HasShadow = false;
            initialsFrame.HeightRequest = 50;
            initialsFrame.HorizontalOptions = LayoutOptions.End;
            initialsFrame.WidthRequest = 50;
            var initialsLabel = new Label();
            // FontSizeConverter maps the named size "Large" to the platform's Large size in device
            // units.
            initialsLabel.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Large");
            initialsLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            var displayInitialsBinding = new Binding();
            displayInitialsBinding.Path = "Data.DisplayInitials";
            initialsLabel.SetBinding(Label.TextProperty, displayInitialsBinding);
            initialsLabel.TextColor = Color.White;
            initialsLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            initialsFrame.Content = initialsLabel;
            pharmacyImageProfileInitials.Children.Add(initialsFrame);
            messageLayoutContainer.Children.Add(pharmacyImageProfileInitials);
            var senderName = new Label { StyleId = "SenderName" };
            nameScope.RegisterName("SenderName", senderName);
            senderName.SetValue(Grid.RowProperty, 0);
            senderName.SetValue(Grid.ColumnProperty, 1);
            senderName.Margin = new Thickness(5, 0, 0, 0);
            // FontTypeConverter reads "Roboto, Bold" as the Roboto family in bold. FontSize is
            // then set on its own to the Medium named size.
            senderName.Font = (Font)new FontTypeConverter().ConvertFromInvariantString("Roboto, Bold");
            senderName.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium");
            var senderNameStyleResource = new StaticResourceExtension();
            senderNameStyleResource.Key = "SenderName";
            // The "SenderName" style binds Label.Text to Author.Name. No local Text value is set,
            // so the style's binding supplies the text.
            senderName.Style = (Xamarin.Forms.Style)senderNameStyleResource.ProvideValue(StyleServiceProvider(senderName, messageLayoutContainer, root));
            senderName.TextColor = ColorConstants.TextDarkColor1;
            senderName.VerticalOptions = LayoutOptions.Center;
            messageLayoutContainer.Children.Add(senderName);
            // White bubble with a 2-unit grey border and corner radius 7, in row 1, column 1,
            // under the sender name.
            var attachmentBubble = new RadBorder();
            attachmentBubble.SetValue(Grid.RowProperty, 1);
            attachmentBubble.SetValue(Grid.ColumnProperty, 1);
            attachmentBubble.Margin = new Thickness(0, 0, 0, 0);
            attachmentBubble.BackgroundColor = Color.White;
            attachmentBubble.BorderColor = ColorConstants.TextGrayColor1;
            attachmentBubble.BorderThickness = new Thickness(2, 2, 2, 2);
            attachmentBubble.CornerRadius = new Thickness(7, 7, 7, 7);
            attachmentBubble.HorizontalOptions = LayoutOptions.Start;
            var attachmentLayout = new StackLayout();
            attachmentLayout.HorizontalOptions = LayoutOptions.Start;
            attachmentLayout.Orientation = StackOrientation.Horizontal;
            var openAttachmentGesture = new TapGestureRecognizer();
            openAttachmentGesture.NumberOfTapsRequired = 1;
            // A single tap on the icon and file details runs OpenAttachmentViewerPdfOrTxt.
            openAttachmentGesture.Tapped += OpenAttachmentViewerPdfOrTxt;
            attachmentLayout.GestureRecognizers.Add(openAttachmentGesture);
            var attachmentPreviewImage = new CachedImage();
            attachmentPreviewImage.Margin = new Thickness(10, 5, 10, 5);
            attachmentPreviewImage.Aspect = Aspect.AspectFill;
            attachmentPreviewImage.DownsampleToViewSize = true;
            attachmentPreviewImage.HorizontalOptions = LayoutOptions.Fill;
            // PdfPreview.png is the default icon.
            attachmentPreviewImage.Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("PdfPreview.png");
            attachmentPreviewImage.VerticalOptions = LayoutOptions.Fill;
            attachmentPreviewImage.WidthRequest = 30;
            var isPdfBinding = new Binding();
            isPdfBinding.Path = "Data.IsPDF";
            // When Data.IsPDF matches "false", the trigger swaps the icon to TextFilePreview.png.
            // When the trigger no longer applies, the source returns to PdfPreview.png.
            var textFilePreviewTrigger = new DataTrigger(typeof(CachedImage));
            textFilePreviewTrigger.Binding = isPdfBinding;
            textFilePreviewTrigger.Value = "false";
            var textFilePreviewSetter = new Setter();
            textFilePreviewSetter.Property = CachedImage.SourceProperty;
            textFilePreviewSetter.Value = "TextFilePreview.png";
            textFilePreviewSetter.Value = new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("TextFilePreview.png");
            textFilePreviewTrigger.Setters.Add(textFilePreviewSetter);
            attachmentPreviewImage.Triggers.Add(textFilePreviewTrigger);
            attachmentLayout.Children.Add(attachmentPreviewImage);
            var attachmentDetailsLayout = new StackLayout();
            attachmentDetailsLayout.HorizontalOptions = LayoutOptions.Start;
            attachmentDetailsLayout.Orientation = StackOrientation.Vertical;
            attachmentDetailsLayout.Spacing = 0;
            var attachmentNameLabel = new Label();
            attachmentNameLabel.Margin = new Thickness(0, 5, 10, 0);
            attachmentNameLabel.Font = (Font)new FontTypeConverter().ConvertFromInvariantString("Roboto, Bold");
            attachmentNameLabel.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small");
            attachmentNameLabel.LineBreakMode = LineBreakMode.WordWrap;
            var attachmentNameBinding = new Binding();
            // Binds to the item's own Text, not to a field of Data, so the file name shown is the
            // message text.
            attachmentNameBinding.Path = "Text";
            attachmentNameLabel.SetBinding(Label.TextProperty, attachmentNameBinding);
            attachmentNameLabel.TextColor = ColorConstants.TextGrayColor1;
            attachmentNameLabel.VerticalOptions = LayoutOptions.StartAndExpand;
            attachmentDetailsLayout.Children.Add(attachmentNameLabel);
            var fileSizeLabel = new Label();
            fileSizeLabel.Font = (Font)new FontTypeConverter().ConvertFromInvariantString("Roboto");
            fileSizeLabel.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small");
            fileSizeLabel.LineBreakMode = LineBreakMode.WordWrap;
            var fileSizeBinding = new Binding();
            // The second line under the name shows Data.FileSize.
            fileSizeBinding.Path = "Data.FileSize";
            fileSizeLabel.SetBinding(Label.TextProperty, fileSizeBinding);
            fileSizeLabel.TextColor = ColorConstants.TextGrayColor1;
            fileSizeLabel.VerticalOptions = LayoutOptions.StartAndExpand;
            attachmentDetailsLayout.Children.Add(fileSizeLabel);
            attachmentLayout.Children.Add(attachmentDetailsLayout);
            var attachmentImage = new CachedImage();
            attachmentImage.DownsampleToViewSize = true;
            attachmentImage.IsVisible = (bool)new VisualElement.VisibilityConverter().ConvertFromInvariantString("False");
            var attachmentBinding = new Binding();
            attachmentBinding.Path = "Data.Attachment";
            attachmentImage.SetBinding(CachedImage.SourceProperty, attachmentBinding);
            attachmentLayout.Children.Add(attachmentImage);
            attachmentBubble.Content = attachmentLayout;
            messageLayoutContainer.Children.Add(attachmentBubble);
            // The container goes into the row root's single cell, which the timestamp below
            // shares.
            root.Children.Add(messageLayoutContainer);

            var timeStamp = new Label { StyleId = "TimeStamp" };
            nameScope.RegisterName("TimeStamp", timeStamp);
            timeStamp.Font = (Font)new FontTypeConverter().ConvertFromInvariantString("Roboto");
            timeStamp.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium");
            timeStamp.HorizontalOptions = LayoutOptions.End;
            // Opacity 0 keeps the timestamp laid out over the container's cell but not seen.
            timeStamp.Opacity = 0;
            var timeBinding = new Binding();
            timeBinding.Path = "Data.Time";
            timeStamp.SetBinding(Label.TextProperty, timeBinding);
            timeStamp.TextColor = ColorConstants.TextGrayColor1;
            timeStamp.VerticalOptions   = LayoutOptions.Center;
            root.Children.Add(timeStamp);
            // Returns the row root. Its binding context, the chat item, is set by the list that
            // uses the template.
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
		/// <summary>
		/// Returns a new DataTemplate whose factory builds an incoming text row. The container has
		/// a right margin of 25 and two Auto rows; column 0 holds the picture and initials layers
		/// across both rows, and column 1 holds the sender name above the grey message bubble.
		/// </summary>
		private DataTemplate CreateIncomingMessageTemplate()
		{
			return new DataTemplate(() =>
			{
				// The outer grid carries the pan gesture, and its single cell holds both the
				// message container and the timestamp.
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
				// Shows the picture layer when Data.ShowEmployeeImage matches "true"; the
				// picture's Source comes from the Author.Avatar style.
				var showImageTrigger = new DataTrigger(typeof(StackLayout))
				{
					Binding = new Binding("Data.ShowEmployeeImage"),
					Value = "true"
				};
				// Here the setter value is the bool true itself, so no VisibilityConverter is
				// needed.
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
				// Its style comes through FindTemplateStyle, which throws if the key is missing
				// from both the page's and the application's resources.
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
				// The same condition hides the initials layer, so exactly one of picture or
				// initials is seen when ShowEmployeeImage matches; otherwise the initials, drawn
				// later, cover the picture.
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
				// Shows the author's initials from Data.DisplayInitials in white on the coloured
				// circle.
				initialsLabel.SetBinding(Label.TextProperty, "Data.DisplayInitials");
				initialsFrame.Content = initialsLabel;
				pharmacyImageProfileInitials.Children.Add(initialsFrame);
				messageLayoutContainer.Children.Add(pharmacyImageProfileInitials);

				// Bold Roboto in Medium size. The "SenderName" style it receives binds Text to
				// Author.Name, and the other properties set here are local values that take
				// precedence over any style setters.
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

				// Grey bubble with corner radius 7 in row 1, column 1, aligned to the start so it
				// hugs the picture side.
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
				// FormattedText from Data.FormattedString keeps any spans and formatting the item
				// carries.
				messageText.SetBinding(Label.FormattedTextProperty, "Data.FormattedString");
				pharmacyMessage.Content = messageText;
				messageLayoutContainer.Children.Add(pharmacyMessage);

				messageParentLayout.Children.Add(messageLayoutContainer);

				// The transparent timestamp shares the outer grid's cell with the container,
				// aligned to the end.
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

				// Each call of the factory returns a new tree; one view can't be reused by two
				// rows.
				return messageParentLayout;
			});
		}

		/// <summary>
		/// Looks up a Style by key in the page's Resources first and in the application's resources
		/// second. Unlike FindStyle, the fallback uses the indexer and a hard cast. A missing key
		/// throws KeyNotFoundException, a null Application.Current throws NullReferenceException,
		/// and a value that isn't a Style throws InvalidCastException.
		/// </summary>
		private Style FindTemplateStyle(string key)
		{
			// Once InitializeComponent has run, both keys the builders use,
			// "IncomingMessageDisplayInitialsImageStyle" and "SenderName", are found in the page's
			// Resources.
			if (Resources != null && Resources.TryGetValue(key, out object value))
			{
				return (Style)value;
			}
			// Only reached when the page's Resources are null or lack the key.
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

        /// <summary>
        /// Each read creates another DataTemplate around LoadIncomingImageMessageTemplate. The
        /// Resources hold a separate template that reaches the same method through
        /// PharmacyImageMessageTemplateLoader.
        /// </summary>
        internal DataTemplate IncomingImageMessageTemplate => new DataTemplate(LoadIncomingImageMessageTemplate);

        /// <summary>
        /// Builds an incoming picture row. It has the same picture-or-initials column and sender
        /// name as an incoming text row, but the bubble is a fixed 175 by 175 image preview that
        /// opens the attachment viewer when tapped.
        /// </summary>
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
            // Here the value is the bool true, matching the visibility setters in
            // CreateIncomingMessageTemplate.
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
            // FindStyle returns null rather than throwing when the key can't be found, so a
            // missing style leaves the picture without its Author.Avatar binding instead of
            // failing.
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
            // When Data.ShowEmployeeImage matches "true", the initials are hidden and the picture
            // behind them in the shared cell is revealed.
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
            // The style supplies Text through its Author.Name binding. TextColor and
            // VerticalOptions are set afterwards as local values.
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
            // A fixed 175 by 175 grey square in row 1, column 1, aligned to the start.
            Grid.SetRow(pharmacyMessage, 1);
            Grid.SetColumn(pharmacyMessage, 1);

            var messageImagePreview = new CachedImage
            {
                StyleId = "MessageImagePreview",
                Aspect = Aspect.AspectFill,
                DownsampleToViewSize = true
            };
            // The preview comes from Data.AttachmentPlaceholder. While it loads,
            // LoadingPlaceholder shows ImageLoading.png, assigned from a string through
            // ImageSource's implicit conversion.
            messageImagePreview.SetBinding(CachedImage.SourceProperty, new Binding("Data.AttachmentPlaceholder"));
            messageImagePreview.LoadingPlaceholder = "ImageLoading.png";

            var openAttachmentGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            openAttachmentGesture.Tapped += OpenAttachmentViewer;
            // "." binds CommandParameter to the binding context itself, so OpenAttachmentViewer
            // gets the whole chat item as the Tapped event's Parameter, not just its Data as the
            // retry taps do.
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
            // The transparent timestamp is bound to Data.Time and aligned to the row's end.
            timeStamp.SetBinding(Label.TextProperty, new Binding("Data.Time"));
            timeStamp.TextColor = ColorConstants.TextGrayColor1;
            timeStamp.VerticalOptions = LayoutOptions.Center;
            messageParentLayout.Children.Add(timeStamp);

            return messageParentLayout;
        }

        /// <summary>
        /// Same two-level lookup as FindTemplateStyle, but tolerant: a missing key, a null
        /// Application.Current or a value that isn't a Style all give null. Assigning null to Style
        /// leaves the element unstyled.
        /// </summary>
        private Style FindStyle(string key)
        {
            // The page's own resources win over the application's when both hold the key.
            if (Resources != null && Resources.TryGetValue(key, out var resource))
                return resource as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out resource))
                return resource as Style;
            // Reached when neither dictionary has the key.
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
            // Drags on the row go to the page's OnPanUpdated, as in every other message row.
            gesture.PanUpdated += OnPanUpdated;

            // GestureRecognizers is a get-only collection, so the object initializer adds the
            // gesture to it rather than replacing it.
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
            // Row 0 holds the grey "Sending..." caption, right above the bubble in row 1; both are
            // aligned to the end.
            Grid.SetRow(CustomeContol, 0);
            Grid.SetColumn(CustomeContol, 0);

            // The left margin of 75 keeps the end-aligned bubble at least 75 units from the row's
            // left edge, so long text wraps instead of spanning the whole width. Its colour is a
            // fixed hex value, not one from ColorConstants.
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

            // Font sets the Roboto family at Medium size, and FontSize, assigned after it in the
            // initializer, sets the Medium size again.
            var layoutInnerContentMessageBubble = new Label()
            {
                Margin = new Thickness(7),
                Font = Font.OfSize("Roboto", NamedSize.Medium),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalOptions = LayoutOptions.Center
            };

            // Shows the message being sent from Data.FormattedString.
            layoutInnerContentMessageBubble.SetBinding(Label.FormattedTextProperty, "Data.FormattedString");

            radView.Content = layoutInnerContentMessageBubble;
            layoutInnerContent.Children.Add(CustomeContol);
            layoutInnerContent.Children.Add(radView);
            layout.Children.Add(layoutInnerContent);

            // The transparent timestamp is laid over the row's single cell, like in the other
            // rows.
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

            // The caption, bubble and timestamp are all children of this one grid, so each call
            // gives an independent row.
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
		/// <summary>
		/// Builds a sent text row with no caption: a bubble in the primary text colour with margins
		/// of 75 on the left and 10 on top, aligned to the end, plus a shared-style timestamp.
		/// </summary>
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
			// FormattedText from Data.FormattedString. Its vertical centring is set just after the
			// binding.
			messageLabel.SetBinding(Label.FormattedTextProperty, "Data.FormattedString");
			messageLabel.VerticalOptions = LayoutOptions.Center;

			outgoingMessage.Content = messageLabel;
			messageLayoutContainer.Children.Add(outgoingMessage);
			messageParentLayout.Children.Add(messageLayoutContainer);

			// CreateTimeStampLabel returns a new label on each call, because one View can have
			// only one parent.
			messageParentLayout.Children.Add(CreateTimeStampLabel());
			return messageParentLayout;
		}

		/// <summary>
		/// Builds a sent picture row: a 175 by 175 grey bubble at the row's end holding the
		/// attachment preview, which opens the attachment viewer when tapped.
		/// </summary>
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
			// Loads ImageLoading.png as a file while the bound preview is still loading.
			messageImagePreview.LoadingPlaceholder = ImageSource.FromFile("ImageLoading.png");

			var tapGestureRecognizer = new TapGestureRecognizer
			{
				NumberOfTapsRequired = 1
			};
			tapGestureRecognizer.Tapped += OpenAttachmentViewer;
			// "." passes the whole chat item to OpenAttachmentViewer as the Tapped event's
			// Parameter.
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			messageImagePreview.GestureRecognizers.Add(tapGestureRecognizer);

			outgoingMessage.Content = messageImagePreview;
			messageLayoutContainer.Children.Add(outgoingMessage);
			messageParentLayout.Children.Add(messageLayoutContainer);

			messageParentLayout.Children.Add(CreateTimeStampLabel());
			return messageParentLayout;
		}

		/// <summary>
		/// Builds the transparent, end-aligned Data.Time label shared by the two outgoing builders
		/// above. Each call returns a new label.
		/// </summary>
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
            // A fresh scope per row lets the six names below repeat in every row.
            var nameScope = new Xamarin.Forms.Internals.NameScope();

            var messageParentLayout = new Grid { StyleId = "MessageParentLayout" };
            Xamarin.Forms.Internals.NameScope.SetNameScope(messageParentLayout, nameScope);

            var messageLayoutContainer = new Grid { StyleId = "MessageLayoutContainer" };
            // StackLayout defaults to vertical, so the "Sending..." caption is placed above the
            // picture bubble.
            var messageStackLayout = new StackLayout { StyleId = "MessageStackLayout" };

            var sendingLabel = new Label
            {
                Margin = new Thickness(0, 10, 3, 0),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                Text = "Sending...",
                TextColor = ColorConstants.TextGrayColor2
            };

            // A 175 by 175 bubble with 10 on top and bottom and 75 on the left, aligned to the end
            // like sent picture rows.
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
            // Shows Data.AttachmentPlaceholder, with ImageLoading.png displayed until it loads.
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

            // The pan gesture is attached after the names are registered; the order makes no
            // difference to the built tree.
            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;
            messageParentLayout.GestureRecognizers.Add(panGesture);

            outgoingMessage.Content = messageImagePreview;
            // The caption is added before the bubble, which fixes their top-to-bottom order in the
            // vertical stack.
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
			/// <summary>
			/// Builds a failed picture row. A horizontal stack aligned to the end holds a vertical
			/// stack, with the red "Failed to Send" caption over a 175 by 175 picture bubble,
			/// followed by a 25 by 25 alert icon. A tap on the row passes Data to RetryActionTap,
			/// and drags go to OnPanUpdated.
			/// </summary>
			internal object LoadDataTemplate()
			{
				PanGestureRecognizer panGestureRecognizer = new PanGestureRecognizer();
				TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
				Label label = new Label();
				Color color = ColorConstants.TextGrayColor1;
				CachedImage cachedImage = new CachedImage();
				RadBorder outgoingMessage = new RadBorder();
				StackLayout messageStackLayout2 = new StackLayout();
				Xamarin.Forms.Image image = new Xamarin.Forms.Image();
				StackLayout messageStackLayout = new StackLayout();
				Grid messageLayoutContainer = new Grid();
				Color textGrayColor = ColorConstants.TextGrayColor1;
				Label timeStamp = new Label();
				Grid messageParentLayout = new Grid();
				Xamarin.Forms.Internals.NameScope nameScope = new Xamarin.Forms.Internals.NameScope();
				// The row's own NameScope holds eight names, so the same names can repeat in every
				// row.
				Xamarin.Forms.Internals.NameScope.SetNameScope(messageParentLayout, nameScope);
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageParentLayout", messageParentLayout);
				// Uses the scope name as the StyleId only when the element has none yet.
				if (messageParentLayout.StyleId == null)
				{
					messageParentLayout.StyleId = "MessageParentLayout";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageLayoutContainer", messageLayoutContainer);
				if (messageLayoutContainer.StyleId == null)
				{
					messageLayoutContainer.StyleId = "MessageLayoutContainer";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageStackLayout", messageStackLayout);
				if (messageStackLayout.StyleId == null)
				{
					messageStackLayout.StyleId = "MessageStackLayout";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("MessageStackLayout2", messageStackLayout2);
				if (messageStackLayout2.StyleId == null)
				{
					messageStackLayout2.StyleId = "MessageStackLayout2";
				}
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("OutgoingMessage", outgoingMessage);
				if (outgoingMessage.StyleId == null)
				{
					outgoingMessage.StyleId = "OutgoingMessage";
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
				((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("TimeStamp", timeStamp);
				if (timeStamp.StyleId == null)
				{
					timeStamp.StyleId = "TimeStamp";
				}
				// Handlers come from root, the page, so the row's drags and retry taps are handled
				// there.
				panGestureRecognizer.PanUpdated += root.OnPanUpdated;
				messageParentLayout.GestureRecognizers.Add(panGestureRecognizer);
				tapGestureRecognizer.Tapped += root.RetryActionTap;
				// The string path "Data" binds CommandParameter to the item's Data, which
				// RetryActionTap receives as the Tapped event's Parameter.
				tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Data");
				messageParentLayout.GestureRecognizers.Add(tapGestureRecognizer);
				// A horizontal stack with no spacing, aligned to the end, puts the alert icon
				// straight after the picture column at the row's trailing side.
				messageStackLayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
				messageStackLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
				messageStackLayout.SetValue(StackLayout.SpacingProperty, 0.0);
				label.SetValue(View.MarginProperty, new Thickness(0.0, 10.0, 3.0, 0.0));
				label.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, label));
				label.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
				// Red caption in Medium size, with a right margin of 3 matching the bubble's right
				// margin.
				label.SetValue(Label.TextProperty, "Failed to Send");
				label.SetValue(Label.TextColorProperty, Color.Red);
				messageStackLayout2.Children.Add(label);
				// Left margin of 75 and grey background; no top margin, because the caption above
				// already adds 10.
				outgoingMessage.SetValue(View.MarginProperty, new Thickness(75.0, 0.0, 3.0, 0.0));
				outgoingMessage.SetValue(VisualElement.BackgroundColorProperty, color);
				outgoingMessage.SetValue(RadBorder.CornerRadiusProperty, new Thickness(7.0));
				outgoingMessage.SetValue(VisualElement.HeightRequestProperty, 175.0);
				outgoingMessage.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
				outgoingMessage.SetValue(VisualElement.WidthRequestProperty, 175.0);
				cachedImage.SetValue(CachedImage.AspectProperty, Aspect.AspectFill);
				cachedImage.SetValue(CachedImage.DownsampleToViewSizeProperty, true);
				cachedImage.SetBinding(CachedImage.SourceProperty, "Data.AttachmentPlaceholder");
				// ImageSourceConverter turns "ImageLoading.png" into the image shown while
				// Data.AttachmentPlaceholder loads.
				cachedImage.SetValue(CachedImage.LoadingPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("ImageLoading.png"));
				outgoingMessage.SetValue(ContentView.ContentProperty, cachedImage);
				messageStackLayout2.Children.Add(outgoingMessage);
				messageStackLayout.Children.Add(messageStackLayout2);
				// A 25 by 25 icon with 15 on its left and 25 on its right, placed after the
				// picture column in the horizontal stack.
				image.SetValue(View.MarginProperty, new Thickness(15.0, 0.0, 25.0, 0.0));
				image.SetValue(VisualElement.HeightRequestProperty, 25.0);
				image.SetValue(Xamarin.Forms.Image.SourceProperty, new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString("message_failed_icon.png"));
				image.SetValue(VisualElement.WidthRequestProperty, 25.0);
				messageStackLayout.Children.Add(image);
				messageLayoutContainer.Children.Add(messageStackLayout);
				messageParentLayout.Children.Add(messageLayoutContainer);
				// FontTypeConverter turns "Roboto" into a Font of that family, and the size is
				// then set separately to Medium.
				timeStamp.SetValue(Label.FontProperty, new FontTypeConverter().ConvertFromInvariantString("Roboto"));
				timeStamp.SetValue(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, timeStamp));
				timeStamp.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
				// Opacity 0 makes the timestamp invisible while it is still laid out over the
				// row's cell.
				timeStamp.SetValue(VisualElement.OpacityProperty, 0.0);
				timeStamp.SetBinding(Label.TextProperty, "Data.Time");
				timeStamp.SetValue(Label.TextColorProperty, textGrayColor);
				timeStamp.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
				messageParentLayout.Children.Add(timeStamp);
				return messageParentLayout;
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
            // Wraps CreateChatTemplateLayout in a new ControlTemplate; each control the template
            // is applied to gets its own tree. InitializeComponent reaches the same builder
            // through CustomRadChatControlTemplateLoader instead.
            return new ControlTemplate(CreateChatTemplateLayout);
        }

        /// <summary>
        /// Builds the chat's control template: the message list on top, the connection warning
        /// below it and the input row at the bottom. Its names are registered in a NameScope of its
        /// own.
        /// </summary>
        private View CreateChatTemplateLayout()
        {
            // EVVORIOKeyboardView is the root, with rows of 2 spacing between the list, the
            // warning and the input.
            var gridChat = new EVVORIOKeyboardView
            {
                Margin = new Thickness(0),
                RowSpacing = 2
            };
            // The star row gives the list all the height that the two Auto rows below it leave.
            gridChat.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            gridChat.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridChat.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(gridChat, nameScope);

            // Registers an element in this template's scope and copies the name into StyleId when
            // none was set. Names must be unique within the scope, because registering one twice
            // throws.
            void RegisterTemplateName(string name, Element element)
            {
                ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName(name, element);
                if (element.StyleId == null)
                    element.StyleId = name;
            }

            // Message list
            var listView = new ChatListView();
            Grid.SetRow(listView, 0);
            // TemplateBinding paths resolve against the control the template is applied to. Its
            // style class, auto-scroll mode and scroll mediator pass straight through to the list.
            listView.SetBinding(Telerik.XamarinForms.Common.StyleManager.InheritedStyleClassProperty, new TemplateBinding("ActualStyleClass"));
            listView.SetBinding(ChatListView.AutoScrollModeProperty, new TemplateBinding("AutoScrollMode"));
            AutomationProperties.SetName(listView, "ChatListView");
            // The chat's ItemTemplateSelector becomes the list's ItemTemplate, so the
            // CustomChatItemTemplateSelector from InitializeComponent chooses each row's template.
            // The chat's Items feed the list.
            listView.SetBinding(Telerik.XamarinForms.DataControls.ItemsControl.ItemTemplateProperty, new TemplateBinding("ItemTemplateSelector"));
            listView.SetBinding(Telerik.XamarinForms.DataControls.ItemsControl.ItemsSourceProperty, new TemplateBinding("Items"));
            listView.SetBinding(ChatListView.ScrollMediatorProperty, new TemplateBinding("ActualScrollMediator"));
            gridChat.Children.Add(listView);

            // Connection warning
            var connectionWarning = new EVVORIOMessagingConnectionWarning();
            // The connection warning sits between the list and the input row and takes only the
            // height it needs.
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
            // The input grid has three rows: an empty first row (a default RowDefinition is
            // star-sized), a 1-unit row for the separator line and an Auto row for the camera
            // button and text frame.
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

            // The camera button is 50 by 50 on iOS and 50 wide by 60 high elsewhere, with taller
            // vertical padding off iOS. It is aligned to the bottom so it stays level with the
            // last line as the editor grows.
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
            // Clicks go to the page's CameraButtonClicked.
            cameraButton.Clicked += CameraButtonClicked;
            inputGrid.Children.Add(cameraButton);

            // The left margin of 50 keeps the frame clear of the 50-wide camera button that shares
            // row 2, column 0. InputTransparent true with CascadeInputTransparent false makes the
            // frame ignore touches while the editor and send button inside it still receive them.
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

            // AutoSize TextChanges lets the editor grow with its text between the minimum and
            // maximum heights set below, and the placeholder text comes from the app's resources.
            var messageEditor = new EVVORIOExpandableEditor
            {
                Placeholder = AppResources.MessagingScreen_Editor_Placeholder,
                Margin = new Thickness(12, 5, 0, 5),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AutoSize = EditorAutoSizeOption.TextChanges,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // An ordinary Binding, not a TemplateBinding, so ChatWidth is read from the editor's
            // binding context rather than from the templated chat.
            messageEditor.SetBinding(VisualElement.WidthRequestProperty, new Binding("ChatWidth"));
            messageEditor.Focused += ChatEntry_Focused;
            // The editor's height stays between 40 and 100 on iOS, or between 40 and 75 on other
            // platforms.
            messageEditor.SetValue(EVVORIOExpandableEditor.AutoSizeMinimumHeightProperty, 40d);
            messageEditor.AutoSizeMaximumHeight = OnPlatformValue(100d, 75d);
            // Editor.Text binds two-way by default, so typed text is written to the chat's
            // Message, and a change to Message also updates the editor.
            messageEditor.SetBinding(Editor.TextProperty, new TemplateBinding("Message"));
            chatEntryStack.Children.Add(messageEditor);

            // The send button is 75 by 45 on iOS and 65 by 55 elsewhere. The left padding of 25
            // pushes the arrow away from the text, and End alignment keeps it at the bottom as the
            // editor grows.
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
            // Clicks go to the page's SendButtonClicked.
            sendButton.Clicked += SendButtonClicked;
            chatEntryStack.Children.Add(sendButton);

            chatEntryFrame.Content = chatEntryStack;
            inputGrid.Children.Add(chatEntryFrame);
            gridChat.Children.Add(inputGrid);

            // Registration runs after the whole tree is built. Each name here is distinct, so no
            // call throws within this scope.
            RegisterTemplateName("gridChat", gridChat);
            RegisterTemplateName("chatListView", listView);
            RegisterTemplateName("inputGrid", inputGrid);
            RegisterTemplateName("chatEntryFrame", chatEntryFrame);
            RegisterTemplateName("chatEntryStack", chatEntryStack);
            RegisterTemplateName("chatEntry", messageEditor);
            RegisterTemplateName("SendButton", sendButton);

            return gridChat;
        }

        /// <summary>
        /// Returns the first argument when Device.RuntimePlatform is iOS and the second on every
        /// other platform, so the Android value also applies anywhere else. For example,
        /// OnPlatformValue(50d, 60d) gives a camera button 50 high on iOS and 60 high elsewhere.
        /// </summary>
        private static T OnPlatformValue<T>(T iOSValue, T androidValue)
        {
            return Device.RuntimePlatform == Device.iOS ? iOSValue : androidValue;
        }
        #endregion
    }
}
