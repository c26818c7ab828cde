/*
 * Hosts a wizard content view on a themed page and passes its two button taps on as the
 * ButtonClicked and Button2Clicked events, each carrying the hosted view. The constructor loads
 * the view's resource data, places it in contentArea and sets whether the back button shows.
 */
using System;
using NorveNex.DependencyServices;
using NorveNex.Models.Utility;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.Wizards;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Registration
{
     public partial class SMSTermsExplanation: EVVORIOThemedContentPage
    {
        
        private WizardContentView View { get; set; }

        public event BaseWizardPage.ButtonClickedDelegate ButtonClicked;
        public event BaseWizardPage.Button2ClickedDelegate Button2Clicked;

        public SMSTermsExplanation(string resourceTypeName, WizardContentView view, bool hasBackButton)
        {
            InitializeComponent();

            // A null view skips loading its resource data.
            view?.LoadResourceData(resourceTypeName);

            contentArea.Children.Add(view);
            View = view;

            NavigationPage.SetHasBackButton(this, hasBackButton);
        }

        void NextButton_Clicked(object sender, EventArgs e)
        {
            // The event args hold a new BaseWizardPage plus the stored view, so subscribers
            // receive the hosted view rather than this page.
            BaseWizardPageButtonClickEventArgs args = new BaseWizardPageButtonClickEventArgs(new BaseWizardPage(), View);
            ButtonClicked(sender, args);
        }

        void SecondButtonClicked(object sender, EventArgs e)
        {
            BaseWizardPageButtonClickEventArgs args = new BaseWizardPageButtonClickEventArgs(new BaseWizardPage(), this.View);
            Button2Clicked(sender, args);
        }
    }
}
