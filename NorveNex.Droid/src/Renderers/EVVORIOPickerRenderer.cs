/*
 * Applies to every Xamarin.Forms Picker in the app. After the base class builds the native
 * control, its background is replaced with the spinner_bg drawable.
 */
using Android.Content;
using Android.Views;
using AndroidX.Core.Content;
using NorveNex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Picker), typeof(EVVORIOPickerRenderer))]
namespace NorveNex.Droid.Renderers
{
    class EVVORIOPickerRenderer : PickerRenderer
    {
        public EVVORIOPickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            // This step is skipped when the base class produced no native control.
            if (Control != null)
            {
                Control.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.spinner_bg);
            }
        }
    }
}
