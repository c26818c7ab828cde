/*
 * Hosts one wizard step: it places a content view, up to three action buttons and resource-driven
 * texts and colours on a page, and checks the content view's input before it raises a button's
 * event. The constructor runs InitializeComponent first, because the button properties forward to
 * the XAML buttons. It then adds the content view, which loads its own resources, and then reads
 * this page's resource keys, all prefixed with the resource type name. Clicks go through one
 * shared handler that awaits the view's Validate before raising ButtonClicked, Button2Clicked or
 * Button3Clicked. Tapping the page background moves keyboard focus back to a chosen input control.
 */
using NorveNex;
using NorveNex.DependencyServices;
using NorveNex.Models.Validation;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using Realms;
using Serilog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Wizards
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseWizardPage : ContentPage
    {
        /// <summary>
        /// The hosted content view, set by SetupContentArea. It is a different member from the XAML
        /// stack layout named contentArea, which the next two properties read.
        /// </summary>
        public View ContentArea;
        /// <summary>
        /// Casts the first child of the contentArea stack, which SetupContentArea adds. Reading it
        /// before a view has been added throws, because Children is empty.
        /// </summary>
        public ContentView ContentView => (ContentView)contentArea.Children[0];
        public WizardContentView WizardContentView => (WizardContentView)contentArea.Children[0];

        // this is used to identify the resource the page is using. It assumes that the view type is the same
        // as this but in practice it could use a different resource file
        public string ResourceTypeName { get; set; }
        /// <summary>
        /// Holds the integer from the resource key ending "_ButtonMinimumWidth". When set,
        /// OnSizeAllocated uses it as the button width in place of the screen-scaled default.
        /// </summary>
        public double? ButtonMinimumLength { get; set; }

        public string ButtonText { get { return button.TitleText; } set { button.TitleText = value; } }
        public Color ButtonBackgroudColor { get { return button.ButtonBackgroundColor; } set { button.ButtonBackgroundColor = value; } }
        public Color ButtonArrowColor { get { return button.ArrowsColor; } set { button.ArrowsColor = value; } }
        public Color ButtonTextColor { get { return button.TextColor; } set { button.TextColor = value; } }
        /// <summary>
        /// When true, the first button raises ButtonClicked even if validation fails. Validate is
        /// still awaited either way.
        /// </summary>
        public bool ButtonIgnoreValidation { get; set; } = false;

        public delegate void ButtonClickedDelegate(object sender, BaseWizardPageButtonClickEventArgs args);
        public event ButtonClickedDelegate ButtonClicked;

        public string Button2Text { get { return button2.TitleText; } set { button2.TitleText = value; } }
        public Color Button2BackgroudColor { get { return button2.ButtonBackgroundColor; } set { button2.ButtonBackgroundColor = value; } }
        public Color Button2ArrowColor { get { return button2.ArrowsColor; } set { button2.ArrowsColor = value; } }
        public Color Button2TextColor { get { return button2.TextColor; } set { button2.TextColor = value; } }
        public bool Button2IgnoreValidation { get; set; } = false;

        public delegate void Button2ClickedDelegate(object sender, BaseWizardPageButtonClickEventArgs args);
        public event Button2ClickedDelegate Button2Clicked;

        public string Button3Text { get { return button3.TitleText; } set { button3.TitleText = value; } }
        public Color Button3BackgroudColor { get { return button3.ButtonBackgroundColor; } set { button3.ButtonBackgroundColor = value; } }
        public Color Button3ArrowColor { get { return button3.ArrowsColor; } set { button3.ArrowsColor = value; } }
        public Color Button3TextColor { get { return button3.TextColor; } set { button3.TextColor = value; } }
        public bool Button3IgnoreValidation { get; set; } = false;

        public delegate void Button3ClickedDelegate(object sender, BaseWizardPageButtonClickEventArgs args);
        public event Button3ClickedDelegate Button3Clicked;

        /// <summary>
        /// An opaque value for callers to carry with the page; nothing in this class reads it.
        /// </summary>
        public object Token { get; set; }
        /// <summary>
        /// When true, OnSizeAllocated leaves the button margins as they are.
        /// </summary>
        public bool AllowCustomButtonLayout = false;

        public enum WizardPageButtonType
        {
            Next,
            Action
        }
        /// <summary>
        /// Derived from the first button's background colour, so any colour other than
        /// ButtonPrimaryColor1 reads back as Action.
        /// </summary>
        public WizardPageButtonType ButtonType
        {
            get
            {
                return button.BackgroundColor == ColorConstants.ButtonPrimaryColor1 ? WizardPageButtonType.Next : WizardPageButtonType.Action;
            }
            set
            {
                button.BackgroundColor = value == WizardPageButtonType.Next ? ColorConstants.ButtonPrimaryColor1 : ColorConstants.ButtonPrimaryColor7;
            }
        }

        // store the last focused view
        View FocusedView { get; set; }

        /// <summary>
        /// Builds a page with no resource prefix and no content view, so no title or resource texts
        /// are loaded. WizardContentView has nothing to return until SetupContentArea is called.
        /// </summary>
        public BaseWizardPage() : this(null, null)
        {
        }
        /// <summary>
        /// Uses the view's simple type name as the resource prefix. For example, a view of type
        /// PinContentView reads keys such as "PinContentView_Title".
        /// </summary>
        public BaseWizardPage(WizardContentView view) : this(view.GetType().Name.Split('.').Last(), view)
        {
        }
        public BaseWizardPage(string resourceTypeName, WizardContentView view, bool hasBackButton = true, bool AllowCustomButtonLayout = false)
        {
            // Must run first, since every Button* property below dereferences the XAML button
            // fields.
            InitializeComponent();

            DependencyService.Get<IThemeChanger>().OnThemeChanged();

            this.ResourceTypeName = resourceTypeName;
            this.AllowCustomButtonLayout = AllowCustomButtonLayout;
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, hasBackButton);

            // The content view is added and loads its resources before this page reads its own
            // keys.
            SetupContentArea(view, resourceTypeName);

            // All three buttons share one handler, which tells them apart by sender.
            button.Clicked += Button_Clicked;

            button2.Clicked += Button_Clicked;

            button3.Clicked += Button_Clicked;

            // set these to defaults then override them if the resource defines them
            string backButton = AppResources.BaseWizardPage_BackTitle ?? "Back";

            // With no prefix, the page keeps the default back title and the XAML button setup.
            if (!string.IsNullOrWhiteSpace(resourceTypeName))
            {
                var resourceManager = AppResources.ResourceManager;
                // ResourceManager.GetString returns null for a missing key, so a page without a
                // "_Title" key gets an empty title.
                this.Title = resourceManager.GetString(resourceTypeName + "_Title") ?? "";

                // Blank or whitespace-only values are treated as absent, so the default stays in
                // place.
                if (!string.IsNullOrWhiteSpace(resourceManager.GetString(resourceTypeName + "_BackTitle")))
                {
                    backButton = resourceManager.GetString(resourceTypeName + "_BackTitle");
                }

                if (!string.IsNullOrWhiteSpace(resourceManager.GetString(resourceTypeName + "_ButtonText")))
                {
                    ButtonText = resourceManager.GetString(resourceTypeName + "_ButtonText");
                }
                // The second and third buttons are hidden in XAML and only shown when their text
                // key exists. Setting Button2Text or Button3Text in code alone does not make them
                // visible.
                if (!string.IsNullOrWhiteSpace(resourceManager.GetString(resourceTypeName + "_Button2Text")))
                {
                    button2.IsVisible = true;
                    Button2Text = resourceManager.GetString(resourceTypeName + "_Button2Text");
                }
                if (!string.IsNullOrWhiteSpace(resourceManager.GetString(resourceTypeName + "_Button3Text")))
                {
                    button3.IsVisible = true;
                    Button3Text = resourceManager.GetString(resourceTypeName + "_Button3Text");
                }
                string buttonType = resourceManager.GetString(resourceTypeName + "_ButtonType");
                if (!string.IsNullOrWhiteSpace(buttonType))
                {
                    // Enum.TryParse is case-sensitive here. "Action" selects the Action colour;
                    // "action" or an unknown word leaves the current type unchanged.
                    if (Enum.TryParse(buttonType, out WizardPageButtonType result))
                    {
                        ButtonType = result;
                    }
                }

                string buttonBackgroundColor = resourceManager.GetString(resourceTypeName + "_ButtonBackgroundColor");
                if (!string.IsNullOrWhiteSpace(buttonBackgroundColor))
                {
                    // Color.FromHex parses a hex string such as "#FF0000".
                    ButtonBackgroudColor = Color.FromHex(buttonBackgroundColor);
                }
                string buttonTextColor = resourceManager.GetString(resourceTypeName + "_ButtonTextColor");
                if (!string.IsNullOrWhiteSpace(buttonTextColor))
                {
                    ButtonTextColor = Color.FromHex(buttonTextColor);
                }

                string button2BackgroundColor = resourceManager.GetString(resourceTypeName + "_Button2BackgroundColor");
                if (!string.IsNullOrWhiteSpace(button2BackgroundColor))
                {
                    Button2BackgroudColor = Color.FromHex(button2BackgroundColor);
                }
                string button2TextColor = resourceManager.GetString(resourceTypeName + "_Button2TextColor");
                if (!string.IsNullOrWhiteSpace(button2TextColor))
                {
                    Button2TextColor = Color.FromHex(button2TextColor);
                }
                string button3BackgroundColor = resourceManager.GetString(resourceTypeName + "_Button3BackgroundColor");
                if (!string.IsNullOrWhiteSpace(button3BackgroundColor))
                {
                    Button3BackgroudColor = Color.FromHex(button3BackgroundColor);
                }
                string button3TextColor = resourceManager.GetString(resourceTypeName + "_Button3TextColor");
                if (!string.IsNullOrWhiteSpace(button3TextColor))
                {
                    Button3TextColor = Color.FromHex(button3TextColor);
                }
                string buttonMinimumLength = resourceManager.GetString(resourceTypeName + "_ButtonMinimumWidth");
                // Only whole numbers are accepted. For example, "250" sets a 250-unit minimum on
                // all three buttons, while "250.5" fails int.TryParse and is ignored.
                if (!string.IsNullOrWhiteSpace(buttonMinimumLength) && int.TryParse(buttonMinimumLength, out int iResult))
                {
                    button.MinimumWidthRequest = iResult;
                    button2.MinimumWidthRequest = iResult;
                    button3.MinimumWidthRequest = iResult;
                    this.ButtonMinimumLength = iResult;
                }
                string reverseArrows = resourceManager.GetString(resourceTypeName + "_ReverseArrows");
                if (!string.IsNullOrWhiteSpace(reverseArrows))
                {
                    // bool.TryParse ignores case, so "True" and "false" both parse; any other text
                    // leaves the arrows unchanged.
                    if (bool.TryParse(reverseArrows, out bool boolreverseArrows))
                    {
                        button.ReverseArrows = boolreverseArrows;
                        button2.ReverseArrows = boolreverseArrows;
                        button3.ReverseArrows = boolreverseArrows;
                    }
                }
            }

            // Applied last, so a "_BackTitle" resource overrides the default back title.
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, backButton);
        }

        /// <summary>
        /// Sometimes we need the button to be taller than usual, this method uses the default base component but extended the button height.
        /// </summary>
        public void SetButtonHeight(double heightRequest, LayoutOptions layoutOptions)
        {
            // Only buttons that are visible now get the new height. A button made visible later
            // keeps its old height, while the shared buttonsArea takes the layout options if any
            // button is visible.
            if (button.IsVisible)
            {
                button.HeightRequest = heightRequest;
                buttonsArea.HorizontalOptions = layoutOptions;
            }
            if (button2.IsVisible)
            {
                button2.HeightRequest = heightRequest;
                buttonsArea.HorizontalOptions = layoutOptions;
            }
            if (button3.IsVisible)
            {
                button3.HeightRequest = heightRequest;
                buttonsArea.HorizontalOptions = layoutOptions;
            }
        }

        EventHandler<double> keyboardHeightChanged;

        /// <summary>
        /// The parameter names shadow the ContentArea field and the ResourceTypeName property, so
        /// inside this method they refer to the arguments. A null view leaves the page empty.
        /// </summary>
        public void SetupContentArea(WizardContentView ContentArea, string ResourceTypeName)
        {
            if (ContentArea != null)
            {
                this.ContentArea = ContentArea;

                var controlsToKeepFocus = ContentArea.GetControlsToKeepFocus();
                if (controlsToKeepFocus != null && controlsToKeepFocus.Any())
                {
                    // Each control records itself in FocusedView when it gains focus, which is the
                    // second choice of the background-tap handler.
                    controlsToKeepFocus.ForEach(c => { c.Focused += controlToKeepFocus_Focused; });
                    SetKeepFocusLogic(controlsToKeepFocus);
                }

                // Now add a gesture recognizer to the background so if the user ever taps it the last focused control will have focus
                TapGestureRecognizer lastTapToKeepFocus = ContentArea?.PageBackgroundTapGesture();
                if (lastTapToKeepFocus != null)
                    outerGrid.GestureRecognizers.Add(lastTapToKeepFocus);

                // Gives the view a reference back to its hosting page.
                ContentArea.CurrentPage = this;

                if (ContentArea.ShowsKeyboard)
                {
                    Forms9Patch.KeyboardService.Activate();
                    // Sizes the spacer below the buttons to the keyboard height, so the buttons
                    // sit above the keyboard. On iOS the request is only raised when the keyboard
                    // grows past the spacer; on Android it follows every change. The handler is
                    // subscribed while the page is shown, and does nothing while it is not visible.
                    keyboardHeightChanged = (sender, args) =>
                    {
                        if (IsVisible)
                        {
                            var keyboardHeight = Forms9Patch.KeyboardService.Height;

                            if ((Device.RuntimePlatform == "iOS" && keyboardHeight > keyboardAreaLayout.Height)
                                || (Device.RuntimePlatform == "Android" && keyboardHeight != keyboardAreaLayout.Height))
                            {
                                keyboardAreaLayout.HeightRequest = keyboardHeight;
                            }
                        }
                    };
                    buttonsArea.Margin = new Thickness(0);
                }

                // Lets the content stack expand to fill the remaining space, both horizontally and
                // vertically.
                if (ContentArea.ShowsScrollView)
                {
                    this.contentArea.HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true);
                    this.contentArea.VerticalOptions = new LayoutOptions(LayoutAlignment.Fill, true);
                }

                this.contentArea.Children.Add(ContentArea);
                // Called last, after the view is in the layout and has CurrentPage set. Views that
                // build extra UI, such as the countdown area, do so here.
                ContentArea.LoadResourceData(ResourceTypeName);
            }
        }

        private void controlToKeepFocus_Focused(object sender, FocusEventArgs e)
        {
            FocusedView = (View)sender;
        }

        /// <summary>
        /// Picks a focus target on each background tap, in this order: a control that is already
        /// focused, then the last control to gain focus, then the first empty Entry or a Picker
        /// with SelectedIndex of -1 or 0, and finally the last control. The list is captured by the
        /// closure, and each call adds one more recognizer to outerGrid.
        /// </summary>
        public void SetKeepFocusLogic(List<View> controlsToKeepFocus)
        {
            // Now add a gesture recognizer to the background so if the user ever taps it the last focused control will have focus
            outerGrid.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() =>
            {
                if (!controlsToKeepFocus.Any())
                    return;

                // Now set focus
                var focusedView = controlsToKeepFocus.Where(c => c.IsFocused).FirstOrDefault();
                if (focusedView != null)
                {
                    focusedView.Focus();
                    return;
                }

                // Else if there was a previously focused view set it
                if (this.FocusedView != null)
                {
                    this.FocusedView.Focus();
                    return;
                }

                // Else give the first empty entry or any unselected picker focus
                foreach (var control in controlsToKeepFocus)
                {
                    if (control is Entry && string.IsNullOrWhiteSpace(((Entry)control).Text))
                    {
                        focusedView = control;
                        break;
                    }
                    // An index of 0 counts as unselected as well as -1, so a picker still on its
                    // first item is chosen. For example, with [filled Entry, Picker at index 0,
                    // empty Entry], the Picker gets focus.
                    if (control is Picker && ((Picker)control).SelectedIndex <= 0)
                    {
                        focusedView = control;
                        break;
                    }
                }

                // Else give the last selected control focuse
                if (focusedView == null)
                {
                    focusedView = controlsToKeepFocus.LastOrDefault();
                }

                // Else no controls were selected at all so give the last control focus
                if (focusedView != null)
                {
                    focusedView.Focus();
                    return;
                }
            }) });
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            bool ignoreValidation = false;
            if (sender == button && this.ButtonIgnoreValidation)
            {
                ignoreValidation = true;
            }
            else if (sender == button2 && this.Button2IgnoreValidation)
            {
                ignoreValidation = true;
            }
            else if (sender == button3 && this.Button3IgnoreValidation)
            {
                ignoreValidation = true;
            }
            // Validation runs on every click, even for a button that ignores its result.
            var validationOutput = await WizardContentView.Validate();
            if (validationOutput.IsValid || ignoreValidation)
            {
                // These events are meant to be subscribed to since they are shared by all the BaseWizardPage subclasses
                // and will be set up somewhere higher up in the chain
                if (sender == button)
                {
                    ButtonClicked?.Invoke(button, new BaseWizardPageButtonClickEventArgs(this, WizardContentView));
                }
                else if (sender == button2)
                {
                    Button2Clicked?.Invoke(button, new BaseWizardPageButtonClickEventArgs(this, WizardContentView));
                }
                else if (sender == button3)
                {
                    Button3Clicked?.Invoke(button, new BaseWizardPageButtonClickEventArgs(this, WizardContentView));
                }
            }
            else
            {
                // WasHandled means the view has already given its own feedback, so no alert is
                // shown.
                if (!validationOutput.WasHandled)
                {
                    await DisplayAlert(validationOutput.ErrorTitle ?? AppResources.WizardValidationOutput_DefaultErrorTitle, validationOutput.ErrorMessage, AppResources.StandardButtons_Ok)
                        .ContinueWith((t) => {
                            // ContinueWith runs on a pool thread, so moving focus to the control
                            // that failed validation is posted back to the main thread.
                            Device.BeginInvokeOnMainThread(() => validationOutput.Control.Focus());
                        });
                }
            }
        }

        // This is the only way I could find to limit the size of a button, constrain its width
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (!AllowCustomButtonLayout)
            {
                // Sizes the buttons from the main page width rather than the width passed in. The
                // default button is 200 units on a 360-wide screen, scaled in proportion. For
                // example, width 360 gives margins of (360-200)/2 = 80, and width 720 gives a
                // 400-wide button with margins of 160.
                var screenWidth = Application.Current.MainPage.Width;
                var widthRatio = screenWidth / 360;
                // A ButtonMinimumLength whose floor is at least 1 is used as given. For example,
                // 250 on a 360-wide screen gives side margins of 55.
                var serviceAreaButtonWidth = ButtonMinimumLength.HasValue && (int)Math.Floor(ButtonMinimumLength.Value) > 0 && Math.Floor(ButtonMinimumLength.Value) < Math.Floor(double.MaxValue) ? ButtonMinimumLength.Value : 200 * widthRatio;
                double sideMargin = (screenWidth - serviceAreaButtonWidth) / 2;
                button.Margin = new Thickness(sideMargin, 5, sideMargin, 10);
                button2.Margin = new Thickness(sideMargin, 5, sideMargin, 10);
                button3.Margin = new Thickness(sideMargin, 5, sideMargin, 10);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Forms9Patch.KeyboardService.HeightChanged += keyboardHeightChanged;
            // Passes the appearing event on to the content view, which must exist by now.
            WizardContentView.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Forms9Patch.KeyboardService.HeightChanged -= keyboardHeightChanged;

            WizardContentView?.OnDisappearing();
        }

        public Element GetControlWithFocus()
        {
            return GetControlWithFocus(outerGrid);
        }

        /// <summary>
        /// A depth-first, pre-order search that returns the first focused VisualElement. It reaches
        /// children through any public property named "Children" by reflection, so elements without
        /// one, such as a view exposing only Content, are treated as leaves.
        /// </summary>
        private Element GetControlWithFocus(Element parentView)
        {
            if (parentView is VisualElement && ((VisualElement)parentView).IsFocused)
            {
                return parentView;
            }
            IEnumerable children = null;
            // Filtering by name and taking the first match works even when a type exposes more
            // than one property called Children, where GetProperty would throw.
            var childrenProperties = parentView.GetType().GetProperties().Where(p => p.Name == "Children");
            if (childrenProperties.Any())
            {
                children = (IEnumerable)childrenProperties.First().GetValue(parentView);
            }
            if (children != null)
            {
                foreach (var child in children)
                {
                    var foundView = GetControlWithFocus((Element)child);
                    if (foundView != null)
                    {
                        return foundView;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Carries the page and its content view as they were at click time, so subscribers can read
    /// the validated input.
    /// </summary>
    public class BaseWizardPageButtonClickEventArgs : EventArgs
    {
        public BaseWizardPage Page { get; set; }
        public WizardContentView ContentView { get; set; }
        public BaseWizardPageButtonClickEventArgs(BaseWizardPage page, WizardContentView contentView)
        {
            Page = page;
            ContentView = contentView;
        }
    }
}
