/*
 * Replaces the Android renderer of every Xamarin.Forms Label, but only changes labels that are
 * NorveNex.EVVORIOLabel. Such a label with no maxLines is kept to one line, and on each size
 * change its font is scaled to its height and then fitted to its width in 0.01 steps. A label with
 * maxLines only gets that line limit.
 */
using System;
using NorveNex;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
[assembly: ExportRenderer(typeof(Label), typeof(NorveNex.Droid.EVVORIOLabel))]
namespace NorveNex.Droid
{



    public class EVVORIOLabel : LabelRenderer
    {
        public EVVORIOLabel(Android.Content.Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            // The handler comes off the old element before any type check, so a reused renderer
            // never resizes a label it no longer shows.
            if (e.OldElement != null)
            {
                e.OldElement.SizeChanged -= NewElementOnSizeChanged;
            }
            var prxlabel = Element as NorveNex.EVVORIOLabel;
            if (prxlabel == null)
            {
                return;
            }
            // A null maxLines turns on single-line fitting; the else branch sets the limit and
            // subscribes no size handler, so those labels keep their font size.
            if (prxlabel.maxLines == null)
            {
                Control.SetMaxLines(1);
                e.NewElement.SizeChanged += NewElementOnSizeChanged;
            }
            else
            {
                if (prxlabel.maxLines.HasValue)
                {
                    var maxlines = prxlabel.maxLines.Value;
                    Control.SetMaxLines(maxlines);
                }
            }
        }
        private void NewElementOnSizeChanged(object sender, EventArgs eventArgs)
        {
            if (sender is Label label)
            {
                // A HeightRequest below 1 means no height was set, so the native line height
                // stands in for it.
                decimal lbl_height = label.HeightRequest < 1 ? (decimal)Control.LineHeight : (decimal)label.HeightRequest;
                decimal fontSize = TextSizeService.CalculateTextSize((decimal)label.FontSize, lbl_height, Convert.ToDecimal(Control.LineHeight));
                label.FontSize = (double)fontSize;


                // Until inspired otherwise, we're going to do size
                // measurement with a hack character at the end!

                decimal maxSize = (decimal)label.Width;
                decimal currentSize = (decimal)label.FontSize;
                var paint = new Android.Graphics.Paint();


                // shrink it if necessary
                paint.TextSize = (float)currentSize;
                // The marker is two dashes longer than the button's; its width is kept free while
                // fitting, and it is stripped again at the end.
                label.Text = label.Text + "^------------"; // hack!
                var textSize = (decimal)paint.MeasureText(label.Text);
                if (textSize > maxSize && maxSize > decimal.One)
                {
                    do
                    {
                        // shrink the text size
                        currentSize -= .01M;
                        paint.TextSize = (float)currentSize;
                        textSize = (decimal)paint.MeasureText(label.Text);
                    } while (textSize > maxSize);
                }


                // grow it if necessary
                while (currentSize + .01M <= fontSize)
                {
                    // Unlike the button, every fitted label may grow back toward the height-based
                    // size, and its padding is left alone; with no shrinking, currentSize equals
                    // fontSize and nothing grows.
                    paint.TextSize = (float)(currentSize + .01M);
                    if ((decimal)paint.MeasureText(label.Text) > maxSize)
                    {
                        break;
                    }
                    currentSize += .01M;
                }

                label.FontSize = (double)currentSize;
                label.Text = label.Text.Substring(0, label.Text.LastIndexOf("^")); // take away the hack character

            }
        }
    }
}
