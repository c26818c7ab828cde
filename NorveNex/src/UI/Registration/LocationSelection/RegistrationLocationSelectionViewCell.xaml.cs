/*
 * Exposes bindable Title and Subtitle values and copies them into the row's named labels whenever
 * the binding context changes. The labels are not bound to these properties, so a later change
 * shows only after the next context change.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Registration.LocationSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationLocationSelectionViewCell : ViewCell
    {


       /// <summary>
       /// Both properties default to an empty string and have no change callback, so setting them
       /// never updates the labels on its own.
       /// </summary>
       public static readonly BindableProperty TitleProperty =
            BindableProperty.Create("Title", typeof(string), typeof(RegistrationLocationSelectionViewCell), "", BindingMode.OneWay);

        public static readonly BindableProperty SubtitleProperty =
            BindableProperty.Create("Subtitle", typeof(string), typeof(RegistrationLocationSelectionViewCell), "",BindingMode.OneWay);

        public RegistrationLocationSelectionViewCell()
        {
            InitializeComponent();
        }

        #region Properties

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Subtitle
        {
            get { return (string)GetValue(SubtitleProperty); }
            set { SetValue(SubtitleProperty, value); }
        }

        #endregion 

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // With a null context, the labels keep their previous text and visibility.
            if (this.BindingContext != null)
            {
                this.TitleLabel.Text = this.Title;
                // A null or empty subtitle hides its label, so no blank line appears under the
                // title.
                if(this.Subtitle == null || this.Subtitle == "")
                {
                    this.SubtitleLabel.IsVisible = false;
                }
                else {
                    this.SubtitleLabel.IsVisible = true;
                    this.SubtitleLabel.Text = this.Subtitle;
                }
            }
        }

    }
}
