/*
 * Picks platform-dependent sizes for a labeled input row and applies them to the input, its grid
 * and its label. CalculateEntrySizesForScreen starts from defaults, overrides them for Android or
 * for iOS displays wider than 340, and returns seven values in a fixed positional order. Both
 * ApplyCalculatedEntrySize overloads deconstruct that tuple and set the same properties, so a
 * change to the tuple order must be made in both.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
namespace NorveNex.UI.ReusableControls
{
    public abstract class EVVORIOLabeledEntryBase :
        ContentView
    {
        
        public abstract int Position { get; set; }
        public EVVORIOEntry Entry;
         /// <summary>
         /// Returns height, minimum height, grid padding, entry font size, entry margin, vertical
         /// options and label font size, in that order, which differs from the order of the locals
         /// below.
         /// </summary>
         public static (double,double,Thickness,double,Thickness,LayoutOptions,double) CalculateEntrySizesForScreen() {
            double height = 24;
            double minHeight = 24;
            double fontSize = 21;
            Thickness entryMargin = new Thickness(2);
            Thickness mygridPadding = new Thickness(2);
            LayoutOptions myLayoutOption = new LayoutOptions(LayoutAlignment.Center, true);
            double fontsize2 = 18; 
            // Android raises height to 55 but leaves minimum height at 24. Platforms other than
            // Android and iOS keep every default.
            if (Device.RuntimePlatform == Device.Android) {
                height = 55;
                entryMargin = new Thickness(0, 0);
                fontSize = 19;
                mygridPadding = new Thickness(4);
                fontsize2 = 22;
            } else if (Device.RuntimePlatform == Device.iOS) {
                // Width is in pixels, so an iOS display 340 pixels wide or narrower keeps the
                // defaults.
                if (DeviceDisplay.MainDisplayInfo.Width > 340) {
                    height = 44;
                    minHeight = 44;
                    entryMargin = new Thickness(4);
                    fontSize = 24;
                    mygridPadding = new Thickness(4);
                    fontsize2 = 18; 
                }
            }
            return (height, minHeight,  mygridPadding, fontSize,entryMargin,myLayoutOption, fontsize2);
        }
        public static void ApplyCalculatedEntrySize(Xamarin.Forms.Entry entry, Xamarin.Forms.Grid grid,Xamarin.Forms.Label label) {
            (var height, var minHeight,var mygridPadding, var fontSize,Thickness entryMargin,LayoutOptions myLayoutOption, double fontsize2) = CalculateEntrySizesForScreen();
            entry.HeightRequest = height;
            entry.MinimumHeightRequest= minHeight;
            entry.Margin = entryMargin;
            entry.VerticalOptions = myLayoutOption;
            entry.FontSize = fontSize;
            grid.Padding=mygridPadding;
            label.FontSize=fontsize2;
        }
        /// <summary>
        /// Makes the same assignments as the Entry overload, applied to a Picker.
        /// </summary>
        public static void ApplyCalculatedEntrySize(Xamarin.Forms.Picker entry, Xamarin.Forms.Grid grid,Xamarin.Forms.Label label) {
            (var height, var minHeight,var mygridPadding, var fontSize,Thickness entryMargin,LayoutOptions myLayoutOption, double fontsize2) = CalculateEntrySizesForScreen();
            entry.HeightRequest = height;
            entry.MinimumHeightRequest= minHeight;
            entry.Margin = entryMargin;
            entry.VerticalOptions = myLayoutOption;
            entry.FontSize = fontSize;
            grid.Padding=mygridPadding;
            label.FontSize=fontsize2;
        }
    }
}
