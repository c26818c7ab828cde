/*
 * Lets the user write or edit a refill comment in an expandable editor that the constructor builds
 * and adds to InnerGrid. When a non-blank comment is passed in, FixEditorScrollIssue feeds it into
 * the editor in steps separated by short delays. While the page is shown, the window resizes for
 * the soft keyboard and the editor takes focus; on leaving, Android goes back to panning. The
 * continue button passes the editor's text to the completion callback.
 */
using System;
using System.Threading.Tasks;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Refill
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefillCommentPage : EVVORIOThemedContentPage
    {
        private readonly Action<string> _action;
        private readonly string _currentComment;
        private EVVORIOExpandableEditor commentEditor;

        public RefillCommentPage(string currentComment, Action<string> Completion)
        {
            InitializeComponent();

            _currentComment = currentComment;
            _action = Completion;

            CreateEditor();

            // A null, empty or whitespace comment skips the staged text setting, so the editor
            // stays empty and shows its placeholder.
            if (!string.IsNullOrWhiteSpace(_currentComment))
            {
                FixEditorScrollIssue();
            }
        }

        /// <summary>
        /// Must run before FixEditorScrollIssue, which reads commentEditor.
        /// </summary>
        private void CreateEditor()
        {
            commentEditor = new EVVORIOExpandableEditor(500, true)
            {
                FontSize = 20,
                Margin = new Thickness(0, 10, 0, 10),
                Placeholder = AppResources.RefillCommentPagePlaceHolder,
                PlaceholderColor = ColorConstants.TextGrayColor3,
                FontFamily = "RobotoLight",
                TextColor = ColorConstants.TextDarkColor1,
                Keyboard = Keyboard.Default,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // InnerGrid comes from the XAML, so InitializeComponent has to run first.
            InnerGrid.Children.Add(commentEditor);
        }

        private async void FixEditorScrollIssue()
        {
            string existingText = _currentComment;

            // This is incase you had a full 500 char comment, we will truncate it by two to give room for 'garbage' character and \n
            if (commentEditor.MaxCharCount != null && commentEditor.MaxCharCount != 0 && existingText.Length == commentEditor.MaxCharCount)
            {
                // For example, a 500-character comment with a limit of 500 keeps 498 characters,
                // and the added "\n" makes 499, within the limit.
                existingText = existingText.Substring(0, commentEditor.MaxCharCount.Value - 2);
            }

            // Each delay yields, so the assignments after it run as separate updates after the
            // constructor has returned.
            await Task.Delay(1);

            commentEditor.Text = existingText + "\n";

            await Task.Delay(1);

            commentEditor.Text = existingText;
            // The editor ends up holding the full, untruncated comment that was passed in.
            commentEditor.Text = _currentComment;
        }

        protected override void OnAppearing()
        {
            // Resize mode is set on every platform here, and focusing the editor brings up the
            // keyboard.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
            commentEditor.Focus();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (Device.RuntimePlatform == Device.Android)
            {
                // Restores pan mode, and only on Android.
                Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Pan);
            }
        }

        void Continue_Button_Clicked(object sender, EventArgs e)
        {
            // Only hands the text to the callback; the page does not close itself.
            this._action.Invoke(commentEditor.Text);
        }
    }
}
