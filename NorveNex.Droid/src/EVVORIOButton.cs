/*
 * Renders the app's EVVORIOButton on Android as a single-line button whose font is fitted to its
 * size. When an element is attached, the renderer moves its SizeChanged handler to the new element
 * and applies the corner and alignment settings. Each size change then scales the font to the
 * height through TextSizeService and steps it by 0.01 until the text fits the width. A change in
 * the pressed state also broadcasts a NextClick message.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using NorveNex.UI.ReusableControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Runtime;
using System;
using Serilog;

namespace NorveNex.Droid
{
    public class EVVORIOButton : ButtonRenderer
    {
        public EVVORIOButton(Android.Content.Context context) : base(context)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                e.OldElement.SizeChanged -= NewElementOnSizeChanged;
            }
            if (e.NewElement == null)
            {
                return;
            }

            e.NewElement.SizeChanged += NewElementOnSizeChanged;

            // Cast with no null check: every Button this renderer receives must be an
            // EVVORIOButton.
            var evvorioButton = Element as NorveNex.UI.ReusableControls.EVVORIOButton;
            if (Control != null)
            {
                if (!evvorioButton.HasCornerRadius)
                {
                    evvorioButton.CornerRadius = 0;
                }
                if (evvorioButton.Alignment == "Left")
                {
                    Control.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
                }
                else if (evvorioButton.Alignment == "Right")
                {
                    Control.Gravity = GravityFlags.CenterVertical | GravityFlags.Right;

                }
                // Disallow wrapping
                Control.SetMaxLines(1);


            }
        }
        private void NewElementOnSizeChanged(object sender, System.EventArgs eventArgs)
        {
            if (sender is Button button)
            {
                // A HeightRequest below 1, such as the default of -1, means no height was set, so
                // the native line height is used instead.
                decimal btn_height = button.HeightRequest < 1 ? (decimal)Control.LineHeight : (decimal)button.HeightRequest;
                decimal fontSize = TextSizeService.CalculateTextSize((decimal)button.FontSize, 
                    btn_height, Convert.ToDecimal(Control.LineHeight));
                button.FontSize = (double)fontSize;

                // Until inspired otherwise, we're going to do size
                // measurement with a hack character at the end!

                decimal maxSize = (decimal)button.Width;
                decimal currentSize = (decimal)button.FontSize;
                var paint = new Android.Graphics.Paint();


                // shrink it if necessary

                paint.TextSize = (float)currentSize;
                // The marker suffix is measured along with the text, so the fit keeps about its
                // width free; it is cut off again at the end.
                button.Text = button.Text + "^----------"; // hack!
                var textSize = (decimal)paint.MeasureText(button.Text);
                // Shrinks only when the text is too wide and the button has a real width: from 16,
                // for example, it tries 15.99, 15.98 and so on, measuring each time until the text
                // fits.
                if(textSize > maxSize && maxSize > decimal.One)
                {
                    do
                    {
                        // shrink the text size
                        currentSize -= .01M;
                        paint.TextSize = (float)currentSize;
                        textSize = (decimal)paint.MeasureText(button.Text);
                    } while (textSize > maxSize);
                }

                // Left- and right-aligned buttons keep their padding and their shrunk size;
                // centred ones get padding from the measured width and may grow back.
                if ((Element as NorveNex.UI.ReusableControls.EVVORIOButton).Alignment != "Left"
                    && (Element as NorveNex.UI.ReusableControls.EVVORIOButton).Alignment != "Right")
                {
                    button.Padding = TextSizeService.CalculateThickness(maxSize, textSize);

                    // grow it if necessary
                    while (currentSize + .01M <= fontSize)
                    {
                        // Grows in 0.01 steps toward the height-based size and stops before the
                        // width would be exceeded; if nothing was shrunk, currentSize already
                        // equals fontSize and the loop does not run.
                        paint.TextSize = (float)(currentSize + .01M);
                        var grownSize = (decimal)paint.MeasureText(button.Text);
                        if (grownSize > maxSize)
                        {
                            break;
                        }
                        currentSize += .01M;
                        textSize = grownSize;
                    }

                }

                button.FontSize = (double)currentSize;
                // LastIndexOf finds the marker's caret even when the text itself contains one,
                // because the marker is always last.
                button.Text = button.Text.Substring(0, button.Text.LastIndexOf("^")); // take away the hack character

            }

        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Sent each time IsPressed changes, so a press and its release each send NextClick,
            // with this renderer as sender.
            if (e.PropertyName == "IsPressed")
            {
                MessagingCenter.Send(this, "NextClick");
            }
        }
    }
}
