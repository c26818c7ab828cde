/*
 * Shows explanatory text in a label; Text reads and writes that label directly, with no bindable
 * property behind it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.ReusableControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExplanationBox : ContentView
	{
		public string Text
		{
			get
			{
				return this.explanationLabel.Text;
			}

			set
			{
				this.explanationLabel.Text = value;
			}
		}

		// A heading above the text, shown only once one is set.
		public string ExplanationTitle
		{
			get => titleLabel.Text;
			set
			{
				titleLabel.Text = value;
				titleLabel.IsVisible = !string.IsNullOrEmpty(value);
			}
		}

		public string ExplanationBody
		{
			get => Text;
			set => Text = value;
		}

		public ExplanationBox ()
		{
			InitializeComponent();
		}
	}
}
