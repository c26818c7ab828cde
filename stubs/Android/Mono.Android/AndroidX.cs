// Stand-in for AndroidX (AppCompat, Core): called members only, plain.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
        /// <summary>
        /// In this stub the support action bar is the toolbar passed in, whereas AppCompat's
        /// SupportActionBar is an ActionBar that wraps that toolbar.
        /// </summary>
        public Widget.Toolbar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Widget.Toolbar toolbar) => SupportActionBar = toolbar;
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public Drawable NavigationIcon { get; set; }

        /// <summary>No toolbar items are inflated here: the menu is empty.</summary>
        public IMenu Menu { get; } = new EmptyMenu();

        sealed class EmptyMenu : Java.Lang.Object, IMenu
        {
            public int Size() => 0;

            public IMenuItem GetItem(int index) => throw new System.ArgumentOutOfRangeException(nameof(index));
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>No resources are drawn here: a plain drawable stands for each.</summary>
        public static Drawable GetDrawable(Context context, int id) => new Drawable();

        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// This stub builds the URI without checking the file against the provider's configured
        /// paths; FileProvider throws IllegalArgumentException for a file outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) => Android.Net.Uri.ForFile(authority, file);
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public const int PriorityHigh = 1;

        /// <summary>Builds a notification to post with NotificationManager.Notify.</summary>
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId) => notification.ChannelId = channelId;

            public Builder SetContentTitle(string title) => Set(() => notification.Title = title);

            public Builder SetContentText(string text) => Set(() => notification.Text = text);

            public Builder SetContentIntent(PendingIntent intent) => Set(() => notification.ContentIntent = intent);

            public Builder SetAutoCancel(bool autoCancel) => Set(() => notification.AutoCancel = autoCancel);

            /// <summary>
            /// This stub ignores the icon. Android rejects a posted notification that has no valid
            /// small icon.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetNumber(int number) => Set(() => notification.Number = number);

            public Builder SetPriority(int priority) => this;

            Builder Set(System.Action set)
            {
                set();
                return this;
            }

            public Notification Build() => notification;
        }
    }
}
