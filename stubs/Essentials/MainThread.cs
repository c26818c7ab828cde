// Stand-in for Xamarin.Essentials: MainThread runs work on the device's UI thread (Xamarin.Forms platform services), or inline when there is none.
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        static IPlatformServices Services
        {
            get
            {
                try { return Device.PlatformServices; }
                catch (InvalidOperationException) { return null; } // Forms.Init has not run
            }
        }

        /// <summary>
        /// With no Forms platform services, every thread counts as the main thread here and work
        /// runs inline; Xamarin.Essentials asks the platform for its own main thread.
        /// </summary>
        public static bool IsMainThread => !(Services?.IsInvokeRequired ?? false);

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                Services.BeginInvokeOnMainThread(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() => { action(); return true; });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => InvokeOnMainThreadAsync<Task>(funcTask).Unwrap();

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => InvokeOnMainThreadAsync<Task<T>>(funcTask).Unwrap();

        public static Task<SynchronizationContext> GetMainThreadSynchronizationContextAsync() => InvokeOnMainThreadAsync(() => SynchronizationContext.Current);
    }
}
