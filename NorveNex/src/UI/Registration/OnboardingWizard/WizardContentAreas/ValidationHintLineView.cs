using Xamarin.Forms;

namespace NorveNex.UI.Registration.OnboardingWizard.WizardContentAreas
{
	/// <summary>
	/// One line of the password hint list: a mark telling whether the rule is met (shown only when
	/// ImageVisible) and the rule's text.
	/// </summary>
	public class ValidationHintLineView : ContentView
	{
		readonly Label mark = new Label { VerticalTextAlignment = TextAlignment.Center, WidthRequest = 20 };
		readonly Label text = new Label { VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.WordWrap };
		bool isValid;

		public ValidationHintLineView()
		{
			Content = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 6,
				Children = { mark, text }
			};
			IsValid = false;
		}

		public string LabelText
		{
			get { return text.Text; }
			set { text.Text = value; }
		}

		public bool IsValid
		{
			get { return isValid; }
			set
			{
				isValid = value;
				mark.Text = value ? "\u2713" : "\u2717";
				mark.TextColor = value ? Color.Green : Color.Red;
			}
		}

		public bool ImageVisible
		{
			get { return mark.IsVisible; }
			set { mark.IsVisible = value; }
		}
	}
}
