// Stand-in for Android.Content.Context: the app's package, files, permissions and system services, one set for the whole process.
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content.PM;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string LayoutInflaterService = "layout_inflater";
        public const string PrintService = "print";

        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
        static readonly ContentResolver resolver = new ContentResolver();
        static string dataDirectory;

        /// <summary>The app's package; named after the first activity's assembly.</summary>
        internal static string Package { get; set; } = "app";

        /// <summary>Where the app's files go on this device; the device program may point it elsewhere before start.</summary>
        public static string DataDirectory
        {
            get => dataDirectory ?? (dataDirectory = Path.Combine(Path.GetTempPath(), "android-device", Package));
            set => dataDirectory = value;
        }

        /// <summary>The permissions the user has granted the app; the device program grants them.</summary>
        public static ISet<string> GrantedPermissions { get; } = new HashSet<string>();

        public virtual Context ApplicationContext => Application.Context;

        public ContentResolver ContentResolver => resolver;

        public virtual string PackageName => Package;

        public virtual Java.IO.File GetExternalFilesDir(string type) =>
            new Java.IO.File(Directory.CreateDirectory(Path.Combine(DataDirectory, "files", type ?? "")).FullName);

        public virtual Permission CheckSelfPermission(string permission)
        {
            lock (GrantedPermissions)
                return GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
        }

        /// <summary>Nothing is started on this device: the intent is kept, with request code -1, for the device program to show.</summary>
        public virtual void StartActivity(Intent intent) => Activity.StartedActivities.Enqueue((intent, -1));

        /// <summary>The same managers for every context, as one process has one system.</summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                    services[name] = service = CreateService(name);
                return service;
            }
        }

        static Java.Lang.Object CreateService(string name)
        {
            switch (name)
            {
                case AlarmService: return new AlarmManager();
                case PrintService: return new Print.PrintManager();
                case LayoutInflaterService: return new Views.LayoutInflater();
                case "notification": return new NotificationManager();
                default: return null;
            }
        }
    }
}
