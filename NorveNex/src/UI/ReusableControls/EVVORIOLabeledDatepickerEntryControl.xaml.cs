/*
 * Wraps the date entry from the markup in a captioned, bordered field and exposes its settings as
 * bindable properties whose change callbacks copy each new value straight onto the inner label or
 * entry. The constructor hands the inner entry to the base class as Entry, and the callbacks and
 * event handlers all work through that reference. Focus and blur restyle the border, background
 * and fonts. Focus and every text edit send an "UpdatePos" message carrying this control's
 * Position to subscribers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NorveNex.UI.UIStandards;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.ReusableControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EVVORIOLabeledDatepickerEntryControl : EVVORIOLabeledEntryBase
    {
        /// <summary>
        /// Registered under the name "LabelText", which the LabelText wrapper reads and writes. As
        /// with the other callbacks, the default value does not raise the change callback, so
        /// nothing is pushed to the label until a value is set.
        /// </summary>
        public static readonly BindableProperty CustomLabel = BindableProperty.Create("LabelText", typeof(string), typeof(EVVORIOLabeledDatepickerEntryControl), "", BindingMode.TwoWay, null, LabelTextPropertyChanged);

        public static readonly BindableProperty DOBPickerProperty = BindableProperty.Create(nameof(DOBPicker), typeof(bool), typeof(EVVORIOLabeledDatepickerEntryControl), false, BindingMode.TwoWay, null, DOBPickerChanged);
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(EVVORIOLabeledDatepickerEntryControl), 0, BindingMode.TwoWay);

        public static readonly BindableProperty Placeholder = BindableProperty.Create("PlaceholderText", typeof(string), typeof(EVVORIOLabeledDatepickerEntryControl), "", BindingMode.TwoWay, null, PlaceholderTextPropertyChanged);

        public static readonly BindableProperty CustomEntryProperty = BindableProperty.Create("EntryText", typeof(string), typeof(EVVORIOLabeledDatepickerEntryControl), "", BindingMode.TwoWay, null, EntryTextPropertyChanged);

        /// <summary>
        /// Stored as a keyboard name rather than a Keyboard object, so it can be bound from plain
        /// strings.
        /// </summary>
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(string), typeof(EVVORIOLabeledDatepickerEntryControl), "Default", BindingMode.TwoWay, null, KeyboardPropertyChanged);

        /// <summary>
        /// Stored as a string, with the text of false as its default, and parsed in
        /// PasswordPropertyChanged.
        /// </summary>
        public static readonly BindableProperty PasswordProperty = BindableProperty.Create(nameof(Password), typeof(string), typeof(EVVORIOLabeledDatepickerEntryControl), false.ToString(), BindingMode.TwoWay, null, PasswordPropertyChanged);

        public EVVORIOLabeledDatepickerEntryControl()
        {
            // Must run first, because the named elements used below are null until the markup is
            // loaded.
            InitializeComponent();

            ApplyCalculatedEntrySize(EVVORIOEntry, controlGrid, Label);

            // The change callbacks set placeholder, text, keyboard and password through Entry, so
            // they rely on this assignment.
            Entry = EVVORIOEntry;
        }

        /// <summary>
        /// Hides the base member, so only code typed as this control reaches the bindable value and
        /// its callback.
        /// </summary>
        public new bool DOBPicker
        {
            get { return (bool)GetValue(DOBPickerProperty); }
            set { SetValue(DOBPickerProperty, value); }
        }

        /// <summary>
        /// Sent as the payload of every "UpdatePos" message.
        /// </summary>
        public override int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public static void DOBPickerChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var instance = (EVVORIOLabeledDatepickerEntryControl)bindable;
            //EVVORIOEntry is found by x:Name in Xaml
            instance.EVVORIOEntry.IsDateOfBirthField = (bool)newValue;
        }

        public string LabelText
        {
            get { return (string)GetValue(CustomLabel); }
            set { SetValue(CustomLabel, value); }
        }

        public static void LabelTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var instance = (EVVORIOLabeledDatepickerEntryControl)bindable;
            //Label is found by x:Name in Xaml
            instance.Label.Text = newValue?.ToString();
        }

        public string PlaceholderText
        {
            get { return (string)GetValue(Placeholder); }
            set { SetValue(Placeholder, value); }
        }

        public static void PlaceholderTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var instance = (EVVORIOLabeledDatepickerEntryControl)bindable;
            //Entry is found by x:Name in Xaml
            instance.Entry.Placeholder = newValue?.ToString();
        }

        public string EntryText
        {
            get { return (string)GetValue(CustomEntryProperty); }
            set { SetValue(CustomEntryProperty, value); }
        }

        public static void EntryTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var instance = (EVVORIOLabeledDatepickerEntryControl)bindable;
            //Entry is found by x:Name in Xaml
            instance.Entry.Text = newValue?.ToString();
        }

        public string Keyboard
        {
            get { return (string)GetValue(KeyboardProperty); }
            set { SetValue(KeyboardProperty, value); }
        }

        public static void KeyboardPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var instance = (EVVORIOLabeledDatepickerEntryControl)bindable;
            //Entry is found by x:Name in Xaml
            var key = (Xamarin.Forms.Keyboard)new KeyboardTypeConverter().ConvertFromInvariantString(newValue.ToString());
            // For example, "Numeric" converts to Keyboard.Numeric; the default "Default" gives the
            // standard keyboard.
            instance.Entry.Keyboard = key;
        }        

        /// <summary>
        /// Not bindable; reads and writes go directly to the inner entry.
        /// </summary>
        public new ReturnType ReturnType
        {
            get { return Entry.ReturnType; }
            set { Entry.ReturnType = value; }
        }

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public static void PasswordPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var instance = (EVVORIOLabeledDatepickerEntryControl)bindable;
            //Entry is found by x:Name in Xaml
            if (bool.TryParse(newValue.ToString().ToLower(), out bool val))
            {
                instance.Entry.IsPassword = val;
            }
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            // Subscribers receive this control as the sender and its Position as the int payload.
            MessagingCenter.Send<EVVORIOLabeledDatepickerEntryControl, int>(this, "UpdatePos", Position);
            Background.BackgroundColor = ColorConstants.TextfieldFocuedBackgroundColor;
            controlGrid.BackgroundColor = ColorConstants.TextfieldFocuedBorderColor;
            Label.FontAttributes = FontAttributes.Bold;

            // On Android the bold font is applied after a 100 ms delay. Task.Run leaves the UI
            // thread, so the change is marshalled back to the main thread. Other platforms set it
            // at once.
            if (Device.RuntimePlatform == "Android")
            {
                Task.Run(async () =>
                {
                    await Task.Delay(100);
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        if (Entry.IsFocused)
                            Entry.FontAttributes = FontAttributes.Bold;
                    });
                });
            }
            else
            {
                Entry.FontAttributes = FontAttributes.Bold;
            }
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            // A field that holds text keeps a light tint after blur, while an empty one returns to
            // the default background.
            Background.BackgroundColor = string.IsNullOrEmpty(Entry.Text) ? ColorConstants.TextfieldBackgroundColor : ColorConstants.TextfieldLightColor;
            controlGrid.BackgroundColor = ColorConstants.TextfieldBorderColor;
            Label.FontAttributes = FontAttributes.None;
            Entry.FontAttributes = FontAttributes.None;
        }

        public void EVVORIOEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Fires on every change, so each keystroke or programmatic Text assignment, including
            // those made by EntryTextPropertyChanged, sends another "UpdatePos" message.
            MessagingCenter.Send<EVVORIOLabeledDatepickerEntryControl, int>(this, "UpdatePos", Position);
        }
    }
}
