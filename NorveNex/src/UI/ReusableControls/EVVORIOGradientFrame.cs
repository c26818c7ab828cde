/*
 * Frame that exposes start and end colors as bindable properties, defaulting to white and black
 * and binding two-way by default; its own code only stores these values.
 */
using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls
{
    public class EVVORIOGradientFrame : Frame
    {
        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(
            "StartColor", typeof(Color), typeof(EVVORIOGradientFrame), Color.White, BindingMode.TwoWay);

        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(
            "EndColor", typeof(Color), typeof(EVVORIOGradientFrame), Color.Black, BindingMode.TwoWay);

        /// <summary>
        /// Wrapper over StartColorProperty, so values set through bindings and styles are read
        /// here.
        /// </summary>
        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }

    }
}
