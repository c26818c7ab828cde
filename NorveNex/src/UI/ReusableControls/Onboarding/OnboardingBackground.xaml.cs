/*
 * Builds one onboarding background page from a slide: the constructor makes either the video view
 * or the image view visible, based on the slide's file type, and loads the slide's file into it as
 * a URI, a resource or an image source.
 */
using NorveNex.UI.ReusableControls.Video;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.ReusableControls.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingBackground : ContentPage
    {
        public OnboardingBackground(OnboardingSlide slide)
        {
            InitializeComponent();
            // A file type that matches no case leaves both views as the XAML set them.
            switch (slide.FileType)
            {
                case SlideFileType.VideoURL:
                    video.IsVisible = true;
                    video.Source = VideoSource.FromUri(slide.File);
                    break;
                case SlideFileType.VideoResource:
                    video.IsVisible = true;
                    video.Source = VideoSource.FromResource(slide.File);
                    break;
                case SlideFileType.Image:
                    image.IsVisible = true;
                    image.Source = slide.File;
                    break;
            }
            layout.Scale = 0.9;
        }

    }
}
