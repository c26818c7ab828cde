/*
 * Action for registration links that flags itself to run immediately and exposes its work as a
 * static delegate for the caller to invoke and await.
 */
using System;
using System.Threading.Tasks;

namespace NorveNex.Models.DeepLinking.LinkActions
{
    public class RegistrationAction : DeepLinkBase, ILinkAction
    {
        public bool PerformActionImmediately { get; set; }

        public RegistrationAction(Uri deepLinkUri) : base(deepLinkUri)
        {
            PerformActionImmediately = true;
        }

        public Func<Task> GetLinkAction()
        {
            return RegistrationLinkAction;
        }

        private static async Task RegistrationLinkAction()
        {
        }
    }
}
