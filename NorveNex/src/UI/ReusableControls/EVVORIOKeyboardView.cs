/*
 * Grid carrying one bindable flag, ScalingEnabled, which defaults to true and binds two-way by
 * default; its own code only stores the flag.
 */
using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls
{
    public class EVVORIOKeyboardView : Grid
    {
        public static BindableProperty ScalingEnabledProperty =
            BindableProperty.Create(propertyName: "ScalingEnabled",
                                    returnType: typeof(bool),
                                    declaringType: typeof(EVVORIOKeyboardView),
                                    defaultValue: true,
                                    defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Reads and writes go through ScalingEnabledProperty, so bindings and styles see the same
        /// value.
        /// </summary>
        public bool ScalingEnabled
        {
            get => (bool)GetValue(ScalingEnabledProperty);
            set => SetValue(ScalingEnabledProperty, value);
        }
    }
}
