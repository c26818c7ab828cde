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

namespace NorveNex.UI
{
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
