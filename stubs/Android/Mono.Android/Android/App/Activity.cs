// Stand-in for Android.App.Activity: a plain object the phone stand-in drives through its lifecycle calls.
using System.Collections.Concurrent;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        public Activity()
        {
            if (Package == "app")
                Package = GetType().Assembly.GetName().Name.ToLowerInvariant();
            Window = new Window(this);
        }

        /// <summary>What the app asked the system to open (request code -1 when no result is awaited); the device program takes them and answers through PerformActivityResult.</summary>
        public static ConcurrentQueue<(Intent Intent, int RequestCode)> StartedActivities { get; } = new ConcurrentQueue<(Intent, int)>();

        /// <summary>Permission prompts the app raised; the device program takes them and answers through OnRequestPermissionsResult.</summary>
        public static ConcurrentQueue<(string[] Permissions, int RequestCode)> PermissionRequests { get; } = new ConcurrentQueue<(string[], int)>();

        /// <summary>The intent that started the activity: the launcher's, unless the device program sets another before PerformCreate.</summary>
        public Intent Intent { get; set; } = new Intent("android.intent.action.MAIN");

        public Window Window { get; }

        public int ThemeResId { get; private set; }

        public bool IsDestroyed { get; private set; }

        public bool IsFinishing { get; private set; }

        public virtual View CurrentFocus => null;

        // The lifecycle as the system runs it; the device program calls these.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformResume() => OnResume();

        public void PerformPause() => OnPause();

        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnResume() { }

        protected virtual void OnPause() { }

        protected virtual void OnNewIntent(Intent intent) { }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnBackPressed() => Finish();

        public virtual bool DispatchTouchEvent(MotionEvent ev) => false;

        public virtual void Finish() => IsFinishing = true;

        public virtual void SetTheme(int resid) => ThemeResId = resid;

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        public void RequestPermissions(string[] permissions, int requestCode) => PermissionRequests.Enqueue((permissions, requestCode));

        public virtual void StartActivityForResult(Intent intent, int requestCode) => StartedActivities.Enqueue((intent, requestCode));
    }
}
