/*
 * Wraps two XAML images, background and image, behind two bindable ImageSource properties. Each
 * property's change callback copies the new value onto its element, so setting a property from
 * code or from a one-way binding updates the visible image.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Wizards
{
    public partial class ExplanationImageView : ContentView
    {
        /// <summary>
        /// With a null default, the callback does not run until a different value is set, so the
        /// element keeps any XAML source until then.
        /// </summary>
        public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(nameof(BackgroundImageSource), typeof(ImageSource), typeof(ExplanationImageView), (ImageSource)null, BindingMode.OneWay, null, BackgroundImageSourcePropertyChanged);
        public ImageSource BackgroundImageSource
        {
            get => (ImageSource)GetValue(BackgroundImageSourceProperty);
            set => SetValue(BackgroundImageSourceProperty, value);
        }

        public static void BackgroundImageSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ExplanationImageView explanationImageView = (ExplanationImageView)bindable;
            // Xamarin.Forms calls this only when the value actually changes, so setting the same
            // source again does not reassign it.
            explanationImageView.background.Source = (ImageSource)newValue;
        }

        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ExplanationImageView), (ImageSource)null, BindingMode.OneWay, null, ImageSourcePropertyChanged);
        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public static void ImageSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ExplanationImageView explanationImageView = (ExplanationImageView)bindable;
            explanationImageView.image.Source = (ImageSource)newValue;
        }

        public ExplanationImageView()
        {
            InitializeComponent();
        }
    }
}
