/*
 * Runs a callback repeatedly on the Xamarin.Forms device timer until stopped. Stop atomically
 * swaps in a fresh cancellation source and cancels the old one. Running loops then end on their
 * next tick without invoking the callback, and a later Start works again.
 */
using System;
using System.Threading;
using Xamarin.Forms;

namespace NorveNex.Models.Utility
{
    public class CancellableTimer
    {
        private readonly TimeSpan Timespan;
        private readonly Action Callback;
        private CancellationTokenSource Cancellation;

        public CancellableTimer(TimeSpan timespan, Action callback)
        {
            Timespan = timespan;
            Callback = callback;
            Cancellation = new CancellationTokenSource();
        }

        public void Start()
        {
            // The loop keeps the source it started with, so Stop still cancels it after the field
            // has been replaced. Two Starts without a Stop give two loops that end together.
            var cts = Cancellation; // safe copy
            Xamarin.Forms.Device.StartTimer(Timespan,
                () =>
                {
                    if (!cts.IsCancellationRequested)
                    {
                        Callback?.Invoke();
                        return true;
                    }

                    return false;
                });
        }

        public void Stop()
        {
            var cts = Interlocked.Exchange(ref Cancellation, new CancellationTokenSource());
            cts.Cancel();
        }
    }
}
