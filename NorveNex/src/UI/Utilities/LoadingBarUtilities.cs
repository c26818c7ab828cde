using System;
using System.Threading.Tasks;
using NorveNex.DependencyServices;
using Xamarin.Forms;

namespace NorveNex.UI.Utilities
{
    public class LoadingBarUtilities
    {
        /// <summary>
        /// 
        /// This method is used to show a loading screen during the execution of a function given, func.
        /// 
        /// </summary>
        public static async Task ShowLoadingWhileDoing(Func<Task> func, string loadingText) {
            await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(message: loadingText);
            try {
                await func();
            } finally {
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
            }
        }
    }
}
