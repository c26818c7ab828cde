/*
 * Wizard page that displays a supplied username in a label and asks the wizard to keep the
 * keyboard hidden.
 */
using NorveNex.UI.Wizards;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Registration.OnboardingWizard.WizardContentAreas
{
    public partial class UserNameReminder : WizardContentView
    {
        public UserNameReminder(string username)
        {
            InitializeComponent();

            usernameValue.Text = username;
        }

        public override bool ShowsKeyboard => false;
    }
}
