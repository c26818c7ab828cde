// Stand-in for Android.OS.Looper: the UI thread, a dedicated thread running posted work in order (the device program's hook to run and wait on it).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        static readonly Lazy<Looper> main = new Lazy<Looper>(() => new Looper());

        readonly Queue<Action> queue = new Queue<Action>();
        readonly HashSet<Timer> timers = new HashSet<Timer>();
        readonly Stopwatch sinceLastWork = Stopwatch.StartNew();
        readonly Thread thread;
        bool busy;

        Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        /// <summary>The UI thread; it starts on first use.</summary>
        public static Looper MainLooper => main.Value;

        public Thread Thread => thread;

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        /// <summary>An exception the posted work let escape (on a phone, the app would crash); by default it is written to standard error.</summary>
        public event Action<Exception> UnhandledException;

        public void Post(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(queue);
            }
        }

        public void PostDelayed(Action action, TimeSpan delay)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (timers)
                    timers.Remove(timer);
                timer.Dispose();
                Post(action);
            });
            lock (timers)
                timers.Add(timer);
            timer.Change(delay < TimeSpan.Zero ? TimeSpan.Zero : delay, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Runs the work on the UI thread and waits for it; its exception is thrown here.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrentThread)
                return func();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>
        /// Waits until no work is queued or running and none has run for the quiet period (so that work posted
        /// back from other threads in that time is waited for too). False when the timeout passes first.
        /// </summary>
        public bool WaitForIdle(TimeSpan timeout, TimeSpan quiet = default)
        {
            if (IsCurrentThread)
                throw new InvalidOperationException("The UI thread cannot wait for itself.");
            var clock = Stopwatch.StartNew();
            lock (queue)
            {
                while (true)
                {
                    var left = timeout - clock.Elapsed;
                    if (queue.Count == 0 && !busy && sinceLastWork.Elapsed >= quiet)
                        return true;
                    if (left <= TimeSpan.Zero)
                        return false;
                    var wait = queue.Count == 0 && !busy ? quiet - sinceLastWork.Elapsed : left;
                    Monitor.Wait(queue, wait <= TimeSpan.Zero ? TimeSpan.Zero : wait < left ? wait : left);
                }
            }
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            while (true)
            {
                Action action;
                lock (queue)
                {
                    busy = false;
                    sinceLastWork.Restart();
                    Monitor.PulseAll(queue);
                    while (queue.Count == 0)
                        Monitor.Wait(queue);
                    action = queue.Dequeue();
                    busy = true;
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    var handler = UnhandledException;
                    if (handler != null)
                        handler(e);
                    else
                        Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
                }
            }
        }

        /// <summary>Awaits on the UI thread come back to it, as on Android.</summary>
        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperSynchronizationContext(Looper looper) => this.looper = looper;

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => looper.Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
