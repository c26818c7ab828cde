using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace NorveNex.Droid
{
    using Android.Content;
    using Android.Views;
    using Xamarin.Forms;

    /// <summary>
    /// PR x forms view to native droid.
    /// </summary>
    public class EVVORIOFormsViewToNativeDroid
	{
        /// <summary>
        /// Converts the forms to native.
        /// </summary>
        /// <returns>The forms to native.</returns>
        /// <param name="view">View.</param>
        /// <param name="size">Size.</param>
        /// <param name="context">Context.</param>
		public static ViewGroup ConvertFormsToNative(Xamarin.Forms.View view, Rectangle size, Context context)
		{
			var vRenderer = Platform.CreateRendererWithContext(view, context);
			var viewGroup = vRenderer.View;
			vRenderer.Tracker.UpdateLayout();
			var layoutParams = new ViewGroup.LayoutParams((int)size.Width, (int)size.Height);
			viewGroup.LayoutParameters = layoutParams;
			view.Layout(size);
		    viewGroup.Layout(0, 0, (int)size.Width, (int)size.Height);
		    return (ViewGroup)viewGroup;
		}
	}
}
