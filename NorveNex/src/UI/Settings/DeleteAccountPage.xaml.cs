/*
 * Runs account deletion from two buttons. Cancel pops the page, while Delete asks for a final
 * confirmation, offers an optional reason survey, logs the answer and deletes the account behind a
 * loading screen. The reason table drives both the action sheet's options and which answers get a
 * follow-up comments prompt, matched back by display string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.Models;
using NorveNex.DependencyServices;
using NorveNex.UI.ReusableControls;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteAccountPage : ContentPage
    {
        private enum DeleteReasonsType
        {
            DiscontinuedUse,
            NoLongerUsePharmacy,
            UnsatisfactoryApp,
            ProblemWithAccount
        }




        /// <summary>
        /// Key is reason type
        /// First value is whether to collect comments
        /// Second value is the string displayed on the action sheet
        /// </summary>
        readonly Dictionary<DeleteReasonsType, (bool, string)> _deleteReasons = new Dictionary<DeleteReasonsType, (bool, string)>
        {
            {DeleteReasonsType.DiscontinuedUse, (false, AppResources.DA_NoLongerUsingApp)},
            {DeleteReasonsType.NoLongerUsePharmacy, (false, AppResources.DA_NoLongerUsingPharmacy)},
            {DeleteReasonsType.UnsatisfactoryApp, (true, AppResources.DA_NotSatisfied)},
            {DeleteReasonsType.ProblemWithAccount, (true, AppResources.DA_ProblemWithAccount)},
        };

        public DeleteAccountPage()
        {
            InitializeComponent();
        }


        
        void Cancel_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }




        async void DeleteAccount_Clicked(object sender, EventArgs e)
        {
            // Cancel on the warning ends the flow before any survey, log or deletion.
            if (!await ConfirmedDeleteIntent())
                return;

            var (reason, comments) = await CollectReason();
            LogDeleteReason(reason, comments);

            await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(AppResources.DeletingAccount);
            await AccountManager.DeleteAccountAsync();
            await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
        }




        static async Task<bool> ConfirmedDeleteIntent()
        {
            return await App.Current.MainPage.DisplayAlert(
            AppResources.DeleteAccount, AppResources.DeleteAccountFinalWarning,
            AppResources.DeleteAccount, AppResources.Cancel);
        }



        async Task<(string reason, string comments)> CollectReason()
        {
            var reasons = GetDeleteReasons();
            // With no destructive button, the sheet shows only the reasons and the skip button,
            // and it returns the pressed button's text.
            var reasonString = await DisplayActionSheet(AppResources.DA_TellUsWhy, AppResources.DA_SkipSurvey, null, reasons);

            var comments = "";
            
            // Skipping, or any text that matches no reason, yields the default entry, whose flag
            // is false, so no prompt appears; choosing the not-satisfied text yields true and
            // opens the prompt.
            var needsComments = _deleteReasons.FirstOrDefault(r => r.Value.Item2 == reasonString).Value.Item1;
            if (needsComments)
                comments = await CollectComments();

            return (reasonString, comments);
        }




        static void LogDeleteReason(string? reason, string comments)
        {
            // A null reason is logged as "No response", and null, empty or whitespace comments as
            // "No comment".
            var toReport = new { Reason = reason ?? "No response", Comments = string.IsNullOrWhiteSpace(comments) ? "No comment" : comments};
            // The @ makes Serilog store the object's properties as structured data.
            Log.Information("Account Deleted, Details: {@Details}", toReport);
        }




        string[] GetDeleteReasons()
        {
            // One action-sheet option per reason, in dictionary enumeration order.
            var reasons = new string[_deleteReasons.Count];
            var i = 0;

            foreach (var reason in _deleteReasons)
            {
                reasons[i] = reason.Value.Item2;
                i++;
            }

            return reasons;
        }




        async Task<string> CollectComments()
        {
            // A blank or cancelled prompt is turned into "No comment" only when logged.
            return await DisplayPromptAsync(AppResources.DA_WhatWasTheProblem, AppResources.DA_HelpMakeBetter, AppResources.Send);
        }
    }
}
