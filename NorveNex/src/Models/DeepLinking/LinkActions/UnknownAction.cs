/*
 * Action that flags itself to run immediately and, when its delegate is invoked, shows the generic
 * deep-link error alert on the app's main page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorveNex.Models.DeepLinking.LinkActions
{
    public class UnknownAction : DeepLinkBase, ILinkAction
    {
        public bool PerformActionImmediately { get; set; }

        public UnknownAction(Uri deepLinkUri) : base(deepLinkUri)
        {
            PerformActionImmediately = true;
        }

        public Func<Task> GetLinkAction()
        {
            return UnknownLinkAction;
        }

        private static async Task UnknownLinkAction()
        {
            // Awaited so the returned task completes only after the alert is dismissed.
            await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.DeepLinkUnknownErrorMessage, AppResources.Okay);
        }
    }
}
