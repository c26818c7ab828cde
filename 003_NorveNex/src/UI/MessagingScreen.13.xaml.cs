using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using Telerik.XamarinForms.ConversationalUI;
using FFImageLoading.Transformations;
using FFImageLoading;
using NorveNex.Framework.MessagingSupport;
using NorveNex.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;
using Serilog;
using System.Text.RegularExpressions;
using Microsoft.AppCenter.Crashes;
using System.Web;

namespace NorveNex.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagingScreen : EVVORIOThemedContentPage
    {
        #region UI Overrides
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                if (!SettingsManager.IsTestData && !SettingsManager.IsDemoMode) MessagingApiHelper.OnMessagingScreenAppeared();

                ViewModel.MessagingViewModel messagingViewModel = this.BindingContext as ViewModel.MessagingViewModel;
                if (messagingViewModel != null)
                {
                    chatEntry.Focus();
                    chatEntry.CursorPosition = chatEntry.Message != null ? chatEntry.Message.Length : 0;
                }

                ScrollToMostRecentMessage();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error performing MessagingScreen.OnAppearing()");
            }
        }

        protected override void OnDisappearing()
        {
            MessagingApiHelper.MessagingSideMenu?.CloseSideMenu(true);
            chatEntry.Unfocus();
            base.OnDisappearing();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == "Height" && chatEntry.IsFocused)
            {
                ScrollToMostRecentMessage();
            }

            base.OnPropertyChanged(propertyName);
        }
        #endregion

        #region FFImageLoading Initialization
        /// <summary>
        /// This must be called before MessagingScreen and any other controls on the page are initialized.
        /// </summary>
        public static void InitializeImageLoading()
        {
            CachedImageRenderer.Init();
        }

        /// <summary>
        /// Creates a CachedImage instance with the default UI settings for Messaging
        /// </summary>
        /// <returns>An instance of CachedImage used for Messaging</returns>
        public static CachedImage CreateDefaultCachedImage()
        {
            var image = new CachedImage();
            image.HeightRequest = HeightRequest;
            image.WidthRequest = WidthRequest;
            image.BitmapOptimizations = false;
            image.TransformPlaceholders = false;
            image.Transformations.Add(new CircleTransformation());
            image.Aspect = Aspect.AspectFill;
            image.VerticalOptions = LayoutOptions.Center;
            image.HorizontalOptions = LayoutOptions.Center;
            image.CacheDuration = new TimeSpan(365, 0, 0, 0); //One year to match Profile Images
            image.DownsampleToViewSize = true;
            image.DisposeOnBackground = false;
            image.RetryCount = 8;
            image.RetryDelay = 250;

            return image;
        }

        /// <summary>
        /// Creates a CachedImage instance with the default UI settings for Messaging for group chat images
        /// </summary>
        /// <returns>An instance of CachedImage used for Messaging</returns>
        public static CachedImage CreateGroupChatCachedImage(double borderThickness)
        {
            var image = new CachedImage();
            image.HeightRequest = 100;
            image.WidthRequest = 100;
            image.BitmapOptimizations = false;
            image.TransformPlaceholders = false;
            image.Aspect = Aspect.AspectFill;
            image.VerticalOptions = LayoutOptions.Center;
            image.HorizontalOptions = LayoutOptions.Center;

            // Explicitly declare the same image size for group chat border and image so the border doesn't cut off
            // Filling extra space with red does show the border correctly, however this greatly compresses the photos
            float diameter = 50f;

            image.Transformations.Add(new CircleTransformation(borderThickness, ColorConstants.LightBlueColor.ToHex())
            {
                CropWidthRatio = diameter,
                CropHeightRatio = diameter,
            });
            image.LoadingPlaceholder = GROUP_CHAT_FFIMAGE_HOLDER_PATH;
            image.ErrorPlaceholder = GROUP_CHAT_FFIMAGE_HOLDER_PATH;
            image.CacheDuration = new TimeSpan(365, 0, 0, 0); //One year to match Profile Images
            image.DownsampleToViewSize = true;
            image.DisposeOnBackground = false;
            image.RetryCount = 8;
            image.RetryDelay = 250;

            return image;
        }
        #endregion

        #region Constructor / Initialization

        public MessagingScreen()
        {
            try
            {
                InitializeComponent();
                BindingContext = new ViewModel.MessagingViewModel();
                
                if (!SettingsManager.IsTestData && !SettingsManager.IsDemoMode) 
                    MessagingApiHelper.MessagingScreenCreated();

                SetupDataTemplates();
                SetupConnectionWarning();

                chatListView.IsUserScrolled = ScrollCheck;

                chatEntry.CursorPositionChanged += ChatEntry_CursorPositionChanged;
            }
            catch (Exception e)
            {
                Log.Error(e, "Something failed while initializing the MessagingScreen Constructor");
            }
        }

        ~MessagingScreen()
        {
            chatEntry.CursorPositionChanged -= ChatEntry_CursorPositionChanged;
        }
        #endregion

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

        #region UI Event Handlers
        /// <summary>
        /// Opens Camera screen
        /// </summary>
        public void CameraButtonClicked(object sender, EventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await LocalAuthenticationService.Instance.IsAuthenticatedWithLocalAuthentication())
                        MessagingApiHelper.MessagingSideMenu?.ToggleSideMenu();
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "CameraButtonClicked encountered an exception");
            }
        }

        /// <summary>
        /// Event Handler for Focus for the chat entry
        /// </summary>
        public void ChatEntry_Focused(object sender, FocusEventArgs e)
        {
            ScrollToMostRecentMessage();
        }

        /// <summary>
        /// Event Handler for when the CurstorPosition changes for the chat entry
        /// </summary>
        public void ChatEntry_CursorPositionChanged(object sender, EventArgs e)
        {
            ScrollToMostRecentMessage();
        }

        public void SendButtonClicked(object sender, EventArgs e)
        {
            // Take the text from ChatEntry, send a message with it, then wipe out ChatEntry
            ViewModel.MessagingViewModel messagingViewModel = this.BindingContext as ViewModel.MessagingViewModel;
            if (messagingViewModel != null)
            {
                Dispatcher.BeginInvokeOnMainThread(() =>
                {
                    if (messagingViewModel.SendMessageCommand != null && !string.IsNullOrWhiteSpace(chatEntry.Message) && IsConnected)
                    {
                        messagingViewModel.SendMessageCommand.Execute(chatEntry.Message);
                        chatEntry.Message = "";
                    }
                });
            }
        }
        #endregion

        #region UI Controls / Data Management / Methods
        #region Image Hyperlinks
        private static readonly Regex _hyperlinkRegex = new Regex(@"((http|https|www|WWW)[\w\-]+\.[\w\-:&#\.=\?/~]+[^\s\)\(])+");

        public static string AddHTMLToWebHyperlinks(string text)
        {
            HashSet<string> hyperlinkUris = GetHyperlinksFromText(text);

            if (hyperlinkUris != null)
            {
                foreach (string hyperlinkUri in hyperlinkUris)
                {
                    string finalUri = hyperlinkUri;
                    if (!finalUri.StartsWith("http://") && !finalUri.StartsWith("https://"))
                    {
                        finalUri = "https://" + finalUri;
                    }

                    text = text.Replace(hyperlinkUri, $"<a href='{finalUri}'>{hyperlinkUri}</a>");
                }
            }

            return text;
        }

        public static HashSet<string> GetHyperlinksFromText(string text)
        {
            HashSet<string> uris = null;

            if (!String.IsNullOrWhiteSpace(text) && text.Contains("."))
            {
                MatchCollection mcHyperlinkUris = _hyperlinkRegex.Matches(text);

                if (mcHyperlinkUris != null && mcHyperlinkUris.Count > 0)
                {
                    uris = new HashSet<string>();

                    foreach (Match match in mcHyperlinkUris)
                    {
                        if (match.Value.Contains("."))
                        {
                            uris.Add(match.Value);
                        }
                    }
                }
            }

            return uris;
        }
        #endregion
        #endregion
    }
}
