/*
 * Mirrors the Xamarin.Essentials MainThread API as an interface. It can queue work on the UI
 * thread without waiting, or await actions and functions there, sync or async, with or without a
 * result. It can also fetch the UI thread's synchronization context and report whether code is
 * already on that thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NorveNex.Models.XamarinEssentials
{
    public interface IMainThread
    {
        void BeginInvokeOnMainThread(Action action);

        Task InvokeOnMainThreadAsync(Action action);

        Task<T> InvokeOnMainThreadAsync<T>(Func<T> func);

        Task InvokeOnMainThreadAsync(Func<Task> funcTask);

        Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask);

        Task<SynchronizationContext> GetMainThreadSynchronizationContextAsync();

        bool IsMainThread { get; }
    }
}
