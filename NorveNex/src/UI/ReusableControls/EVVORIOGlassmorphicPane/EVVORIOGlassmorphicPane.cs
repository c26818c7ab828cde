/*
 * Builds a translucent white card that shows a title above a centred horizontal row of buttons.
 * The caller builds the buttons, and each one runs its own supplied action. The pane adds the
 * buttons in list order. The title label is kept in a field so TitleText can read and change it
 * after construction. The title and the buttons take their font sizes from two separate font-size
 * strategies, each asked once when its control is built.
 */
using System;
using System.Collections.Generic;
using NorveNex.UI.Utilities.FontSize;
using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls.EVVORIOGlassmorphicPane
{
    /// <summary>
    /// A frosted, see-through card laid over a dashboard picture: a title and a row of buttons.
    /// </summary>
    public class EVVORIOGlassmorphicPane : Frame
    {
        readonly Label titleLabel;

        public string TitleText
        {
            get => titleLabel.Text;
            set => titleLabel.Text = value;
        }

        public EVVORIOGlassmorphicPane(string titleText, List<EVVORIOGlassmorphicButton> buttons, TextAlignment titleAlignment)
        {
            BackgroundColor = Color.FromRgba(255, 255, 255, 0.25);
            BorderColor = Color.FromRgba(255, 255, 255, 0.5);
            CornerRadius = 12;
            HasShadow = false;
            Margin = new Thickness(20);
            VerticalOptions = LayoutOptions.Center;

            titleLabel = new Label
            {
                Text = titleText,
                TextColor = Color.White,
                HorizontalTextAlignment = titleAlignment,
                FontSize = new GlassmorphicFontSizeStrategy().GetFontSizeForDevice()
            };

            var buttonRow = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center };
            // An empty list leaves the row empty; a null list throws as the loop starts.
            foreach (var button in buttons)
                buttonRow.Children.Add(button);

            Content = new StackLayout { Children = { titleLabel, buttonRow } };
        }
    }

    /// <summary>
    /// A button of a glassmorphic pane: a title, an optional second line and icon, and the action it runs.
    /// </summary>
    public class EVVORIOGlassmorphicButton : Button
    {
        public EVVORIOGlassmorphicButton(string titleText, string subText, string iconSource, TextAlignment alignment, Action clickAction)
        {
            // With a second line, both lines share one button text joined by a newline: "Refills"
            // and "2 due" give "Refills\n2 due". A null or empty subText gives the title alone.
            Text = string.IsNullOrEmpty(subText) ? titleText : titleText + "\n" + subText;
            if (!string.IsNullOrEmpty(iconSource))
                ImageSource = iconSource;
            BackgroundColor = Color.FromRgba(255, 255, 255, 0.35);
            TextColor = Color.White;
            FontSize = new GlassButtonFontSizeStrategy().GetFontSizeForDevice();
            // A null action is allowed, and the click then does nothing.
            Clicked += (sender, e) => clickAction?.Invoke();
        }
    }
}
