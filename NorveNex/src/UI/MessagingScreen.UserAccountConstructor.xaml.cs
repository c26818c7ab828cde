/*
 * Builds the page for a given account. After InitializeComponent has run, it gives parentContainer
 * three templates made in code: a red message bubble for an outgoing row, a centred line of grey
 * text, and a Load More Messages button. The bubble row sends drags to OnPanUpdated and taps to
 * RetryActionTap, and the button sends clicks to LoadMoreMessageClicked, so the rows that
 * parentContainer creates reach this page's handlers. Once the templates are in place, the
 * constructor records the load time, switches off several of the chat's built-in displays and
 * calls SetImage as its last step.
 */
using System;
using Realms;
using NorveNex.Model.Account;
using NorveNex.UI.ReusableControls;
using Serilog;
using Telerik.XamarinForms.ConversationalUI;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorveNex.UI.Messaging;
using SkiaSharp;
using Microsoft.AppCenter.Crashes;
using NorveNex.UI.UIStandards;
using FFImageLoading;

namespace NorveNex.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagingScreen : EVVORIOThemedContentPage
    {
        UserAccount userInfo;
        public MessagingScreen(UserAccount user)
        {
            InitializeComponent();
            // Each call of this factory builds a new row: an outer Grid with a pan recognizer and
            // a tap recognizer, an inner container holding the red bubble, and a transparent
            // timestamp.
            parentContainer.DataTemplate = new DataTemplate(() =>
            {
                // A container layout for our custom message view. This layout 
                // serves as the so-called visual tree for our Message element.
                Grid parentLayout = new Grid
                {
                    StyleId = "MessageParentLayout",
                    Margin = new Thickness(0, 10, 5, 0)
                };

                var panGestureRecognizer = new PanGestureRecognizer();
                // Drags anywhere on the row go to the page's OnPanUpdated handler.
                panGestureRecognizer.PanUpdated += OnPanUpdated;
                parentLayout.GestureRecognizers.Add(panGestureRecognizer);

                var recongnizer = new TapGestureRecognizer();
                recongnizer.Tapped += RetryActionTap;
                // CommandParameter is bound to the item's Data, so RetryActionTap receives that
                // object as the Tapped event's Parameter, not the whole chat item.
                recongnizer.SetBinding(TapGestureRecognizer.CommandParameterProperty,
                   new Binding("Data"));
                parentLayout.GestureRecognizers.Add(recongnizer);

                var messageLayoutContainer = new Grid
                {
                    StyleId = "MessageLayoutContainer"
                };

                // Red background, corner radius 7 and End alignment draw the bubble at the
                // trailing side of the row. HeightRequest 50 asks for a height of 50 whatever the
                // length of the text.
                var childElement = new RadBorder
                {
                    StyleId = "OutgoingMessage",
                    BackgroundColor = Color.Red,
                    CornerRadius = new Xamarin.Forms.Thickness(7),
                    HeightRequest = 50,
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.End,

                    Content = new StackLayout()
                    {
                        Margin = new Thickness(7),
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            new Xamarin.Forms.Label
                            {
                                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Xamarin.Forms.Label)),
                                FontFamily="Roboto"
                            }.Bind(Xamarin.Forms.Label.FormattedTextProperty, "Data.FormattedString")
                        }
                    }
                };

                // The container has no row or column definitions, so the bubble fills its single
                // cell.
                messageLayoutContainer.Children.Add(childElement);

                parentLayout.Children.Add(messageLayoutContainer);

                // Opacity 0 keeps the label in the layout but unseen until its Opacity changes.
                // Its text comes from the item's Data.Time.
                var timeStamp = new Xamarin.Forms.Label
                {
                    StyleId = "TimeStamp",
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.End,
                    Opacity = 0,
                    TextColor = ColorConstants.TextGrayColor1,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Xamarin.Forms.Label)),
                    VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                    FontFamily="Roboto"
                }.Bind(Xamarin.Forms.Label.TextProperty, "Data.Time");


                // No row or column is set, so the timestamp shares cell 0,0 with the container
                // and, aligned to the end, is drawn on top of it.
                parentLayout.Children.Add(timeStamp);
                return parentLayout;
            });
            // Plain centred text row in a grid with one Auto row. nameof(LinkMessageData.Text) is
            // only the string "Text", so the label shows the Text property of whatever item is
            // bound.
            parentContainer.MessageTemplate = new DataTemplate(() =>
            {
                var attachmentsContainer =
                new Grid
                {
                    Margin = new Thickness(10, 10, 10, 0),
                    RowDefinitions = { new RowDefinition { Height = GridLength.Auto } }
                };
                var messageContainer = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Children = { new Xamarin.Forms.Label
                    {
                            FontFamily="Roboto",
                            FontSize = 16,
                            VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                            TextColor = ColorConstants.TextGrayColor2
                        }.Bind(Xamarin.Forms.Label.TextProperty, nameof(LinkMessageData.Text)) }
                };
                Grid.SetRow(messageContainer, 0);
                attachmentsContainer.Children.Add(messageContainer);
                return attachmentsContainer;
            });
            // Builds a centred Load More Messages button inside a grid with horizontal margins of
            // 10.
            parentContainer.LoadMoreMessageTemplate = new DataTemplate(() =>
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
                    VerticalOptions = LayoutOptions.Center
                };
                // Each row built from this template wires its own button to the page's
                // LoadMoreMessageClicked.
                loadMoreButton.Clicked += LoadMoreMessageClicked;

                var parentLayout = new Grid
                {
                    Margin = new Thickness(10, 0, 10, 0),
                    Children = {
                        new StackLayout() {
                            Orientation = StackOrientation.Horizontal,
                            Children = {loadMoreButton },
                            HorizontalOptions = LayoutOptions.Center
                        }
                    }
                };

                return parentLayout;
            });
            // Records the local time at which this screen was constructed.
            loadLastTime = DateTime.Now;
            // Turns off the chat's own timestamp, author name and attachment-pick button, because
            // the templates above draw their own timestamp.
            parentContainer.ShowMessageTimestamp = false;
            parentContainer.ShowMessageAuthorName = false;
            // Composite format with one placeholder, {0}, in front of the words "is Typing".
            parentContainer.TypingIndicatorFormat = "{0} is Typing";
            parentContainer.AttachmentsPickButtonVisibility = false;
            // Runs after every template and option above has been set.
            SetImage()
;      }
    }
}
