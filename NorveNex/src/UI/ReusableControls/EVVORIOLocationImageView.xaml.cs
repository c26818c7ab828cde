/*
 * Shows a location's image and falls back to a default image view when loading fails. When the
 * image loads, its height at full page width is computed on the main thread. That height is
 * clamped to between 20% and 40% of the page height by switching to AspectFill. LoadLocationImage
 * must be called to start a load. The handlers attached in the constructor then react to its
 * success or failure.
 */
using NorveNex.Models.Locations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace NorveNex.UI.ReusableControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EVVORIOLocationImageView : ContentView
    {
        /// <summary>
        /// Both limits are percentages of the main page height, not fractions.
        /// </summary>
        float MAX_IMAGE_HEIGHT_PERCENT = 40f;
        float MIN_IMAGE_HEIGHT_PERCENT = 20f;

        public EVVORIOLocationImageView()
        {
            InitializeComponent();

            LocationImage.Success += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Worked example: an 800×400 image gives an aspect of 2, so on a page 360 wide
                    // it would be drawn 180 high.
                    double imageHeight = e.ImageInformation.OriginalHeight;
                    double imageAspect = e.ImageInformation.OriginalWidth / imageHeight;
                    double scaledHeight = Application.Current.MainPage.Width / imageAspect;
                    FixLocationImageIfNeeded(scaledHeight);
                });
            };

            LocationImage.Error += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // On a load error the loaded view is hidden and the default image takes its
                    // place.
                    LocationImage.IsVisible = false;
                    LocationImageDefault.IsVisible = true;
                });
            };
        }

        public void LoadLocationImage(Location location)
        {
            // With a null source nothing changes, so whichever view was visible before stays
            // visible.
            if (location.GetLocationImageSource() != null)
            {
                LocationImageDefault.IsVisible = false;
                LocationImage.IsVisible = true;
                LocationImage.Source = location.GetLocationImageSource();
            }

        }

        /// <summary>
        /// Example with a page 800 high: a scaled height of 180 is 22.5%, so nothing changes. A
        /// height of 400 is 50%, so the request becomes 320 with AspectFill. A height of 100 is
        /// 12.5%, so the request becomes 160.
        /// </summary>
        private void FixLocationImageIfNeeded(double imageHeight)
        {
            double totalHeight = Application.Current.MainPage.Height;
            double imageheightPercent = (imageHeight / totalHeight) * 100;

            if (imageheightPercent > MAX_IMAGE_HEIGHT_PERCENT)
            {
                LocationImage.Aspect = Aspect.AspectFill;
                LocationImage.HeightRequest = totalHeight * (MAX_IMAGE_HEIGHT_PERCENT / 100f);
            }

            if (imageheightPercent < MIN_IMAGE_HEIGHT_PERCENT)
            {
                LocationImage.Aspect = Aspect.AspectFill;
                LocationImage.HeightRequest = totalHeight * (MIN_IMAGE_HEIGHT_PERCENT / 100f);
            }
        }
    }
}
