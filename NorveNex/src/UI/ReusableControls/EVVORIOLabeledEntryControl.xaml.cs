/*
 * Wraps a EVVORIOEntry in a captioned, bordered field whose bindable properties each forward their new
 * value to the inner entry or caption through a property-changed callback. The constructor sets
 * the shared Entry reference that every callback and handler writes through, so it must come after
 * InitializeComponent. Taps on the caption, the border grid, the background button or the control
 * itself all move focus to the inner entry. Focus and unfocus handlers restyle the border,
 * background and fonts, and gaining focus broadcasts the field's Position through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Realms;
using NorveNex.Framework;
using NorveNex.UI.UIStandards;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace NorveNex.UI.ReusableControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EVVORIOLabeledEntryControl : EVVORIOLabeledEntryBase
    {
        /// <summary>
        /// Bindable wrapper for the inner entry's TextContentType; like the other properties below,
        /// the default value raises no callback, so the inner entry keeps its own setting until a
        /// value is assigned.
        /// </summary>
        public static readonly BindableProperty ContentTypeProperty = BindableProperty.Create("ContentType", typeof(EVVORIOEntry.ContentType), typeof(EVVORIOLabeledEntryControl), EVVORIOEntry.ContentType.None, defaultBindingMode: BindingMode.TwoWay, propertyChanged: ContentTypePropertyChanged);
        public EVVORIOEntry.ContentType ContentType
        {
            get { return (EVVORIOEntry.ContentType)GetValue(ContentTypeProperty); }
            set { SetValue(ContentTypeProperty, value); }
        }
        /// <summary>
        /// Runs on every assigned change and copies the value onto the inner entry, so the
        /// control's property and the entry stay in step.
        /// </summary>
        public static void ContentTypePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((EVVORIOLabeledEntryControl)bindable).Entry.TextContentType = (EVVORIOEntry.ContentType)newValue;
        }

        public static readonly BindableProperty IsTextPredictionEnabledProperty = BindableProperty.Create("IsTextPredictionEnabled", typeof(bool), typeof(EVVORIOLabeledEntryControl), false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: IsTextPredictionEnabledPropertyChanged);
        public bool IsTextPredictionEnabled
        {
            get { return (bool)GetValue(IsTextPredictionEnabledProperty); }
            set { SetValue(IsTextPredictionEnabledProperty, value); }
        }
        public static void IsTextPredictionEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((EVVORIOLabeledEntryControl)bindable).Entry.IsTextPredictionEnabled = (bool)newValue;
        }
        public static readonly BindableProperty IsSpellCheckEnabledProperty = BindableProperty.Create("IsSpellCheckEnabled", typeof(bool), typeof(EVVORIOLabeledEntryControl), false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: IsSpellCheckEnabledPropertyChanged);
        public bool IsSpellCheckEnabled
        {
            get { return (bool)GetValue(IsSpellCheckEnabledProperty); }
            set { SetValue(IsSpellCheckEnabledProperty, value); }
        }
        public static void IsSpellCheckEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((EVVORIOLabeledEntryControl)bindable).Entry.IsSpellCheckEnabled = (bool)newValue;
        }
		public static readonly BindableProperty HideClearButtonPropery = BindableProperty.Create("HideClearButton", typeof(bool), typeof(EVVORIOLabeledEntryControl), false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: HideClearButtonPropertyChanged);
        public bool HideClearButton
        {
            get { return (bool)GetValue(HideClearButtonPropery); }
            set { SetValue(HideClearButtonPropery, value); }
        }
        public static void HideClearButtonPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((EVVORIOLabeledEntryControl)bindable).Entry.HideClearButton = (bool)newValue;
        }
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create("Keyboard", typeof(Keyboard), typeof(EVVORIOLabeledEntryControl), Keyboard.Default, defaultBindingMode: BindingMode.TwoWay, propertyChanged: KeyboardPropertyChanged);
        public Keyboard Keyboard
        {
            get { return (Keyboard)GetValue(KeyboardProperty); }
            set { SetValue(KeyboardProperty, value); }
        }
        public static void KeyboardPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((EVVORIOLabeledEntryControl)bindable).Entry.Keyboard = (Keyboard)newValue;
        }
        /// <summary>
        /// Caption text shown in the label above the input, rather than text inside the entry.
        /// </summary>
        public static readonly BindableProperty LabelTextProperty = BindableProperty.Create("LabelText", typeof(string), typeof(EVVORIOLabeledEntryControl), string.Empty, defaultBindingMode: BindingMode.TwoWay, propertyChanged: LabelTextPropertyChanged);
        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }
        public static void LabelTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((EVVORIOLabeledEntryControl)bindable).Label.Text = newValue?.ToString();
        }
        /// <summary>
        /// Defaults to int.MaxValue, which leaves length effectively unlimited until a value is
        /// set.
        /// </summary>
        public static readonly BindableProperty MaxLengthPropery = BindableProperty.Create("MaxLength", typeof(int), typeof(EVVORIOLabeledEntryControl), int.MaxValue, defaultBindingMode: BindingMode.TwoWay, propertyChanged: MaxLengthTextPropertyChanged);
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthPropery); }
            set { SetValue(MaxLengthPropery, value); }
        }
        /// <summary>
        /// Accepts either a boxed int or any value whose string form parses as an int.
        /// </summary>
        public static void MaxLengthTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = ((EVVORIOLabeledEntryControl)bindable);
            // An int is applied directly, for example 12 sets the entry's limit to 12.
            if (newValue is int)
            {
                control.Entry.MaxLength = (int)newValue;
            }
            else
            { 
                // A non-int value is parsed from its string form: "8" becomes a limit of 8, while
                // "abc" fails to parse and the limit falls back to int.MaxValue.
                if (int.TryParse(newValue.ToString(), out int length))
                    control.Entry.MaxLength = length;
                else
                    control.Entry.MaxLength = int.MaxValue;
            }
        }
        public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create("ReturnType", typeof(ReturnType), typeof(EVVORIOLabeledEntryControl), ReturnType.Done, defaultBindingMode: BindingMode.TwoWay, propertyChanged: ReturnTypePropertyChanged);
        public ReturnType ReturnType
        {
            get { return (ReturnType)GetValue(ReturnTypeProperty); }
            set { SetValue(ReturnTypeProperty, value); }
        }
        public static void ReturnTypePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((EVVORIOLabeledEntryControl)bindable).Entry.ReturnType = (ReturnType)newValue;
        }
        /// <summary>
        /// Maps to the inner entry's IsPassword, so setting it masks the typed characters.
        /// </summary>
        public static readonly BindableProperty PasswordProperty = BindableProperty.Create("Password", typeof(bool), typeof(EVVORIOLabeledEntryControl), false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: PasswordPropertyChanged);
        public bool Password
        {
            get { return (bool)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }
        public static void PasswordPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((EVVORIOLabeledEntryControl)bindable).Entry.IsPassword = (bool)newValue;
       }
        /// <summary>
        /// Shown in the inner entry while it is empty, in the placeholder colour set in the layout.
        /// </summary>
        public static readonly BindableProperty PlaceholderTextProperty = BindableProperty.Create("PlaceholderText", typeof(string), typeof(EVVORIOLabeledEntryControl), string.Empty, defaultBindingMode: BindingMode.TwoWay, propertyChanged: PlaceholderTextPropertyChanged);
        public string PlaceholderText
        {
            get { return (string)GetValue(PlaceholderTextProperty); }
            set { SetValue(PlaceholderTextProperty, value); }
        }
        public static void PlaceholderTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((EVVORIOLabeledEntryControl)bindable).Entry.Placeholder = newValue?.ToString();
        }
        /// <summary>
        /// Has no property-changed callback; the value is only read when focus is gained and sent
        /// with the UpdatePos message.
        /// </summary>
        public static readonly BindableProperty PositionProperty = BindableProperty.Create("Position", typeof(int), typeof(EVVORIOLabeledEntryControl), 0, defaultBindingMode: BindingMode.TwoWay);
        public override int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }
        /// <summary>
        /// Exposes the named entry element from the layout so callers can reach it directly.
        /// </summary>
        public EVVORIOEntry InnerEntry => EVVORIOEntry;

        public Dictionary<int, string> PotentialReplacementQuestions { get; set; }
        /// <summary>
        /// Named layout elements such as EVVORIOEntry, Label and controlGrid exist only after
        /// InitializeComponent, so every later step depends on that call running first.
        /// </summary>
        public EVVORIOLabeledEntryControl()
        {
            InitializeComponent();
            EVVORIOLabeledEntryBase.ApplyCalculatedEntrySize(EVVORIOEntry, controlGrid, Label);
            // The property-changed callbacks and focus handlers all write through Entry, so it is
            // pointed at the layout's EVVORIOEntry here; after this line Entry and EVVORIOEntry are the
            // same object.
            Entry = EVVORIOEntry;
            // Tapping the caption moves focus into the input.
            Label.GestureRecognizers.Add(
                new TapGestureRecognizer()
                {
                    Command = new Command(() =>
                    {
                        Entry.Focus();
                    }
                    )
                });
            // Tapping the border grid around the input also moves focus into it.
            controlGrid.GestureRecognizers.Add(
                 new TapGestureRecognizer()
                 {
                     Command = new Command(() =>
                     {
                         EVVORIOEntry.Focus();
                     }
                     )
                 });
        }
        /// <summary>
        /// Not bindable: reads and writes the arrow button's visibility directly, and the layout
        /// starts it hidden.
        /// </summary>
        public bool ShowReplaceSecurtiyQuestionButton
        {
            get => ReplaceSecurityQuestionButton.IsVisible;
            set => ReplaceSecurityQuestionButton.IsVisible = value;
        }
        public static void EntryTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((EVVORIOLabeledEntryControl)bindable).Entry.Text = newValue.ToString();
        }
        /// <summary>
        /// Runs when the inner entry gains focus: notifies subscribers, then switches the
        /// background, border and caption to their focused look.
        /// </summary>
        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            // Broadcasts this control as sender with its Position value, so subscribers to
            // "UpdatePos" can learn which field is active.
            MessagingCenter.Send(this, "UpdatePos", Position);
            Background.BackgroundColor = ColorConstants.TextfieldFocuedBackgroundColor;
            controlGrid.BackgroundColor = ColorConstants.TextfieldFocuedBorderColor;
            Label.FontAttributes = FontAttributes.Bold;
            if (Device.RuntimePlatform == Device.Android)
            {//sets the values to bold after 100 ms
                // The delay runs on a worker thread, so the font change has to be marshalled back
                // to the main thread before it touches the entry.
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
                // On other platforms the bold font is applied at once inside the focus handler.
                Entry.FontAttributes = FontAttributes.Bold;
            }
        }
        /// <summary>
        /// Restores the unfocused look; the background shows whether the field holds text, using
        /// the plain background colour when the text is null or empty and the light colour
        /// otherwise.
        /// </summary>
        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            Background.BackgroundColor = String.IsNullOrEmpty(Entry.Text) ? ColorConstants.TextfieldBackgroundColor : ColorConstants.TextfieldLightColor;
            controlGrid.BackgroundColor = ColorConstants.TextfieldBorderColor;
            Label.FontAttributes = FontAttributes.None;
            Entry.FontAttributes = FontAttributes.None;
        }
        /// <summary>
        /// Forwards focus given to the whole control on to the inner entry.
        /// </summary>
        protected void OnFocused(object sender, FocusEventArgs e)
        {
            Entry.Focus();
        }
        /// <summary>
        /// The background button fills the grid cell behind the entry, so a click on it moves focus
        /// into the input.
        /// </summary>
        protected void entryBackgroundClicked(object sender, EventArgs e)
        {
            Entry.Focus();
        }
    }
}
