// Stand-in for the Android platform (Mono.Android): Android.App, .Content, .OS, .Runtime, .Net, .Database, .Provider, .Media, .Util; called members only, plain.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android
{
    /// <summary>The Android framework's own resource ids that the app names.</summary>
    public static class Resource
    {
        public static class Drawable
        {
            public const int IcDialogEmail = 0x0108008f;
            public const int IcPopupReminder = 0x010800c3;
        }
    }

    public sealed class Manifest
    {
        Manifest() { }

        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadContacts = "android.permission.READ_CONTACTS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string ReadMediaImages = "android.permission.READ_MEDIA_IMAGES";
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string[] DataSchemes { get; set; }
        public string[] DataHosts { get; set; }
        public string DataPathPrefix { get; set; }
        public string[] DataPathPrefixes { get; set; }
        public bool AutoVerify { get; set; }
    }

    public class Application : Context
    {
        static readonly Lazy<Application> context = new Lazy<Application>(() => new Application());

        public static Context Context => context.Value;
    }

    public class Service : Context
    {
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    /// <summary>A dialog is shown only in Showing, where the device program finds it.</summary>
    public class Dialog : Java.Lang.Object
    {
        static readonly List<Dialog> showing = new List<Dialog>();

        public Dialog(Context context)
        {
            Context = context;
            Window = new Window(context);
        }

        public static IReadOnlyList<Dialog> Showing { get { lock (showing) return showing.ToArray(); } }

        public Context Context { get; }

        public Window Window { get; }

        public bool IsShowing => Window.DecorView.IsAttachedToWindow;

        public bool Cancelable { get; private set; } = true;

        public bool CanceledOnTouchOutside { get; private set; } = true;

        public void SetCancelable(bool flag) => Cancelable = flag;

        public void SetCanceledOnTouchOutside(bool cancel) => CanceledOnTouchOutside = cancel;

        /// <summary>
        /// The feature id is ignored and the call always gives true in this stub, while Android
        /// reports whether the feature is supported and throws once content has been added.
        /// </summary>
        public bool RequestWindowFeature(int featureId) => true;

        public virtual void Show()
        {
            Window.DecorView.IsAttachedToWindow = true;
            lock (showing)
                if (!showing.Contains(this))
                    showing.Add(this);
        }

        public virtual void Dismiss()
        {
            Window.DecorView.IsAttachedToWindow = false;
            lock (showing)
                showing.Remove(this);
        }
    }

    public class AlertDialog : Dialog
    {
        readonly Dictionary<int, Widget.Button> buttons = new Dictionary<int, Widget.Button>();

        protected AlertDialog(Context context) : base(context) { }

        /// <summary>The content given to the builder.</summary>
        public View ContentView { get; private set; }

        /// <summary>A button clicked dismisses the dialog, then runs its handler, as on Android.</summary>
        public Widget.Button GetButton(int whichButton) => buttons.TryGetValue(whichButton, out var button) ? button : null;

        internal void SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var button = new Widget.Button(Context) { Text = text };
            button.Click += (s, e) =>
            {
                Dismiss();
                handler?.Invoke(this, new DialogClickEventArgs((int)which));
            };
            buttons[(int)which] = button;
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly List<(DialogButtonType Which, string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new List<(DialogButtonType, string, EventHandler<DialogClickEventArgs>)>();
            View view;

            public Builder(Context context) => this.context = context;

            public Builder SetView(View view)
            {
                this.view = view;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(DialogButtonType.Positive, text, handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(DialogButtonType.Negative, text, handler);

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(DialogButtonType.Neutral, text, handler);

            Builder AddButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons.Add((which, text, handler));
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context) { ContentView = view };
                // The buttons exist as soon as Create returns, so GetButton finds them before
                // Show. On Android, GetButton gives null until the dialog has been fully created,
                // for example by Show.
                foreach (var (which, text, handler) in buttons)
                    dialog.SetButton(which, text, handler);
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }

    /// <summary>Its OK button reports the picker's date through DateSet, as on Android.</summary>
    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context) : base(context)
        {
            DatePicker = new Widget.DatePicker(context);
            SetButton(DialogButtonType.Positive, "OK", (s, e) =>
                DateSet?.Invoke(this, new DateSetEventArgs(DatePicker.DateTime.Year, DatePicker.DateTime.Month - 1, DatePicker.DateTime.Day)));
        }

        public Widget.DatePicker DatePicker { get; }

        public event EventHandler<DateSetEventArgs> DateSet;

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int month, int dayOfMonth)
            {
                Year = year;
                Month = month;
                DayOfMonth = dayOfMonth;
            }

            public int Year { get; }

            /// <summary>From 0 (January), as on Android.</summary>
            public int Month { get; }

            public int DayOfMonth { get; }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x04000000,
        UpdateCurrent = 0x08000000,
    }

    /// <summary>One per kind, request code and intent (extras aside), as on Android, so a later match finds and cancels the same one.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        static readonly List<PendingIntent> all = new List<PendingIntent>();

        PendingIntent(bool isBroadcast, int requestCode, Intent intent)
        {
            IsBroadcast = isBroadcast;
            RequestCode = requestCode;
            Intent = intent;
        }

        /// <summary>The intent to deliver: to a broadcast receiver, or to the activity.</summary>
        public Intent Intent { get; private set; }

        public int RequestCode { get; }

        public bool IsBroadcast { get; }

        public bool IsActivity => !IsBroadcast;

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(true, requestCode, intent, flags);

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(false, requestCode, intent, flags);

        /// <summary>
        /// The flags are only read for UpdateCurrent. The stub never checks that a mutability flag
        /// is given, which Android requires of apps targeting Android 12 and later and enforces by
        /// throwing.
        /// </summary>
        static PendingIntent Get(bool isBroadcast, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (all)
            {
                var match = all.Find(p => p.IsBroadcast == isBroadcast && p.RequestCode == requestCode && p.Intent.FilterEquals(intent));
                if (match == null)
                    all.Add(match = new PendingIntent(isBroadcast, requestCode, intent));
                else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                    match.Intent = intent;
                return match;
            }
        }
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
    }

    /// <summary>An alarm as the alarm manager keeps it until it is due.</summary>
    public sealed class ScheduledAlarm
    {
        internal ScheduledAlarm(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Type = type;
            TriggerAtMillis = triggerAtMillis;
            Operation = operation;
        }

        public AlarmType Type { get; }

        /// <summary>Unix time in milliseconds (Rtc types).</summary>
        public long TriggerAtMillis { get; }

        public PendingIntent Operation { get; }
    }

    /// <summary>Keeps the alarms the app sets; the device program reads Scheduled and takes the due ones to deliver.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        readonly List<ScheduledAlarm> scheduled = new List<ScheduledAlarm>();

        internal AlarmManager() { }

        public IReadOnlyList<ScheduledAlarm> Scheduled { get { lock (scheduled) return scheduled.ToArray(); } }

        /// <summary>
        /// Always true in this stub. On Android 12 and later, the answer depends on whether the
        /// exact-alarm permission is held, so the settings path the app takes on false never runs
        /// here.
        /// </summary>
        public bool CanScheduleExactAlarms() => true;

        /// <summary>An alarm with the same pending intent replaces the earlier one, as on Android.</summary>
        public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            lock (scheduled)
            {
                scheduled.RemoveAll(a => a.Operation == operation);
                scheduled.Add(new ScheduledAlarm(type, triggerAtMillis, operation));
            }
        }

        public void Cancel(PendingIntent operation)
        {
            lock (scheduled)
                scheduled.RemoveAll(a => a.Operation == operation);
        }

        /// <summary>Removes and returns the alarms due at the given Unix time in milliseconds, earliest first.</summary>
        public IReadOnlyList<ScheduledAlarm> TakeDue(long nowMillis)
        {
            lock (scheduled)
            {
                var due = scheduled.Where(a => a.TriggerAtMillis <= nowMillis).OrderBy(a => a.TriggerAtMillis).ToArray();
                scheduled.RemoveAll(due.Contains);
                return due;
            }
        }
    }

    public enum NotificationImportance
    {
        Low = 2,
        Default = 3,
        High = 4,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        bool showBadge = true;

        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public Net.Uri Sound { get; private set; }

        /// <summary>
        /// The audio attributes are dropped in this stub, unlike Android, where the channel keeps
        /// them with the sound.
        /// </summary>
        public void SetSound(Net.Uri sound, Media.AudioAttributes audioAttributes) => Sound = sound;

        public void SetShowBadge(bool showBadge) => this.showBadge = showBadge;

        public bool CanShowBadge() => showBadge;
    }

    /// <summary>A notification as it is posted; built with AndroidX.Core.App.NotificationCompat.Builder.</summary>
    public class Notification : Java.Lang.Object
    {
        internal Notification() { }

        /// <summary>The id it was last posted under.</summary>
        public int Id { get; internal set; }
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public int Number { get; internal set; }
    }

    /// <summary>Keeps the channels and the posted notifications; the device program reads Posted.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly List<NotificationChannel> channels = new List<NotificationChannel>();
        readonly List<Notification> posted = new List<Notification>();

        internal NotificationManager() { }

        public static NotificationManager FromContext(Context context) => (NotificationManager)context.GetSystemService("notification");

        public IList<NotificationChannel> NotificationChannels { get { lock (channels) return channels.ToArray(); } }

        public IReadOnlyList<Notification> Posted { get { lock (posted) return posted.ToArray(); } }

        /// <summary>On Android 13 and later notifications show once the user has allowed them.</summary>
        public bool AreNotificationsEnabled() =>
            Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu || Application.Context.CheckSelfPermission(Manifest.Permission.PostNotifications) == Permission.Granted;

        public void CreateNotificationChannels(IList<NotificationChannel> channels)
        {
            lock (this.channels)
                foreach (var channel in channels)
                {
                    // A channel with the same id is replaced outright in this stub. Android keeps
                    // an existing channel's importance and sound, and updates only fields such as
                    // its name and description.
                    this.channels.RemoveAll(c => c.Id == channel.Id);
                    this.channels.Add(channel);
                }
        }

        public void Notify(int id, Notification notification)
        {
            lock (posted)
            {
                posted.RemoveAll(n => n.Id == id);
                notification.Id = id;
                posted.Add(notification);
            }
        }

        public void Cancel(int id)
        {
            lock (posted)
                posted.RemoveAll(n => n.Id == id);
        }
    }
}

namespace Android.Content
{
    /// <summary>What to do, on what, by whom: kept as given; extras in a bundle.</summary>
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        readonly Bundle extras = new Bundle();

        public Intent() { }

        public Intent(string action) => Action = action;

        public Intent(string action, Net.Uri uri) : this(action) => Data = uri;

        public Intent(Context packageContext, System.Type type) => ComponentType = type;

        public string Action { get; private set; }

        /// <summary>The class the intent is addressed to (an activity, a receiver), if any.</summary>
        public System.Type ComponentType { get; }

        public ICollection<string> Categories { get; } = new HashSet<string>();

        public ActivityFlags Flags { get; private set; }

        public string Type { get; private set; }

        public Net.Uri Data { get; private set; }

        public string DataString => Data?.ToString();

        public Bundle Extras => extras.KeySet().Count == 0 ? null : extras;

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent("android.intent.action.CHOOSER").PutExtra("android.intent.extra.INTENT", target).PutExtra("android.intent.extra.TITLE", title);

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetData(Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(() => extras.PutString(name, value));

        public Intent PutExtra(string name, string[] value) => Put(() => extras.PutStringArray(name, value));

        public Intent PutExtra(string name, int value) => Put(() => extras.PutInt(name, value));

        public Intent PutExtra(string name, bool value) => Put(() => extras.PutBoolean(name, value));

        public Intent PutExtra(string name, IParcelable value) => Put(() => extras.PutParcelable(name, value));

        Intent Put(Action put)
        {
            put();
            return this;
        }

        public string GetStringExtra(string name) => extras.GetString(name);

        public string[] GetStringArrayExtra(string name) => extras.GetStringArray(name);

        public int GetIntExtra(string name, int defaultValue) => extras.GetInt(name, defaultValue);

        /// <summary>Same action, data, type, class and categories; extras do not count.</summary>
        public bool FilterEquals(Intent other) =>
            other != null && Action == other.Action && DataString == other.DataString && Type == other.Type
            && ComponentType == other.ComponentType && Categories.Count == other.Categories.Count && Categories.All(other.Categories.Contains);
    }

    /// <summary>A receiver of broadcasts: the device program creates the intent's class and calls OnReceive, as Android does.</summary>
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    /// <summary>Files are read by file URI, or by a FileProvider URI over the file's path; there is no media store to query.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal ContentResolver() { }

        public Stream OpenInputStream(Net.Uri uri) => File.OpenRead(uri.FilePath ?? throw new FileNotFoundException(uri.ToString()));

        /// <summary>
        /// Every argument is ignored and the result is always null in this stub, while Android
        /// returns a cursor from the content provider.
        /// </summary>
        public Database.ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x00000001,
        ExcludeFromRecents = 0x00800000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000,
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = (DialogButtonType)which;

        public DialogButtonType Which { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x0080,
        ScreenSize = 0x0400,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public enum BuildVersionCodes
    {
        M = 23,
        O = 26,
        S = 31,
        Tiramisu = 33,
        UpsideDownCake = 34,
    }

    public sealed class Build
    {
        Build() { }

        public static class VERSION
        {
            /// <summary>This device runs Android 14.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }

    public static class Environment
    {
        public static string DirectoryPictures => "Pictures";
    }

    public sealed class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }

        public void Cancel() => IsCanceled = true;
    }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor(Java.IO.FileDescriptor fileDescriptor) => FileDescriptor = fileDescriptor;

        public Java.IO.FileDescriptor FileDescriptor { get; }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) => FullName = fullName;

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>The ids are final at compile time here; there is no library id to update.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, IParcelable
    {
        const string FileProviderRoot = "/root";
        readonly string text;

        Uri(string text) => this.text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        /// <summary>A content URI over a file's path, as a FileProvider with a root path gives out.</summary>
        internal static Uri ForFile(string authority, Java.IO.File file) => new Uri("content://" + authority + FileProviderRoot + new System.Uri(file.AbsolutePath).AbsolutePath);

        public string Scheme => System.Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri.Scheme : null;

        /// <summary>The file a file or FileProvider URI stands for.</summary>
        public string FilePath
        {
            get
            {
                if (!System.Uri.TryCreate(text, UriKind.Absolute, out var uri))
                    return null;
                if (uri.IsFile)
                    return uri.LocalPath;
                var path = System.Uri.UnescapeDataString(uri.AbsolutePath);
                return uri.Scheme == "content" && path.StartsWith(FileProviderRoot + "/") ? path.Substring(FileProviderRoot.Length) : null;
            }
        }

        public override string ToString() => text;
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToFirst();
        string GetString(int columnIndex);
        int GetColumnIndexOrThrow(string columnName);
    }
}

namespace Android.Provider
{
    public sealed class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        MediaStore() { }

        public sealed class Images
        {
            Images() { }

            public static class Media
            {
                public static Net.Uri ExternalContentUri { get; } = Net.Uri.Parse("content://media/external/images/media");
            }

            public static class ImageColumns
            {
                public const string Data = "_data";
            }
        }
    }

    public sealed class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionRequestScheduleExactAlarm = "android.settings.REQUEST_SCHEDULE_EXACT_ALARM";

        Settings() { }
    }
}

namespace Android.Media
{
    public class AudioAttributes : Java.Lang.Object
    {
        AudioAttributes() { }
    }
}

namespace Android.Util
{
    /// <summary>Only imported by the head; nothing of it is called.</summary>
    public sealed class DisplayMetrics : Java.Lang.Object
    {
        DisplayMetrics() { }
    }
}
