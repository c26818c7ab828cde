// Stand-in for Forms9Patch: its Label and Button as Xamarin.Forms views with the properties this app sets, and the keyboard service.
using System;
using Android.App;
using Xamarin.Forms;

namespace Forms9Patch
{
    /// <summary>How a label's font is fitted: not at all, to the width, or to the given number of lines.</summary>
    public enum AutoFit
    {
        None,
        Width,
        Lines
    }

    public class Label : Xamarin.Forms.Label
    {
        public static readonly BindableProperty AutoFitProperty =
            BindableProperty.Create(nameof(AutoFit), typeof(AutoFit), typeof(Label), AutoFit.None);
        public static readonly BindableProperty LinesProperty =
            BindableProperty.Create(nameof(Lines), typeof(int), typeof(Label), 0,
                propertyChanged: (bindable, oldValue, newValue) => ((Label)bindable).MaxLines = (int)newValue > 0 ? (int)newValue : -1);
        public static readonly BindableProperty MinFontSizeProperty =
            BindableProperty.Create(nameof(MinFontSize), typeof(double), typeof(Label), -1.0);
        public static readonly BindableProperty HtmlTextProperty =
            BindableProperty.Create(nameof(HtmlText), typeof(string), typeof(Label), null,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var label = (Label)bindable;
                    label.TextType = TextType.Html;
                    label.Text = (string)newValue;
                });

        public AutoFit AutoFit { get => (AutoFit)GetValue(AutoFitProperty); set => SetValue(AutoFitProperty, value); }

        /// <summary>The number of lines the text is fitted to (0: as many as it needs); also limits MaxLines.</summary>
        public int Lines { get => (int)GetValue(LinesProperty); set => SetValue(LinesProperty, value); }

        public double MinFontSize { get => (double)GetValue(MinFontSizeProperty); set => SetValue(MinFontSizeProperty, value); }

        /// <summary>Markup shown as the label's text, with TextType Html.</summary>
        public string HtmlText { get => (string)GetValue(HtmlTextProperty); set => SetValue(HtmlTextProperty, value); }
    }

    public class Button : Xamarin.Forms.Button
    {
        public static readonly BindableProperty AutoFitProperty =
            BindableProperty.Create(nameof(AutoFit), typeof(AutoFit), typeof(Button), AutoFit.None);
        public static readonly BindableProperty LinesProperty =
            BindableProperty.Create(nameof(Lines), typeof(int), typeof(Button), 1);
        public static readonly BindableProperty HasShadowProperty =
            BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Button), false);

        public AutoFit AutoFit { get => (AutoFit)GetValue(AutoFitProperty); set => SetValue(AutoFitProperty, value); }
        public int Lines { get => (int)GetValue(LinesProperty); set => SetValue(LinesProperty, value); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }

        /// <summary>A tap on the button: runs its Command and raises Clicked, unless it is disabled.</summary>
        public void Tap()
        {
            if (IsEnabled)
                SendClicked();
        }
    }

    /// <summary>The on-screen keyboard's height; once activated, a change raises HeightChanged. The device sets Height when it shows or hides its keyboard.</summary>
    public static class KeyboardService
    {
        static bool active;
        static double height;

        public static event EventHandler<double> HeightChanged;

        public static double Height
        {
            get => height;
            set
            {
                if (height == value)
                    return;
                height = value;
                if (active)
                    HeightChanged?.Invoke(null, value);
            }
        }

        public static void Activate()
        {
            active = true;
        }
    }
}

namespace Forms9Patch.Droid
{
    public static class Settings
    {
        /// <summary>Android start-up of the renderers; no renderer draws on this device, so there is nothing to set up.</summary>
        public static void Initialize(Activity activity)
        {
        }
    }
}
