/*
 * Shows the outcome of a refill submission: the constructor fills the available-now and delayed
 * prescription lists, an optional return button and a block of per-prescription errors from a
 * RefillSubmissionResult in one pass. Closing is handed back to the caller's callback, and the
 * return handler later opens the URL the constructor stored.
 */
using System;
using NorveNex.UI.ReusableControls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Refill
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RefillSuccessPage : EVVORIOThemedContentPage
    {
        private readonly System.Action _action;
        /// <summary>
        /// Set only when both returnUrl and returnUrlName are non-empty; in every other case the
        /// return button is hidden.
        /// </summary>
        private readonly string ReturnURL;

        public RefillSuccessPage(string email, System.Action action, RefillSubmissionResult refillSubmissionResult, string returnUrl = null, string returnUrlName = null)
        {
            InitializeComponent();
            _action = action;

            emailLabel.Text = email;

            foreach(string rx in refillSubmissionResult.AvailableNowRxNames)
            {
                availableNow.Children.Add(new Label
                {
                    Text = rx
                });
            }

            foreach (string rx in refillSubmissionResult.DelayedRxNames)
            {
                delayed.Children.Add(new Label
                {
                    Text = rx
                });
            }
            // A section stays visible only with two or more children; the count includes the added
            // labels and any children the container already had.
            if(availableNow.Children.Count <=1)
            {
                availableNow.IsVisible = false;
            }
            if (delayed.Children.Count <= 1)
            {
                delayed.IsVisible = false;
            }

            if(!string.IsNullOrEmpty(returnUrl) && !string.IsNullOrEmpty(returnUrlName))
            {
                returnButton.IsVisible = true;
                returnButton.TitleText = AppResources.RefillSuccess_DeepLinkReturnButtonTitle + returnUrlName;
                ReturnURL = returnUrl;
            }
            else
            {
                returnButton.IsVisible = false;
            }



            // Errors show only if both lists are non-null and non-empty, since a null count
            // compares as false; messages are read by the names' index, so they need at least as
            // many entries as names.
            if((refillSubmissionResult.FailedRxNames?.Count > 0) && (refillSubmissionResult.FailedRxErrorMessages?.Count > 0))
            {
                string messages = "";
                for(int i=0;i<refillSubmissionResult.FailedRxNames.Count;i++)
                {
                    // Entries after the first get a blank-line separator: names A, B with errors
                    // e1, e2 give "A: e1\n\nB: e2".
                    messages += ((i == 0) ? $"{refillSubmissionResult.FailedRxNames[i]}: {refillSubmissionResult.FailedRxErrorMessages[i]}"
                                          : $"\n\n{refillSubmissionResult.FailedRxNames[i]}: {refillSubmissionResult.FailedRxErrorMessages[i]}");
                }
                errorInstructionsLabel.IsVisible = true;
                errorInstructionsLabel.Text = AppResources.RefillSuccess_FailedRxMessage;
                errorsLabel.IsVisible = true;
                errorsLabel.Text = messages;
            }
            else
            {
                errorInstructionsLabel.IsVisible = false;
                errorsLabel.IsVisible = false;
            }
        }
        void Close_Button_Clicked(object sender, EventArgs e)
        {
            // Closing is left to the caller; a null callback does nothing.
            _action?.Invoke();
        }

        async void Return_Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A URL that cannot be opened and any thrown exception both end in the same alert.
                if (await Launcher.CanOpenAsync(ReturnURL))
                {
                    await Launcher.OpenAsync(ReturnURL);
                }
                else
                {
                    await DisplayAlert(AppResources.Error, AppResources.Errors_OpenURL, AppResources.StandardButtons_Ok);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                await DisplayAlert(AppResources.Error, AppResources.Errors_OpenURL, AppResources.StandardButtons_Ok);
            }
        }
    }
}
