/*
 * Builds a rounded button from three layers: a Forms9Patch button, a SkiaSharp canvas that draws
 * arrows, and an input-transparent stack with an optional icon, a title label and a subtext row
 * made of a status dot and a second label. Each bindable property's changed callback pushes its
 * value straight onto these child views. So the XAML children and the subtext views built in the
 * constructor must exist before any property is set, which InitializeComponent and the constructor
 * order ensure. Taps on the outer grid are handed to the inner button, whose click passes through
 * ButtonUtilities.ClickActionWithDelay before this control raises its own Clicked. On the first
 * layout pass the label margins are fitted around the arrows, the height is raised to the minimum
 * and the icon is sized to the labels.
 */
using FFImageLoading.Forms;
using NorveNex.UI.Utilities;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Forms;
using NorveNex.UI.UIStandards;

namespace NorveNex.UI.ReusableControls
{
    public partial class EVVORIORoundedButton : ContentView
    {
        /// <summary>
        /// Set true at the end of the first OnLayoutChanged pass so later layout events skip the
        /// adjustment; setting it back to false lets the next LayoutChanged run it again.
        /// </summary>
        public bool layoutHasBeenChanged = false;
        /// <summary>
        /// Registered under the name TitleText although the field is TextProperty; the callback
        /// copies each new value onto TitleTextLabel.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("TitleText", typeof(string), typeof(EVVORIORoundedButton), "", BindingMode.OneWay, propertyChanged: TextPropertyChanged);
        public string TitleText { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EVVORIORoundedButton thisControl = (EVVORIORoundedButton)bindable;
            thisControl.TitleTextLabel.Text = (string)newValue;
        }

        /// <summary>
        /// Created in the constructor rather than in XAML and placed in column 1 of SubTextGrid;
        /// every subtext callback writes to it.
        /// </summary>
        public Label SubTextLabel { get; set; }
        public static readonly BindableProperty SubTextProperty =
            BindableProperty.Create("SubText", typeof(string), typeof(EVVORIORoundedButton), "", BindingMode.OneWay, propertyChanged: SubTextPropertyChanged);
        public string SubText { get => (string)GetValue(SubTextProperty); set => SetValue(SubTextProperty, value); }
        /// <summary>
        /// Writes the text, then hides the subtext row for null or empty text, or shows it after
        /// copying the title's current font size less four and its colour. For example, a title at
        /// 18 gives a subtext at 14. These values are copied only here, so a later change to the
        /// title size or colour does not reach the subtext.
        /// </summary>
        public static void SubTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EVVORIORoundedButton thisControl = (EVVORIORoundedButton)bindable;

            thisControl.SubTextLabel.Text = (string)newValue;

            if (string.IsNullOrEmpty((string)newValue))
            {
                thisControl.HideSubTextGrid();
            }
            else
            {
                thisControl.SubTextLabel.FontSize = thisControl.TitleTextLabel.FontSize - 4;
                thisControl.SubTextLabel.TextColor = thisControl.TitleTextLabel.TextColor;
                thisControl.ShowSubTextGrid();
            }

            //for some reason the label doesn't expand properly until one of these events
            thisControl.SubTextStatusFrame.IsVisible = !thisControl.SubTextStatusFrame.IsVisible;
            // After both flips the dot's visibility is back where it started; only the two change
            // notifications are wanted.
            thisControl.SubTextStatusFrame.IsVisible = !thisControl.SubTextStatusFrame.IsVisible;
        }

        /// <summary>
        /// Recolours SubTextLabel, but any later non-empty SubText overwrites that colour with the
        /// title colour, so set this after SubText.
        /// </summary>
        public Color SubTextColor
        {
            set => SetValue(SubTextColorProperty, value);
        }
        static readonly BindableProperty SubTextColorProperty =
            BindableProperty.Create("SubTextColor", typeof(Color), typeof(EVVORIORoundedButton), Color.Blue, BindingMode.OneWay, propertyChanged: SubTextColorPropertyChanged);
        private static void SubTextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EVVORIORoundedButton thisControl = (EVVORIORoundedButton)bindable;
            thisControl.SubTextLabel.TextColor = (Color)newValue;
        }

        /// <summary>
        /// A 14 by 14 frame with corner radius 7 (half the side) that forms a round dot in column
        /// 0, left of the subtext.
        /// </summary>
        Frame SubTextStatusFrame { get; set; }
        public static readonly BindableProperty SubTextStatusFrameProperty =
            BindableProperty.Create("SubTextStatusColor", typeof(Color?), typeof(EVVORIORoundedButton), null, BindingMode.OneWay, propertyChanged: SubTextStatusFramePropertyChanged);
        public Color? SubTextStatusColor { get => (Color?)GetValue(SubTextStatusFrameProperty); set => SetValue(SubTextStatusFrameProperty, value); }
        /// <summary>
        /// A colour makes the dot visible, paints it and shows the subtext row even when SubText is
        /// empty; null only hides the dot and leaves the row's visibility as it was.
        /// </summary>
        public static void SubTextStatusFramePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EVVORIORoundedButton thisControl = (EVVORIORoundedButton)bindable;
            if (newValue != null)
            {
                thisControl.SubTextStatusFrame.IsVisible = true;
                thisControl.ShowSubTextGrid();

                Color color = (Color)newValue;
                thisControl.SubTextStatusFrame.BackgroundColor = color;
            }
            else
            {
                thisControl.SubTextStatusFrame.IsVisible = false;
            }
        }

        public static readonly BindableProperty SubTextTruncationProperty =
            BindableProperty.Create("SubTextTruncation", typeof(bool), typeof(EVVORIORoundedButton), false, BindingMode.OneWay, propertyChanged: SubTextTruncationPropertyChanged);
        public bool SubTextTruncation { get => (bool)GetValue(SubTextTruncationProperty); set => SetValue(SubTextTruncationProperty, value); }
        /// <summary>
        /// True cuts long subtext off at its end; false wraps it by word across lines.
        /// </summary>
        public static void SubTextTruncationPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EVVORIORoundedButton thisControl = (EVVORIORoundedButton)bindable;
            thisControl.SubTextLabel.LineBreakMode = (bool)newValue ?
                LineBreakMode.TailTruncation
                : LineBreakMode.WordWrap;
        }

        /// <summary>
        /// Applies only to the title label; the subtext size is derived from the title size at the
        /// moment SubText is set.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create("FontSize", typeof(double), typeof(EVVORIORoundedButton), 14.0, BindingMode.OneWay, propertyChanged: FontSizePropertyChanged);
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public static void FontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EVVORIORoundedButton thisControl = (EVVORIORoundedButton)bindable;
            thisControl.TitleTextLabel.FontSize = (double)newValue;
        }

        public static readonly BindableProperty LinesProperty =
            BindableProperty.Create("Lines", typeof(int), typeof(EVVORIORoundedButton), 1, BindingMode.OneWay, propertyChanged: LinesPropertyChanged);
        public int Lines { get => (int)GetValue(LinesProperty); set => SetValue(LinesProperty, value); }
        /// <summary>
        /// Sets both Lines and MaxLines of the title label to the same count.
        /// </summary>
        public static void LinesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EVVORIORoundedButton thisControl = (EVVORIORoundedButton)bindable;
            thisControl.TitleTextLabel.Lines = (int)newValue;
            thisControl.TitleTextLabel.MaxLines = (int)newValue;
        }

        /// <summary>
        /// Forwarded to the inner button, which is the view that actually receives the press.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create("CommandParameter", typeof(object), typeof(EVVORIORoundedButton), null, BindingMode.OneWay, propertyChanged: CommandParameterPropertyChanged);
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public static void CommandParameterPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EVVORIORoundedButton thisControl = (EVVORIORoundedButton)bindable;
            thisControl.button.CommandParameter = newValue;
        }

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(EVVORIORoundedButton), Color.White, BindingMode.OneWay, propertyChanged: TextColorPropertyChanged);
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public static void TextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EVVORIORoundedButton thisControl = (EVVORIORoundedButton)bindable;
            thisControl.TitleTextLabel.TextColor = (Color)newValue;
        }

        /// <summary>
        /// Colours the inner button, not this ContentView; the default comes from
        /// ColorConstants.ButtonPrimaryColor1.
        /// </summary>
        public static readonly BindableProperty ButtonBackgroundColorProperty = BindableProperty.Create("ButtonBackgroundColor", typeof(Color), typeof(EVVORIORoundedButton), ColorConstants.ButtonPrimaryColor1, BindingMode.OneWay, propertyChanged: ButtonBackgroundColorPropertyChanged);
        public Color ButtonBackgroundColor { get => (Color)GetValue(ButtonBackgroundColorProperty); set => SetValue(ButtonBackgroundColorProperty, value); }
        public static void ButtonBackgroundColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EVVORIORoundedButton thisControl = (EVVORIORoundedButton)bindable;
            thisControl.button.BackgroundColor = (Color)newValue;
        }

        /// <summary>
        /// These three properties do their work in their CLR setters and changed callbacks: ShowsArrows redraws the
        /// canvas and refits the label margins, while ArrowsColor and ReverseArrows only redraw.
        /// </summary>
        public static readonly BindableProperty ShowsArrowsProperty = BindableProperty.Create("ShowsArrows", typeof(bool), typeof(EVVORIORoundedButton), true, BindingMode.OneWay, propertyChanged: ShowsArrowsPropertyChanged);
        private static void ShowsArrowsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EVVORIORoundedButton thisControl = (EVVORIORoundedButton)bindable;
            thisControl.arrows.InvalidateSurface();
            thisControl.AdjustContentStackLayoutToArrows();
        }
        private static void ArrowsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            EVVORIORoundedButton thisControl = (EVVORIORoundedButton)bindable;
            thisControl.arrows.InvalidateSurface();
        }
        public bool ShowsArrows { get => (bool)GetValue(ShowsArrowsProperty); set { SetValue(ShowsArrowsProperty, value); arrows.InvalidateSurface(); AdjustContentStackLayoutToArrows(); } }

        public static readonly BindableProperty ArrowsColorProperty = BindableProperty.Create("ArrowsColor", typeof(Color), typeof(EVVORIORoundedButton), ColorConstants.ButtonDefaultArrows, BindingMode.OneWay, propertyChanged: ArrowsPropertyChanged);
        public Color ArrowsColor { get => (Color)GetValue(ArrowsColorProperty); set { SetValue(ArrowsColorProperty, value); arrows.InvalidateSurface(); } }

        public static readonly BindableProperty ReverseArrowsProperty = BindableProperty.Create("ReverseArrows", typeof(bool), typeof(EVVORIORoundedButton), false, BindingMode.OneWay, propertyChanged: ArrowsPropertyChanged);
        public bool ReverseArrows { get => (bool)GetValue(ReverseArrowsProperty); set { SetValue(ReverseArrowsProperty, value); arrows.InvalidateSurface(); } }

        public event EventHandler Clicked;

        public bool _showArrows = true;
        /// <summary>
        /// When true, the first layout pass sets the icon height to the sum of the title and
        /// subtext label heights.
        /// </summary>
        public bool MatchIconHeightWithLabels = true;

        /// <summary>
        /// Order matters here: InitializeComponent creates the XAML children before the style, the
        /// click handler and the code-built subtext views are attached, and every property callback
        /// depends on all of them.
        /// </summary>
        public EVVORIORoundedButton() : base()
        {
            InitializeComponent();

            // Requires the application's resources to contain the evvorioRoundedButtonStyle key.
            button.Style = (Style)Xamarin.Forms.Application.Current.Resources["evvorioRoundedButtonStyle"];

            // Presses of the inner button go through Button_Clicked instead of reaching
            // subscribers directly.
            button.Clicked += Button_Clicked;

            //Always create a subtext for layout purposes
            SubTextLabel = new Label()
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0),
                FontFamily = "Roboto Light",
                IsVisible = false,
            };

            SubTextStatusFrame = new Frame()
            {
                BackgroundColor = Color.Transparent,
                HasShadow = false,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                HeightRequest = 14,
                WidthRequest = 14,
                CornerRadius = 7,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            // The dot goes in the Auto-width column 0 and the label in the star column 1, so the
            // label takes whatever width the dot leaves.
            SubTextGrid.Children.Add(SubTextStatusFrame, 0, 0);
            SubTextGrid.Children.Add(SubTextLabel, 1, 0);
            // Starts collapsed, so a button without subtext reserves no second row.
            HideSubTextGrid();

            //Make sure touch works on iOS, but make it not in the way on Android
            SubTextLabel.InputTransparent = true;
            SubTextStatusFrame.InputTransparent = true;

            // Catches taps anywhere on the outer grid and hands them to the inner button, so they
            // take the same click path as a direct press.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OuterGridTouch_Tapped;
            outerGrid.GestureRecognizers.Add(tapGestureRecognizer);

            // Fires on every layout change, but OnLayoutChanged acts only while
            // layoutHasBeenChanged is false.
            LayoutChanged += (s, e) =>
            {
                OnLayoutChanged();
            };
        }

        /// <summary>
        /// this() runs first, so every child view exists before the properties below are set.
        /// Subtext decoration and alignment are applied only when SubText is non-empty. OnClicked
        /// is attached to Clicked, so it too runs through the delayed click path.
        /// </summary>
        public EVVORIORoundedButton(string TitleText,
            Action OnClicked,
            string SubText = null,
            TextAlignment TitleTextAlignment = TextAlignment.Center,
            TextAlignment SubTextAlignment = TextAlignment.Center,
            TextDecorations TitleTextDecoration = TextDecorations.None,
            TextDecorations SubTextDecoration = TextDecorations.None,
            ImageSource ImageSource = null,
            Color? SubTextStatusColor = null
            ) : this()
        {
            this.TitleText = TitleText;
            TitleTextLabel.TextDecorations = TitleTextDecoration;
            TitleTextLabel.HorizontalTextAlignment = TitleTextAlignment;

            // Setting this shows the subtext row, so a status dot with no subtext still reserves
            // the second row.
            if (SubTextStatusColor != null)
            {
                this.SubTextStatusColor = SubTextStatusColor;
            }

            if (!String.IsNullOrEmpty(SubText))
            {
                this.SubText = SubText;
                SubTextLabel.TextDecorations = SubTextDecoration;
                SubTextLabel.HorizontalTextAlignment = SubTextAlignment;
                ShowSubTextGrid();
            }

            if (ImageSource == null)
            {
                Image.IsVisible = false;
            }
            else
            {
                Image.Source = ImageSource;
                Image.IsVisible = true;
            }

            this.Clicked += (s, e) =>
            {
                OnClicked.Invoke();
            };
        }

        /// <summary>
        /// Refits the label margins and raises HeightRequest to MinimumHeightRequest when the
        /// laid-out height is below it. For example, a height of 60 against a minimum of 70 gives a
        /// request of 70. It then sizes the icon.
        /// </summary>
        void OnLayoutChanged()
        {
            if (!layoutHasBeenChanged) //prevents infinite loop
            {
                AdjustContentStackLayoutToArrows();
                if (Height < MinimumHeightRequest)
                {
                    HeightRequest = MinimumHeightRequest;
                }

                // For example, a title 20 high and a subtext 16 high give an icon height of 36.
                if (MatchIconHeightWithLabels)
                {
                    //set the image to match the label sizing to work correctly across platforms
                    Image.HeightRequest = TitleTextLabel.Height + SubTextLabel.Height;
                }

                layoutHasBeenChanged = true;
            }
        }

        /// <summary>
        /// Compares the room left beside the labels and icon with twice the arrow canvas width.
        /// Example: width 300, labels 150, icon 40 and arrows 60 leave 110, which is under 120.
        /// With arrows shown, the right margin becomes 60 * 3 / 5 + 10 = 46, and without a visible
        /// icon the left margin is 46 as well. Otherwise all four margins are 10. All widths come
        /// from the last layout pass.
        /// </summary>
        void AdjustContentStackLayoutToArrows()
        {
            var labels = LabelGrid.Width;
            // The icon's width counts only when it has a source.
            var icon = Image.Source == null ? 0 : Image.Width;
            var arrows = this.arrows.Width;
            var contentsWidth = labels + icon;
            var availableSpace = this.Width - contentsWidth;
            var spaceForArrows = availableSpace < arrows * 2;
            if (ShowsArrows && spaceForArrows)
            {
                // With a visible icon on the left, only the right side is padded for the arrows.
                LabelGrid.Margin = Image.IsVisible ?
                    new Thickness(0, 10, (arrows * 3.0 / 5) + 10, 10)
                    : new Thickness((arrows * 3.0 / 5) + 10, 10, (arrows * 3.0 / 5) + 10, 10);
            }
            else
            {
                LabelGrid.Margin = new Thickness(10, 10, 10, 10);
            }
        }

        /// <summary>
        /// Gives both rows Auto height, so the subtext row sizes to its content.
        /// </summary>
        void ShowSubTextGrid()
        {
            SubTextGrid.IsVisible = true;
            SubTextLabel.IsVisible = true;
            LabelGrid.RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition()
                {
                    Height = new GridLength(1,GridUnitType.Auto)
                },
                new RowDefinition()
                {
                    Height = new GridLength(1,GridUnitType.Auto)
                }
            };

        }
        /// <summary>
        /// Keeps the second row but at zero height, so the title alone sets the label grid's
        /// height.
        /// </summary>
        void HideSubTextGrid()
        {
            SubTextGrid.IsVisible = false;
            SubTextLabel.IsVisible = false;
            LabelGrid.RowDefinitions = new RowDefinitionCollection()
            {
                new RowDefinition()
                {
                    Height = new GridLength(1,GridUnitType.Auto)
                },
                new RowDefinition()
                {
                    Height = new GridLength(0)
                }
            };
        }

        /// <summary>
        /// Hands the tap to the inner button, so it is handled as a press of that button.
        /// </summary>
        private void OuterGridTouch_Tapped(object sender, EventArgs e)
        {
            button.Tap();
        }

        /// <summary>
        /// Passes this control, 425 and false to ButtonUtilities.ClickActionWithDelay, together
        /// with the callback that raises Clicked. That callback uses this control as the sender, so
        /// subscribers see the rounded button rather than the inner one.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            ButtonUtilities.ClickActionWithDelay(this, 425, () =>
             {
                 // invoke click event
                 Clicked?.Invoke(this, e);
             }, false);
        }

        /// <summary>
        /// Handles the arrow canvas's PaintSurface from the XAML and leaves the drawing to
        /// ButtonUtilities. It passes the arrow direction, visibility, the colour converted to an
        /// SKColor, and the canvas view.
        /// </summary>
        protected void EVVORIORoundedButtonOnCanvasViewPaintSurface(object sender, SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs args)
        {
            ButtonUtilities.OnCanvasViewPaintSurfaceArrows(args, ReverseArrows, ShowsArrows, ArrowsColor.ToSKColor(), arrows);
        }
    }
}
