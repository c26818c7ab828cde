/*
 * Part of the messaging page: it sets a new MessagingViewModel as binding context, wires the chat
 * entry and list, and scrolls to the newest message when the page appears, the entry gains focus,
 * the cursor moves, or the page height changes while the entry has focus. Outside test data and
 * demo mode, the messaging API helper is told when the screen is created and when it appears.
 * Static helpers build the CachedImage controls used for profile and group chat pictures, and find
 * web links in message text and wrap them in anchor tags.
 */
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

                // Test data and demo mode skip the messaging API calls here and in the
                // constructor.
                if (!SettingsManager.IsTestData && !SettingsManager.IsDemoMode) MessagingApiHelper.OnMessagingScreenAppeared();

                ViewModel.MessagingViewModel messagingViewModel = this.BindingContext as ViewModel.MessagingViewModel;
                // The entry is focused and the cursor placed after any draft, so a 12-character
                // draft puts it at 12 and a null message at 0.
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
            // Any open side menu is closed and the entry loses focus before the page goes.
            MessagingApiHelper.MessagingSideMenu?.CloseSideMenu(true);
            chatEntry.Unfocus();
            base.OnDisappearing();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // A height change while the entry has focus scrolls so the newest message stays in
            // view above the entry.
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
            image.HeightRequest = 50; // the 50-unit circle of the messaging profile images
            image.WidthRequest = 50;
            image.BitmapOptimizations = false;
            image.TransformPlaceholders = false;
            image.Transformations.Add(new CircleTransformation());
            image.Aspect = Aspect.AspectFill;
            image.VerticalOptions = LayoutOptions.Center;
            image.HorizontalOptions = LayoutOptions.Center;
            image.CacheDuration = new TimeSpan(365, 0, 0, 0); //One year to match Profile Images
            image.DownsampleToViewSize = true;
            image.DisposeOnBackground = false;
            // Each load retries up to 8 times, 250 ms apart.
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
            // Requested at 100 units, twice the profile image, while the 50 by 50 crop ratios
            // below keep the crop square so the circle and border stay round.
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

            // The caller's border thickness is drawn in the light blue colour constant.
            image.Transformations.Add(new CircleTransformation(borderThickness, ColorConstants.LightBlueColor.ToHex())
            {
                CropWidthRatio = diameter,
                CropHeightRatio = diameter,
            });
            // The same placeholder shows while loading and when loading fails.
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
                // Set before the handlers run; they cast it back and do nothing when it is not a
                // MessagingViewModel.
                BindingContext = new ViewModel.MessagingViewModel();
                
                if (!SettingsManager.IsTestData && !SettingsManager.IsDemoMode) 
                    MessagingApiHelper.MessagingScreenCreated();

                SetupDataTemplates();
                SetupConnectionWarning();

                // The list asks ScrollCheck whether the user has scrolled.
                chatListView.IsUserScrolled = ScrollCheck;

                chatEntry.CursorPositionChanged += ChatEntry_CursorPositionChanged;
            }
            catch (Exception e)
            {
                // A failure anywhere in setup is logged and not rethrown, so the page is still
                // created with the steps before the failure in place.
                Log.Error(e, "Something failed while initializing the MessagingScreen Constructor");
            }
        }

        ~MessagingScreen()
        {
            chatEntry.CursorPositionChanged -= ChatEntry_CursorPositionChanged;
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
                    // The side menu toggles only after local authentication succeeds.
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
                    // Sending needs a command, non-blank text and a connection; otherwise the text
                    // stays in the entry, and after a send the entry is cleared.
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
        private static readonly Regex _hyperlinkRegex = new Regex(@"(((http|https)://|(www|WWW)\.)[\w\-]+\.[\w\-:&#\.=\?/~]+[^\s\)\(])+");

        public static string AddHTMLToWebHyperlinks(string text)
        {
            // A null set means no links were found, and the text is returned unchanged.
            HashSet<string> hyperlinkUris = GetHyperlinksFromText(text);

            if (hyperlinkUris != null)
            {
                text = _hyperlinkRegex.Replace(text, match =>
                {
                    string hyperlinkUri = match.Value;
                    // A match not in the set is put back exactly as it was.
                    if (!hyperlinkUris.Contains(hyperlinkUri))
                        return hyperlinkUri;

                    string finalUri = hyperlinkUri;
                    if (!finalUri.StartsWith("http://") && !finalUri.StartsWith("https://"))
                    {
                        finalUri = "https://" + finalUri;
                    }

                    return $"<a href='{finalUri}'>{hyperlinkUri}</a>";
                });
            }

            return text;
        }

        public static HashSet<string> GetHyperlinksFromText(string text)
        {
            // Returns null rather than an empty set when the text is blank, has no dot or has no
            // matches; AddHTMLToWebHyperlinks tests for that null.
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
                            // The set holds one entry for a link that appears several times, and
                            // the replacement still wraps every occurrence.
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
