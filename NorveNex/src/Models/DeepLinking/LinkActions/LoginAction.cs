/*
 * Action for login links that flags itself to run immediately and hands its work to callers as a
 * delegate.
 */
using System;
using System.Threading.Tasks;

namespace NorveNex.Models.DeepLinking.LinkActions
{
    public class LoginAction : DeepLinkBase, ILinkAction
    {
        public bool PerformActionImmediately { get; set; }

        public LoginAction(Uri deepLinkUri) : base(deepLinkUri)
        {
            PerformActionImmediately = true;
        }

        public Func<Task> GetLinkAction()
        {
            // Nothing runs until the delegate is invoked.
            return LoginLinkAction;
        }

        private async Task LoginLinkAction()
        {
        }
    }
}
