/*
 * Confirms a logout. Yes calls the account manager's logout with a fixed label, and the other
 * button pops this page, leaving the session as it was.
 */
using System;
using NorveNex.Models;
using NorveNex.UI.ReusableControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogoutConfirmationPage : EVVORIOThemedContentPage
    {
        public LogoutConfirmationPage()
        {
            InitializeComponent();
        }
        
        
        
        void StayLoggedInClicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }


        void LogoutClicked(object sender, EventArgs e)
        {
            AccountManager.Logout("LogoutClicked");
        }
    }
}
