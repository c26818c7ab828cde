/*
 * Computes a reduced font size that fits a given height, and a negative margin based on the
 * difference between two widths.
 */
using Xamarin.Forms;

namespace NorveNex
{
    public class TextSizeService
    {
        public static decimal CalculateTextSize(decimal originalTextSize, decimal HeightRequest, decimal LineHeight)
        {
            var textSize = originalTextSize;
            // Example: size 20, height 15 and line height 24 step down to 12, the first size where
            // size times 1.18 is at most 15.
            if (LineHeight > HeightRequest && HeightRequest > (1))
            {
                decimal ourValue;
                do
                {
                    textSize -= 1;
                    ourValue = textSize * (decimal)1.18;
                }
                while (ourValue > HeightRequest);
            }
            return textSize;
        }

        public static Thickness CalculateThickness(decimal elementWidth, decimal txtWidth)
        {
            var negativeMarginValue = ((elementWidth - txtWidth) / 2 + 1) * -1;

            return new Thickness((double)negativeMarginValue);
        }
    }
}
