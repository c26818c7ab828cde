/*
 * Lets an editor grow with its text while keeping its height between two bindable bounds. The
 * constructor turns on text-driven auto-sizing, so each text change leads to a new measure.
 * OnMeasure takes the base measurement and clamps only the requested height. Changing either bound
 * invalidates the measure, so the clamp is applied again at once.
 */
using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls
{
    /// <summary>
    /// An EVVORIOEditor that grows with its text, between AutoSizeMinimumHeight and AutoSizeMaximumHeight.
    /// </summary>
    public class EVVORIOExpandableEditor : EVVORIOEditor
    {
        public EVVORIOExpandableEditor(int? maxCharCount = null, bool restrictToASCII = false) : base(maxCharCount, restrictToASCII)
        {
            AutoSize = EditorAutoSizeOption.TextChanges;
        }

        /// <summary>
        /// Both bounds default to -1, so neither clamps until it is set.
        /// </summary>
        public static readonly BindableProperty AutoSizeMinimumHeightProperty =
            BindableProperty.Create(nameof(AutoSizeMinimumHeight), typeof(double), typeof(EVVORIOExpandableEditor), -1d,
                propertyChanged: (bindable, oldValue, newValue) => ((EVVORIOExpandableEditor)bindable).InvalidateMeasure());

        public static readonly BindableProperty AutoSizeMaximumHeightProperty =
            BindableProperty.Create(nameof(AutoSizeMaximumHeight), typeof(double), typeof(EVVORIOExpandableEditor), -1d,
                propertyChanged: (bindable, oldValue, newValue) => ((EVVORIOExpandableEditor)bindable).InvalidateMeasure());

        /// <summary>The height the editor keeps while its text is short (negative: no limit).</summary>
        public double AutoSizeMinimumHeight { get => (double)GetValue(AutoSizeMinimumHeightProperty); set => SetValue(AutoSizeMinimumHeightProperty, value); }

        /// <summary>The height the editor stops growing at (negative: no limit).</summary>
        public double AutoSizeMaximumHeight { get => (double)GetValue(AutoSizeMaximumHeightProperty); set => SetValue(AutoSizeMaximumHeightProperty, value); }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = base.OnMeasure(widthConstraint, heightConstraint);
            var height = size.Request.Height;
            // Minimum is applied before maximum, so when the two conflict the maximum wins: with
            // min 200, max 120 and a measured 90, the height goes to 200, then to 120.
            if (AutoSizeMinimumHeight >= 0 && height < AutoSizeMinimumHeight)
                height = AutoSizeMinimumHeight;
            if (AutoSizeMaximumHeight >= 0 && height > AutoSizeMaximumHeight)
                height = AutoSizeMaximumHeight;
            // The measured width and the base Minimum size pass through unchanged.
            return new SizeRequest(new Size(size.Request.Width, height), size.Minimum);
        }
    }
}
