/*
 * Shows a wizard step with the keyboard hidden, displaying the account identifier passed to its
 * constructor.
 */
namespace NorveNex.UI.Registration.WizardContentAreas
{
	using NorveNex.UI.Wizards;

	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class AccountFound : WizardContentView
	{
		public override bool ShowsKeyboard => false;

		public AccountFound(string accountIdentifier)
		{
			this.InitializeComponent();
			this.AccountIdentifier.Text = accountIdentifier;
		}
	}
}
