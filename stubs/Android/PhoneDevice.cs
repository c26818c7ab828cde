// The phone's stand-in: starts the app's launcher activity as Android does, runs one command at a time on it and reads back the screen as text.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Activity = Android.App.Activity;
using Android.Content;
using Looper = Android.OS.Looper;
using Firebase.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;

namespace NorveNex.Phone
{
    /// <summary>
    /// One phone with the app installed. Start() launches the activity marked MainLauncher in the app's assembly;
    /// Run(command) does one command (see Help) and returns what the phone showed meanwhile, ending with the page.
    /// All the app's work runs on the UI thread (Looper.MainLooper); after each command the phone waits until that
    /// thread and the app's web requests have been quiet for a moment (at most Settle).
    /// </summary>
    public sealed class PhoneDevice
    {
        public const string Help = "commands: tap N | type N TEXT | enter N | back | answer CHOICE | link URL | open ID | sleep | resume | wait SECONDS | clock +MINUTES | push KEY=VALUE ... | look | quit";

        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(500);
        static PhoneDevice current;
        readonly Type activityType;
        readonly Type pushServiceType;
        readonly List<string> output = new List<string>();
        readonly HashSet<Notification> shownNotifications = new HashSet<Notification>();
        readonly HashSet<Android.Print.PrintJob> shownPrints = new HashSet<Android.Print.PrintJob>();
        readonly Dialogs dialogs;
        readonly WebTraffic web = new WebTraffic();
        TimerWatch timers;
        Screen screen;
        string alarmsSet = "none";
        bool paused;

        public PhoneDevice(Assembly appAssembly)
        {
            var types = appAssembly.GetTypes().Where(t => !t.IsAbstract).ToList();
            activityType = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new ArgumentException($"{appAssembly.GetName().Name} has no activity with [Activity(MainLauncher = true)]");
            // Firebase hands messages to the service whose intent filter names MESSAGING_EVENT.
            pushServiceType = types.FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions?.Contains("com.google.firebase.MESSAGING_EVENT") == true));
            dialogs = new Dialogs(Print, action => Ui.Invoke(action));
        }

        /// <summary>Every line the phone has shown, in order.</summary>
        public IReadOnlyList<string> Output
        {
            get { lock (output) return output.ToList(); }
        }

        /// <summary>Also gets each line as it is shown (the console program writes them out).</summary>
        public Action<string> Echo { get; set; }

        /// <summary>Whether the phone has an enrolled fingerprint for the app's biometric prompt (set before Start).</summary>
        public bool HasFingerprint { get; set; } = true;

        /// <summary>The longest wait for the app to settle after a command.</summary>
        public TimeSpan Settle { get; set; } = TimeSpan.FromSeconds(20);

        /// <summary>The phone's clock: this machine's, moved on by `clock`. Alarms are due by it; the app's own code reads DateTime.Now, which `clock` cannot move.</summary>
        public DateTimeOffset Now => DateTimeOffset.Now + ClockOffset;

        public TimeSpan ClockOffset { get; private set; }

        public Activity Activity { get; private set; }

        public Application Application => FormsAppCompatActivity.LoadedApplication ?? Application.Current;

        /// <summary>The UI thread.</summary>
        public static Looper Ui => Looper.MainLooper;

        /// <summary>The current page's text, as the last command printed it.</summary>
        public string Page => screen?.Text(dialogs.Waiting);

        void Print(string line)
        {
            lock (output)
                output.Add(line);
            Echo?.Invoke(line);
        }

        /// <summary>Launches the app (with a VIEW intent for the link, if given) and returns what it showed.</summary>
        public string Start(string link = null)
        {
            int mark = Output.Count;
            DeviceScreen.Show = Print;
            if (current == null)
                Ui.UnhandledException += e => current.Print("[crash] " + e);
            current = this;
            dialogs.Install(HasFingerprint);
            Launch(link == null ? null : View(link));
            return Finish(mark, TimeSpan.FromSeconds(1)); // timers the app set while starting are not counted
        }

        static Intent View(string link) => new Intent(Intent.ActionView, Android.Net.Uri.Parse(link));

        /// <summary>A new activity, created and resumed as the launcher starts it, or with the intent (a link, a tapped notification).</summary>
        void Launch(Intent intent)
        {
            paused = false;
            Do(() =>
            {
                Activity = (Activity)Activator.CreateInstance(activityType);
                if (intent != null)
                    Activity.Intent = intent;
                Activity.PerformCreate(null);
                if (Forms.IsInitialized)
                    Device.PlatformServices = timers = Device.PlatformServices as TimerWatch ?? new TimerWatch(Device.PlatformServices);
                Activity.PerformResume();
            });
        }

        /// <summary>Does one command and returns the lines it showed, ending with the page.</summary>
        public string Run(string command)
        {
            if (Activity == null)
                throw new InvalidOperationException("Start the phone first.");
            int mark = Output.Count;
            var match = Regex.Match(command.Trim(), @"^(\S+)\s*(.*)$");
            string verb = match.Groups[1].Value.ToLowerInvariant(), rest = match.Groups[2].Value.Trim();
            try
            {
                Command(verb, rest);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidOperationException)
            {
                Print("[device] " + e.Message);
            }
            return Finish(mark, Quiet);
        }

        void Command(string verb, string rest)
        {
            switch (verb)
            {
                case "tap":
                    Act(Element(rest).Tap, "cannot be tapped");
                    break;
                case "type":
                    var typed = Regex.Match(rest, @"^(\d+)\s?(.*)$");
                    var element = Element(typed.Groups[1].Value);
                    if (element.Type == null)
                        throw new InvalidOperationException("it cannot be typed into");
                    try
                    {
                        Ui.Invoke(() => element.Type(typed.Groups[2].Value));
                    }
                    catch (Exception e) when (!(e is FormatException))
                    {
                        Print("[crash] " + e);
                    }
                    break;
                case "enter":
                    Act(Element(rest).Enter, "has no enter key");
                    break;
                case "back":
                    Do(() => Activity.OnBackPressed());
                    if (Activity.IsFinishing && !paused)
                    {
                        Print("[device] the activity finished; `resume` or a link starts it again");
                        Do(() => Activity.PerformPause());
                        paused = true;
                    }
                    break;
                case "answer":
                    var refused = dialogs.Answer(rest);
                    if (refused != null)
                        Print("[device] " + refused);
                    break;
                case "link":
                    Print("[link] " + rest);
                    Deliver(View(rest));
                    break;
                case "open":
                    var notification = NotificationManager.FromContext(Android.App.Application.Context).Posted.LastOrDefault(n => n.Id.ToString() == rest)
                        ?? throw new ArgumentException($"no notification #{rest}");
                    if (notification.AutoCancel)
                        NotificationManager.FromContext(Android.App.Application.Context).Cancel(notification.Id);
                    if (notification.ContentIntent != null)
                        Deliver(notification.ContentIntent);
                    break;
                case "sleep":
                    Do(() => Activity.PerformPause());
                    paused = true;
                    break;
                case "resume":
                    Resume();
                    break;
                case "wait":
                    var until = DateTime.UtcNow.AddSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture));
                    while (DateTime.UtcNow < until)
                    {
                        Thread.Sleep(100);
                        Poll();
                    }
                    break;
                case "clock":
                    ClockOffset += TimeSpan.FromMinutes(double.Parse(rest.TrimStart('+'), System.Globalization.CultureInfo.InvariantCulture));
                    Print($"[clock] {Now:yyyy-MM-dd HH:mm} (the alarms' clock; the app reads this machine's, {DateTimeOffset.Now:HH:mm})");
                    break;
                case "push":
                    Push(rest);
                    break;
                case "look":
                case "quit":
                    break;
                default:
                    throw new ArgumentException(Help);
            }
        }

        ScreenElement Element(string number)
        {
            if (screen == null || !int.TryParse(number, out var n) || n < 1 || n > screen.Elements.Count)
                throw new ArgumentException($"no element {number} on the screen");
            return screen.Elements[n - 1];
        }

        void Act(Action action, string otherwise)
        {
            if (action == null)
                throw new InvalidOperationException("it " + otherwise);
            Do(action);
        }

        /// <summary>Runs the work on the UI thread; what it lets escape would crash the app on a phone, and is shown as such.</summary>
        void Do(Action work)
        {
            try
            {
                Ui.Invoke(work);
            }
            catch (Exception e)
            {
                Print("[crash] " + e);
            }
        }

        void Resume()
        {
            if (Activity.IsFinishing)
                Launch(null);
            else if (paused)
                Do(() => Activity.PerformResume());
            paused = false;
        }

        /// <summary>An intent for the activity: a link or a tapped notification brings the app to the front with it (a new activity if it had finished; else paused, given the intent, resumed).</summary>
        void Deliver(Intent intent)
        {
            if (Activity.IsFinishing)
            {
                Launch(intent);
                return;
            }
            if (!paused)
                Do(() => Activity.PerformPause()); // as on Android, an activity is paused before it gets a new intent
            paused = true;
            Do(() => Activity.PerformNewIntent(intent));
            Resume();
        }

        void Deliver(PendingIntent operation)
        {
            if (operation.IsActivity)
            {
                Deliver(operation.Intent);
                return;
            }
            var receiver = operation.Intent.ComponentType;
            if (receiver == null || !typeof(BroadcastReceiver).IsAssignableFrom(receiver))
            {
                Print($"[device] no receiver for {operation.Intent.Action}");
                return;
            }
            Print($"[broadcast] {operation.Intent.Action} to {receiver.Name}");
            Do(() => ((BroadcastReceiver)Activator.CreateInstance(receiver)).OnReceive(Android.App.Application.Context, operation.Intent));
        }

        /// <summary>push KEY=VALUE ...: a message with that data for the app's messaging service; title= and body= make its notification part.</summary>
        void Push(string rest)
        {
            if (pushServiceType == null)
                throw new InvalidOperationException("the app has no FirebaseMessagingService");
            var data = Regex.Matches(rest, @"([^\s=]+)=(?:""([^""]*)""|(\S*))").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Success && m.Groups[2].Length > 0 ? m.Groups[2].Value : m.Groups[3].Value);
            data.TryGetValue("title", out var title);
            data.TryGetValue("body", out var body);
            data.Remove("title");
            data.Remove("body");
            var message = new RemoteMessage(data, title == null && body == null ? null : new RemoteMessage.Notification(title, body));
            Print($"[push] {string.Join(" ", data.Select(d => d.Key + "=" + d.Value))}" + (message.GetNotification() == null ? "" : $" ({title}: {body})"));
            Do(() => ((FirebaseMessagingService)Activator.CreateInstance(pushServiceType)).OnMessageReceived(message));
        }

        /// <summary>Hands on what the app asked of the system since the last look: notifications, permission prompts, started activities, due alarms; shows the alarms set when they change.</summary>
        bool Poll()
        {
            bool any = false;
            foreach (var notification in NotificationManager.FromContext(Android.App.Application.Context).Posted)
                if (shownNotifications.Add(notification))
                {
                    Print($"[notification] #{notification.Id} {notification.Title}: {notification.Text}" + (notification.Number > 0 ? $" (badge {notification.Number})" : ""));
                    any = true;
                }
            while (Activity.PermissionRequests.TryDequeue(out var request))
            {
                var (permissions, code) = request;
                dialogs.Ask($"[permission] {string.Join(", ", permissions.Select(p => p.Split('.').Last()))}? [allow] [deny]", choice =>
                {
                    bool allow = string.Equals(choice, "allow", StringComparison.OrdinalIgnoreCase) || choice == "1";
                    if (!allow && !string.Equals(choice, "deny", StringComparison.OrdinalIgnoreCase) && choice != "2")
                        return false;
                    lock (Context.GrantedPermissions)
                        foreach (var permission in permissions)
                            if (allow)
                                Context.GrantedPermissions.Add(permission);
                    Activity.OnRequestPermissionsResult(code, permissions, permissions.Select(_ => allow ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied).ToArray());
                    return true;
                });
                any = true;
            }
            while (Activity.StartedActivities.TryDequeue(out var started))
            {
                var (intent, code) = started;
                // A chooser shows what it offers: the target's action and the file it shares.
                var shown = intent.Extras?.GetParcelable("android.intent.extra.INTENT") as Intent ?? intent;
                var stream = shown.Extras?.GetParcelable("android.intent.extra.STREAM") as Android.Net.Uri;
                var line = $"[activity] {shown.Action ?? shown.ComponentType?.Name} {shown.DataString ?? stream?.FilePath}".TrimEnd();
                if (code < 0)
                    Print(line + string.Concat(intent.Extras?.KeySet().Where(k => intent.GetStringExtra(k) != null).Select(k => $" {k}={intent.GetStringExtra(k)}") ?? new string[0]));
                else
                    dialogs.Ask(line + " [ok] [ok FILE] [back]", choice =>
                    {
                        // `ok FILE`: the picker gives the file back, the camera writes it where the app asked (its output extra).
                        var answer = Regex.Match(choice, @"^(ok|back)(?:\s+(.+))?$", RegexOptions.IgnoreCase);
                        if (!answer.Success)
                            return false;
                        Intent data = null;
                        if (answer.Groups[2].Success)
                        {
                            var file = System.IO.Path.GetFullPath(answer.Groups[2].Value.Trim());
                            if (intent.Extras?.GetParcelable(Android.Provider.MediaStore.ExtraOutput) is Android.Net.Uri output)
                                System.IO.File.Copy(file, output.FilePath, true);
                            else
                                data = new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(file)));
                        }
                        Activity.PerformActivityResult(code, answer.Groups[1].Value.ToLowerInvariant() == "ok" ? Result.Ok : Result.Canceled, data);
                        return true;
                    });
                any = true;
            }
            foreach (var job in ((Android.Print.PrintManager)Android.App.Application.Context.GetSystemService(Context.PrintService)).Jobs)
                if (job.IsCompleted && shownPrints.Add(job))
                {
                    Print($"[print] {job.Name}: {new System.IO.FileInfo(job.OutputPath).Length} bytes");
                    any = true;
                }
            var alarms = (AlarmManager)Android.App.Application.Context.GetSystemService(Context.AlarmService);
            foreach (var alarm in alarms.TakeDue(Now.ToUnixTimeMilliseconds()))
            {
                Print($"[alarm] {DateTimeOffset.FromUnixTimeMilliseconds(alarm.TriggerAtMillis).ToLocalTime():yyyy-MM-dd HH:mm}");
                Deliver(alarm.Operation);
                any = true;
            }
            var set = alarms.Scheduled;
            var summary = set.Count == 0 ? "none" : $"{set.Count}, next {DateTimeOffset.FromUnixTimeMilliseconds(set.Min(a => a.TriggerAtMillis)).ToLocalTime():yyyy-MM-dd HH:mm}";
            if (summary != alarmsSet)
            {
                Print("[alarms set] " + (alarmsSet = summary));
                any = true;
            }
            return any;
        }

        /// <summary>Waits until the app has settled, then shows the page and returns the lines since mark.</summary>
        string Finish(int mark, TimeSpan quiet)
        {
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed < Settle)
            {
                bool idle = Ui.WaitForIdle(Settle - clock.Elapsed, quiet);
                if (Poll() || !idle)
                    continue;
                if (web.InFlight == 0 && (timers?.Pending ?? 0) == 0)
                    break;
                Thread.Sleep(50);
            }
            screen = Ui.Invoke(() => Screen.Read(Activity == null || Activity.IsFinishing ? null : Application));
            foreach (var line in Page.Split(Environment.NewLine))
                Print(line);
            lock (output)
                return string.Join(Environment.NewLine, output.Skip(mark));
        }
    }

    /// <summary>Counts the web requests under way in this process (through HttpClient's diagnostic events), so that the phone waits for their answers.</summary>
    sealed class WebTraffic : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        int inFlight;

        public WebTraffic() => DiagnosticListener.AllListeners.Subscribe(this);

        public int InFlight => Volatile.Read(ref inFlight);

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                Interlocked.Increment(ref inFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                Interlocked.Decrement(ref inFlight);
        }

        public void OnCompleted() { }

        public void OnError(Exception error) { }
    }

    /// <summary>Xamarin.Forms' platform services, counting the short timers (up to 2 s) that have not fired yet, so that the phone waits for them.</summary>
    sealed class TimerWatch : IPlatformServices
    {
        readonly IPlatformServices inner;
        int pending;

        public TimerWatch(IPlatformServices inner) => this.inner = inner;

        public int Pending => Volatile.Read(ref pending);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            if (interval > TimeSpan.FromSeconds(2))
            {
                inner.StartTimer(interval, callback);
                return;
            }
            int first = 1;
            Interlocked.Increment(ref pending);
            inner.StartTimer(interval, () =>
            {
                if (Interlocked.Exchange(ref first, 0) == 1)
                    Interlocked.Decrement(ref pending);
                return callback();
            });
        }

        public bool IsInvokeRequired => inner.IsInvokeRequired;
        public string RuntimePlatform => inner.RuntimePlatform;
        public OSAppTheme RequestedTheme => inner.RequestedTheme;
        public void BeginInvokeOnMainThread(Action action) => inner.BeginInvokeOnMainThread(action);
        public Ticker CreateTicker() => inner.CreateTicker();
        public Assembly[] GetAssemblies() => inner.GetAssemblies();
        public string GetHash(string input) => inner.GetHash(input);
        public string GetMD5Hash(string input) => inner.GetMD5Hash(input);
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => inner.GetNamedSize(size, targetElementType, useOldSizes);
        public Color GetNamedColor(string name) => inner.GetNamedColor(name);
        public System.Threading.Tasks.Task<System.IO.Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => inner.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => inner.GetUserStoreForApplication();
        public void OpenUriAction(Uri uri) => inner.OpenUriAction(uri);
        public void QuitApplication() => inner.QuitApplication();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => inner.GetNativeSize(view, widthConstraint, heightConstraint);
    }
}
