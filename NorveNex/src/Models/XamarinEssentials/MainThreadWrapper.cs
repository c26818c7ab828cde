/*
 * Forwards every IMainThread member straight to Xamarin.Essentials.MainThread, keeping no state or
 * logic of its own, so code that depends on the interface can be given a different implementation
 * in tests.
 */
namespace NorveNex.Models.XamarinEssentials
{
    public class MainThreadWrapper : IMainThread
    {
        public bool IsMainThread => Xamarin.Essentials.MainThread.IsMainThread;

        /// <summary>
        /// Returns no task, so the caller cannot await the action or observe its exceptions; use an
        /// InvokeOnMainThreadAsync overload when completion matters.
        /// </summary>
        public void BeginInvokeOnMainThread(System.Action action) => Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(action);

        public System.Threading.Tasks.Task<System.Threading.SynchronizationContext> GetMainThreadSynchronizationContextAsync() => Xamarin.Essentials.MainThread.GetMainThreadSynchronizationContextAsync();

        public System.Threading.Tasks.Task InvokeOnMainThreadAsync(System.Action action) => Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(action);

        public System.Threading.Tasks.Task<T> InvokeOnMainThreadAsync<T>(System.Func<T> func) => Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync<T>(func);

        /// <summary>
        /// The task-returning overloads complete only when the supplied asynchronous work finishes,
        /// not merely when it starts.
        /// </summary>
        public System.Threading.Tasks.Task InvokeOnMainThreadAsync(System.Func<System.Threading.Tasks.Task> funcTask) => Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(funcTask);

        public System.Threading.Tasks.Task<T> InvokeOnMainThreadAsync<T>(System.Func<System.Threading.Tasks.Task<T>> funcTask) => Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync<T>(funcTask);
    }
}
