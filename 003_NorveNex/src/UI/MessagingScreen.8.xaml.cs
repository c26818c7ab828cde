using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using Xamarin.Forms;

namespace NorveNex.UI
{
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
