/*
 * Static facade that resolves the ILoadingScreen implementation once and forwards each call to it
 * with the same arguments.
 */
using NorveNex.UI.ReusableControls.Onboarding;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorveNex.DependencyServices
{
    public class LoadingScreen
    {

        /// <summary>
        /// Resolved when the type is initialised, so a registration made after first use of this
        /// class is never picked up.
        /// </summary>
        static ILoadingScreen instance = DependencyService.Get<ILoadingScreen>();

        public static async Task ShowLoadingScreen(string message, string cancelText = null, Action cancelAction = null)
        {
            await instance.ShowLoadingScreen (message, cancelText, cancelAction);
        }

        public static async Task HideLoadingScreen()
        {
            await instance.HideLoadingScreen();
        }

        /// <summary>
        /// Awaiting this yields the inner Task running the work, which the caller must await again
        /// to wait for the work itself.
        /// </summary>
        public static async Task<Task> PerformCancellableTask(string message, Func<System.Threading.CancellationToken, Task> work, Action cancelled = null)
        {
            return await instance.PerformCancellableTask(message, work, cancelled);
        }
    }
}
