/*
 * Contract for a loading overlay; PerformCancellableTask returns a Task whose result is the
 * separate Task running the supplied work.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorveNex.DependencyServices
{
    public interface ILoadingScreen
    {
        Task ShowLoadingScreen(string message, string cancelText = null, Action cancelAction = null);
        Task HideLoadingScreen();
        Task<Task> PerformCancellableTask(string message, Func<CancellationToken, Task> work, Action cancelled = null);
    }
}
