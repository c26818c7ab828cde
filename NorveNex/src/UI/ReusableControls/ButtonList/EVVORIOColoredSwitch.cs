/*
 * A Switch that adds four bindable colours, one each for the track and thumb in the on and off
 * states. Each is a BindableProperty with a CLR wrapper over GetValue and SetValue, so bindings,
 * styles and code all set the same stored value.
 */
using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls.ButtonList
{
    public class EVVORIOColoredSwitch : Switch
    {
        /// <summary>
        /// Registered with Color.White as its default and BindingMode.TwoWay, so a binding with
        /// no mode given also writes changes back to its source.
        /// </summary>
        public static readonly BindableProperty SwitchTrackOffColorProperty = BindableProperty.Create(nameof(SwitchTrackOffColor), typeof(Color), typeof(EVVORIOColoredSwitch), Color.White, BindingMode.TwoWay);
        public Color SwitchTrackOffColor
        {
            get { return (Color)GetValue(SwitchTrackOffColorProperty); }
            set { SetValue(SwitchTrackOffColorProperty, value); }
        }

        public static readonly BindableProperty SwitchTrackOnColorProperty = BindableProperty.Create(nameof(SwitchTrackOnColor), typeof(Color), typeof(EVVORIOColoredSwitch), Color.White, BindingMode.TwoWay);

        public Color SwitchTrackOnColor
        {
            get { return (Color)GetValue(SwitchTrackOnColorProperty); }
            set { SetValue(SwitchTrackOnColorProperty, value); }
        }

        public static readonly BindableProperty SwitchThumbOffColorProperty = BindableProperty.Create(nameof(SwitchThumbOffColor), typeof(Color), typeof(EVVORIOColoredSwitch), Color.White, BindingMode.TwoWay);
        public Color SwitchThumbOffColor
        {
            get { return (Color)GetValue(SwitchThumbOffColorProperty); }
            set { SetValue(SwitchThumbOffColorProperty, value); }
        }

        public static readonly BindableProperty SwitchThumbOnColorProperty = BindableProperty.Create(nameof(SwitchThumbOnColor), typeof(Color), typeof(EVVORIOColoredSwitch), Color.White, BindingMode.TwoWay);

        public Color SwitchThumbOnColor
        {
            get { return (Color)GetValue(SwitchThumbOnColorProperty); }
            set { SetValue(SwitchThumbOnColorProperty, value); }
        }

        /// <summary>
        /// All four colours default to white through their registrations, so they are white as
        /// soon as the switch is created, and any colour set in XAML, a style or a binding replaces white.
        /// </summary>
        public EVVORIOColoredSwitch()
        {
        }
    }
}
