/*
 * Combines a caption label with an EVVORIOPicker (the XAML element named entry) and restyles both
 * on focus. Bindable properties push the label text and placeholder into those inner views through
 * their change callbacks. The selection members read and write the picker directly, so the control
 * keeps no selection state of its own. Picker selection changes are passed on through the
 * SelectedIndexChanged delegate. Tapping the label, or calling the focus helpers, moves focus to
 * the picker.
 */
using System;
using System.Collections;
using Forms9Patch;
using NorveNex.UI.UIStandards;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.ReusableControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EVVORIOLabeledPickerControl : ContentView
    {
        /// <summary>
        /// The change callback copies every new value into the inner Label, so setting LabelText
        /// from XAML or a binding updates the visible caption; a null value leaves the label Text
        /// null.
        /// </summary>
        public static readonly BindableProperty CustomLabel = BindableProperty.Create("LabelText", typeof(string), typeof(EVVORIOLabeledEntryControl), String.Empty, BindingMode.OneWay, null,
            new BindableProperty.BindingPropertyChangedDelegate(LabelTextPropertyChanged));

        public static readonly BindableProperty PositionProperty = BindableProperty.Create("Position", typeof(int), typeof(EVVORIOLabeledEntryControl), 0, BindingMode.OneWay);

        /// <summary>
        /// There is no separate placeholder view: the callback below writes the value into the
        /// picker's Title.
        /// </summary>
        public static readonly BindableProperty Placeholder = BindableProperty.Create("PlaceholderText", typeof(string), typeof(EVVORIOLabeledEntryControl), String.Empty, BindingMode.OneWay, null,
            new BindableProperty.BindingPropertyChangedDelegate(PlaceholderTextPropertyChanged));

        public string LabelText
        {
            get => (string)GetValue(CustomLabel);
            set => SetValue(CustomLabel, value);
        }

        public static void LabelTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The cast assumes the callback only fires for instances of this control.
            var control = (EVVORIOLabeledPickerControl)bindable;
            ((Xamarin.Forms.Label)control.Label).Text = newValue?.ToString();
        }

        public string PlaceholderText
        {
            get => (string)GetValue(Placeholder);
            set => SetValue(Placeholder, value);
        }

        public static void PlaceholderTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (EVVORIOLabeledPickerControl)bindable;
            control.Picker.Title = newValue?.ToString();
        }

        public static void EntryTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (EVVORIOLabeledEntryControl)bindable;
            ((InputView)control.Entry).Text = newValue.ToString();
        }

        /// <summary>
        /// Picker and the selection members below all use the same entry element, so any change
        /// made through one is seen by the others.
        /// </summary>
        public EVVORIOPicker Picker
        {
            get => entry;
        }

        /// <summary>
        /// Raised from Entry_OnSelectedIndexChanged with the picker's original sender and
        /// arguments; it stays null until a caller assigns a handler.
        /// </summary>
        public EventHandler SelectedIndexChanged;

        public object SelectedItem
        {
            get => entry.SelectedItem;
            set => entry.SelectedItem = value;
        }

        public int SelectedIndex
        {
            get => entry.SelectedIndex;
            set => entry.SelectedIndex = value;
        }

        public IList ItemsSource
        {
            get => entry.ItemsSource;
            set => entry.ItemsSource = value;
        }

        /// <summary>
        /// Focus highlights the control by switching the background and the border grid to the
        /// focused colors and bolding both label and picker text.
        /// </summary>
        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            Background.BackgroundColor = ColorConstants.TextfieldFocuedBackgroundColor;
            controlGrid.BackgroundColor = ColorConstants.TextfieldFocuedBorderColor;
            Label.FontAttributes = FontAttributes.Bold;
            entry.FontAttributes = FontAttributes.Bold;
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            if (entry.SelectedItem == null)
            {
                Background.BackgroundColor = ColorConstants.TextfieldBackgroundColor;
            }

            // The resting background depends on the selection: no item, or an item whose string is
            // empty or whitespace, gives TextfieldBackgroundColor; an item such as "Monday" gives
            // TextfieldLightColor.
            Background.BackgroundColor = (entry.SelectedItem == null || String.IsNullOrWhiteSpace(entry.SelectedItem.ToString())) ?
                ColorConstants.TextfieldBackgroundColor :
                ColorConstants.TextfieldLightColor;

            // The border and font weights are restored whether or not an item is selected.
            controlGrid.BackgroundColor = ColorConstants.TextfieldBorderColor;
            Label.FontAttributes = FontAttributes.None;
            entry.FontAttributes = FontAttributes.None;
        }

        protected void OnFocused(object sender, FocusEventArgs e)
        {
            entry.Focus();
        }

        public EVVORIOLabeledPickerControl()
        {
            // The named elements (Picker, controlGrid, Label) are only set after
            // InitializeComponent, so the sizing call and the gesture setup must come after it.
            InitializeComponent();

            EVVORIOLabeledEntryBase.ApplyCalculatedEntrySize(Picker, controlGrid, Label);
            // Tapping the caption focuses the picker, so the label acts as part of the touch
            // target.
            Label.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { Picker.Focus(); })
            });
        }

        protected void entryBackgroundClicked(object sender, System.EventArgs e)
        {
            entry.Focus();
        }

        void Entry_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // The null check lets selection changes pass through silently when nobody has
            // subscribed.
            SelectedIndexChanged?.Invoke(sender, e);
        }
    }
}
