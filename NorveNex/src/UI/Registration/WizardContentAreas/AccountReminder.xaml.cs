/*
 * Shows a wizard step reminding the user of an existing account. Construction stores the
 * identifier, then fills the type label from a resource string and puts the identifier in its
 * label.
 */
namespace NorveNex.UI.Registration.WizardContentAreas
{
	using NorveNex.UI.Wizards;

	public partial class AccountReminder : WizardContentView
	{
		public override bool ShowsKeyboard => false;

		private readonly string _accountIdentifier;

		public AccountReminder(string accountIdentifier)
		{
			this.InitializeComponent();

			this._accountIdentifier = accountIdentifier;

			this.PopulateUi();
		}

		private void PopulateUi()
		{
			this.SetAccountTypeLabelText();
			this.AccountIdentifier.Text = this._accountIdentifier;
		}

		private void SetAccountTypeLabelText()
		{
			this.AccountTypeLabel.Text = AppResources.AlreadyHaveAccount_EmailNameLabel;
		}
	}
}
