/*
 * Shows explanatory text in a label; Text reads and writes that label directly, with no bindable
 * property behind it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.ReusableControls
{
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

		public ExplanationBox ()
		{
			InitializeComponent();
		}
	}
}
