/*
 * Hosts the Xamarin.Forms app on Android. OnCreate applies the themes, starts the plugins and
 * logging, loads App, and routes a launching intent that has extras; OnNewIntent routes later
 * intents the same way. Notification extras and link URIs are turned into navigation, which is
 * queued while startup prompts are running. Other code starts an image pick, a camera capture or a
 * permission request, then awaits the matching public TaskCompletionSource, which OnActivityResult
 * or OnRequestPermissionsResult completes by request code. Touch tracking, toolbar messages and
 * CurrentFocus work together, and toolbar items are re-added after resume or a reload message.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Plugin.CurrentActivity;
using Plugin.Fingerprint;
using Plugin.Permissions;
using NorveNex;
using NorveNex.Droid.Dependencies;
using NorveNex.Droid.Services;
using NorveNex.Models;
using NorveNex.Models.Logging;
using NorveNex.Models.Logging.Serilog;
using NorveNex.Models.Messaging;
using NorveNex.Models.Utility;
using NorveNex.UI;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.ReusableControls.PatientSelection;
using NorveNex.UI.Utilities;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppLinks;
using Java.Interop;
using AndroidX.Core.Content;
using Android.Graphics;


namespace NorveNex.Droid
{
    /// <summary>
    /// The activity is the portrait launcher and handles screen-size and orientation changes itself
    /// rather than being recreated. Both intent filters accept only the listed path prefixes: one
    /// for http/https on a single host, one for the custom scheme. Matching links arrive as the
    /// intent's data string and are passed on by ProcessIntent.
    /// </summary>
    [Activity(Label = "NorveNex",
            Icon = "@mipmap/ic_launcher",
            RoundIcon = "@mipmap/ic_launcher_round",
            Theme = "@style/SplashTheme",
            MainLauncher = true,
            ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
            ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { Intent.ActionView },
                DataSchemes = new[] { "http", "https" },
                DataHosts = new[] { "app.pharmacy-app.example" },
                DataPathPrefixes = new[] { "/messaging", "/refill", "/refills", "/register", "/registration", "/reminder", "/reminders", "/profile", "/validate" },
                AutoVerify = true,
                Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable })]
    [IntentFilter(new[] { Intent.ActionView },
                DataSchemes = new[] { "norvenex" },
                DataPathPrefixes = new[] { "/messaging", "/refill", "/refills", "/register", "/registration", "/reminder", "/reminders", "/profile", "/validate" },
                AutoVerify = true,
                Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable })]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        // Request codes 1000 to 1004 are distinct so each result can be matched in
        // OnActivityResult or OnRequestPermissionsResult; the caller must start the request with
        // the same code.
        [SuppressMessage("Usage", "CA2211:Non-constant fields should not be visible", Justification = "Required by Xamarin")]
        public static readonly int PickImageId = 1000;

        [SuppressMessage("Usage", "CA2211:Non-constant fields should not be visible", Justification = "Required by Xamarin")]
        public static readonly int TakeImageId = 1001;

        [SuppressMessage("Usage", "CA2211:Non-constant fields should not be visible", Justification = "Required by Xamarin")]
        public static readonly int NotificationSettingsId = 1002;

        [SuppressMessage("Usage", "CA2211:Non-constant fields should not be visible", Justification = "Required by Xamarin")]
        public static readonly int OpenSettingsId = 1003;

        [SuppressMessage("Usage", "CA2211:Non-constant fields should not be visible", Justification = "Required by Xamarin")]
        public static readonly int PermissionRequestId = 1004;

        // Completed in OnActivityResult with an ImageInfo, or null when picking fails or is
        // cancelled. A TaskCompletionSource can be completed only once, so a new one is needed for
        // each pick.
        public TaskCompletionSource<ImageInfo> PickImageTaskCompletionSource { set; get; }

        public TaskCompletionSource<ImageInfo> TakeImageTaskCompletionSource { set; get; }

        // Completed with true or false from the first grant result, or with null when no results
        // come back.
        public TaskCompletionSource<bool?> PermissionRequestTaskCompletionSource { set; get; }

        // Assigned at the start of OnCreate, so it always refers to the most recently created
        // instance.
        public static MainActivity Instance { get; private set; }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // The Permissions plugin is given every result first, so its own pending requests are
            // answered whatever the code.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // we are only using permissions that expect responses, if that changes we may need to add something here to make sure
            // we have the right response set otherwise response will always be false after setting
            if (requestCode == PermissionRequestId || requestCode == NotificationSettingsId)
            {
                // On API 23 a notification-settings request always reports true, whatever
                // grantResults holds.
                if (requestCode == NotificationSettingsId && Android.OS.Build.VERSION.SdkInt == BuildVersionCodes.M)
                {
                    PermissionRequestTaskCompletionSource?.SetResult(true);
                }
                else
                {
                    // Only the first entry counts: [Granted, Denied] gives true, [Denied] gives
                    // false, and a null or empty array leaves null.
                    bool? requestResults = null;
                    if (grantResults != null && grantResults.Any())
                        requestResults = grantResults[0] == Android.Content.PM.Permission.Granted;
                    PermissionRequestTaskCompletionSource?.SetResult(requestResults);
                }
            }
        }

        // Set to true when any toolbar sends "IsToolbar"; nothing in this class resets it.
        [SuppressMessage("Usage", "NC1000:Code maintainability - Symbol is unused", Justification = "Set in OnCreate")]
        private bool _isThisToolbar;
        // Holds the name of the last touch action, for example "Up", or null for a null event.
        [SuppressMessage("Usage", "NC1000:Code maintainability - Symbol is unused", Justification = "Set in DispatchTouchEvent")]
        private string _action;
        // Set by a "NextClick" message and cleared on every Up touch in DispatchTouchEvent.
        private bool _isNextClicked;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Set first so it is available to everything that runs later in this method, including
            // LoadApplication.
            Instance = this;

            // These layout resources must be assigned before base.OnCreate, which reads them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Replaces the SplashTheme named in the Activity attribute before any views are
            // inflated.
            SetTheme(Resource.Style.MainTheme);

            base.OnCreate(savedInstanceState);

            // The lambda looks up the current activity on each call rather than capturing this
            // instance.
            CrossFingerprint.SetCurrentActivityResolver(() => CrossCurrentActivity.Current.Activity);

            CrossCurrentActivity.Current.Init(this, savedInstanceState);

            Forms.Init(this, savedInstanceState);

            //Intialize iOS and Android render (Required to use P42.Utils)
            Forms9Patch.Droid.Settings.Initialize(this);

            // Init FFImageLoading
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);

            Xamarin.FormsMaps.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            AppCenterManager.StartAppCenter();

            // Minimum level is Debug. All events go to debug output, only Information events go to
            // the App Center info sink, Warning and above go to the crash sink with error
            // attachments, and everything is written to the rolling file that LogConfig limits. It
            // is built before LoadApplication, so App code logs through it.
            Log.Logger = new LoggerConfiguration()
                    .MinimumLevel.Debug()
                    .Enrich.FromLogContext()
                    .Enrich.With(new LogEnricher())
                    .WriteTo.Debug(Serilog.Events.LogEventLevel.Verbose, "[{Level}] {Message:l}{NewLine:l}{Exception:l}", null)
                    .WriteTo.Conditional(c => c.Level == Serilog.Events.LogEventLevel.Information, sc => sc.Sink(new AppCenterInfoSink(), Serilog.Events.LogEventLevel.Verbose))
                    .WriteTo.Sink(new AppCenterCrashSink(LogConfig.GetErrorAttachments), Serilog.Events.LogEventLevel.Warning)
                    .WriteTo.File(LogConfig.File,
                                    restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose,
                                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                                    fileSizeLimitBytes: LogConfig.FileSizeLimitBytes,
                                    rollOnFileSizeLimit: LogConfig.RollOnFileSizeLimit,
                                    retainedFileCountLimit: LogConfig.RetainedFileCountList,
                                    rollingInterval: LogConfig.RollingInterval)
                    .CreateLogger();

            System.Console.WriteLine($"LOG FILE: {LogConfig.File}");

            // Runs after logging is set up and before the toolbar reload below, which reads
            // Application.Current.MainPage.
            LoadApplication(new App());

            Firebase.FirebaseApp.InitializeApp(this);

            AndroidAppLinks.Init(this);

            // Only an intent with extras is routed at launch; ProcessIntent also checks for
            // extras, so a link URI is handled only when extras are present.
            if (Intent?.Extras != null)
            {
                ProcessIntent(Intent);
            }

            // Both subscriptions use this activity as subscriber and are registered on each
            // OnCreate.
            MessagingCenter.Subscribe<EVVORIOToolbar>(this, "IsToolbar", (Action<EVVORIOToolbar>)((sender) => _isThisToolbar = true));

            MessagingCenter.Subscribe<EVVORIOButton>(this, "NextClick", (sender) => _isNextClicked = true);

            NotificationsService.RegisterNotificationChannels(this);

            CustomInstanceIDService.SetFirebaseToken();

            // Runs after LoadApplication because it needs MainPage's navigation stack.
            ReloadToolbar();

            // The message carries a bool, and only true triggers a reload.
            MessagingCenter.Subscribe(this, "ReloadToolbar", (Action<object, bool>)((sender, reload) => { if (reload) ReloadToolbar(); }));
        }

        protected override void OnResume()
        {
            // Toolbar items are rebuilt each time the activity returns to the foreground.
            ReloadToolbar();
            base.OnResume();
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            // Event below is called when Back Key pressed in nav bar

            if (item.ItemId == 16908332)
            {
                ButtonUtilities.ClickActionWithDelay(backButton: true);
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // The back-button click action runs before the default back handling.
            ButtonUtilities.ClickActionWithDelay(backButton: true);
            base.OnBackPressed();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            ProcessIntent(intent);
        }

        // Keys are checked in order: AppFeature, messageID, SinglePatient set to false,
        // ReminderIDs, and only the first match is handled. The data URI is handled afterwards in
        // every case. Being async void, it gives callers nothing to await.
        private async void ProcessIntent(Intent intent)
        {
            if (intent != null && intent.Extras != null && intent.Extras.KeySet() != null)
            {
                if (intent.Extras.KeySet()?.Contains("AppFeature") ?? false)
                {
                    // While startup prompts run, the navigation is queued in
                    // ActionsToPerformPostStartup instead of running now; the closure keeps the
                    // intent and reads AppFeature when it runs.
                    if (LoginUtilities.StartupPromptsInProgress)
                    {
                        LoginUtilities.ActionsToPerformPostStartup.Add(async () => { await NewMessageNotification.HandleNavigationActionForLorririaNotifications(intent.Extras.GetString("AppFeature")); });
                    }
                    else
                    {
                        await NewMessageNotification.HandleNavigationActionForLorririaNotifications(intent.Extras.GetString("AppFeature"));
                    }
                }
                else if (intent.Extras.KeySet()?.Contains("messageID") ?? false)
                {
                    string messageId = intent.Extras.GetString("messageID");
                    NewMessageNotification.HandleTappedNewMessageNotification(messageId);
                }
                else if ((intent.Extras.KeySet()?.Contains("SinglePatient") ?? false) && !intent.Extras.GetBoolean("SinglePatient"))
                {
                    // Choosing a patient pushes a MessagingScreen for that person ID and location.
                    MessagingPatientSelectionPage messagePage = MessagingPatientSelectionPage.GetMessagingPatientSelectionPage(new MessagingPatientSelectionPage() { ShowPrimaryPatient = true, ShowMessagePreview = true, ShowInstructions = true },
                    async (pioneerPersonID, locationDEI) => await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new MessagingScreen(pioneerPersonID, locationDEI)));
                    if (LoginUtilities.StartupPromptsInProgress)
                    {
                        LoginUtilities.ActionsToPerformPostStartup.Add(async () => { await NewMessageNotification.HandleNavigationStack(messagePage); });
                    }
                    else
                    {
                        await NewMessageNotification.HandleNavigationStack(messagePage);
                    }
                }
                else if (intent.Extras.KeySet()?.Contains("ReminderIDs") ?? false)
                {
                    // A tapped reminder notification (ReminderReceiver).
                    App.LocalNotificationOpenedApp(intent.GetStringArrayExtra("ReminderIDs")?.ToList(), intent.GetStringExtra("SnoozeID"));
                }

                Xamarin.Forms.Application thisApp = Xamarin.Forms.Application.Current;
                // Runs only when the current application is App and the intent carries data, such
                // as a matched link.
                if (thisApp is App app && intent.DataString != null)
                {
                    app.HandleURI(new Uri(intent.DataString));
                }
            }
        }

        [SuppressMessage("Usage", "NC1000:Code maintainability - Symbol is unused", Justification = "Called when page loads and back is clicked")]
        private void ReloadToolbar()
        {
            // The toolbar is looked up again and reattached as the support action bar each time.
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            // Uses the top page of MainPage's stack; when the stack is empty nothing is fixed.
            Page lastPage = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
            if (lastPage != null)
                FixToolBarItemsNotAppearingOnAndroid(lastPage);
        }

        // After a 100 ms delay off the UI thread, copies the page's toolbar items, then clears and
        // re-adds the same items on the main thread so the toolbar redraws them. The copy is
        // needed because clearing the live collection would lose the items.
        private static void FixToolBarItemsNotAppearingOnAndroid(Page page)
        {
            Task.Run(async () =>
            {
                await Task.Delay(100);
                List<ToolbarItem> items = page.ToolbarItems.ToList();
                Device.BeginInvokeOnMainThread(() =>
                {
                    page.ToolbarItems.Clear();
                    foreach (ToolbarItem item in items)
                    {
                        page.ToolbarItems.Add(item);
                    }
                });
            });
        }

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            // Records the action before dispatch so CurrentFocus can see it while the event is
            // handled.
            _action = ev?.Action.ToString();

            // Every finger lift clears the Next flag and broadcasts "MessagePanReleased" before
            // base dispatch, so a "NextClick" sent during this Up dispatch sets the flag again
            // until the next lift.
            if (_action == "Up")
            {
                _isNextClicked = false;
                MessagingCenter.Send<object>(this, "MessagePanReleased");
            }

            bool result = base.DispatchTouchEvent(ev);
            return result;
        }

        [SuppressMessage("Usage", "NC1000:Code maintainability - Symbol is unused", Justification = "Seems to suppress keyboard if needed, even though not accessed here")]
        public override Android.Views.View CurrentFocus
        {
            get
            {
                // Null is returned only when a toolbar has registered, Next was clicked since the
                // last lift, and the last action was Up; otherwise the base focus is returned.
                if (_isThisToolbar && _isNextClicked && _action == "Up")
                {
                    return null;
                }
                else
                    return base.CurrentFocus;
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            // The base call runs first, then the request code picks which pending source to
            // complete.
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == PickImageId)
            {
                // A pick succeeds only when the result is Ok and a content Uri came back; the
                // stream is opened from that Uri and paired with its resolved file path.
                if ((resultCode == Android.App.Result.Ok) && (data != null) && (data.Data != null))
                {
                    Stream stream = ContentResolver?.OpenInputStream(data.Data);
                    PickImageTaskCompletionSource?.SetResult(new ImageInfo(stream, GetPathToImage(data.Data)));
                }
                else
                {
                    PickImageTaskCompletionSource?.SetResult(null);
                }
            }

            if (requestCode == TakeImageId)
            {
                // A capture succeeds when the result is Ok and the camera wrote
                // PhotoGrabber.TempPic; the stream and path both come from that file.
                if ((resultCode == Android.App.Result.Ok) && (PhotoGrabber.TempPic.Exists()) && (Android.Net.Uri.FromFile(PhotoGrabber.TempPic) != null))
                {
                    Stream stream = ContentResolver?.OpenInputStream(Android.Net.Uri.FromFile(PhotoGrabber.TempPic));
                    TakeImageTaskCompletionSource?.SetResult(new ImageInfo(stream, PhotoGrabber.TempPic.AbsolutePath));
                }
                else
                {
                    TakeImageTaskCompletionSource?.SetResult(null);
                }
            }
        }

        // Uses two queries. The first reads column 0 of the picked Uri's first row and keeps the
        // text after the last colon as a media ID, so "image:42" gives "42" and a value with no
        // colon is kept whole. The second looks up that _id among external images and returns its
        // Data column. The result is "" when the first cursor or value is null, and null when the
        // external Uri is null, the second cursor is null, or anything throws.
        private string GetPathToImage(Android.Net.Uri uri)
        {
            try
            {
                string documentId;
                using (Android.Database.ICursor cursor = ContentResolver?.Query(uri, null, null, null, null))
                {
                    if (cursor == null) return "";

                    cursor.MoveToFirst();
                    string id_document = cursor.GetString(0);
                    if (id_document == null) return "";

                    documentId = id_document.Substring(id_document.LastIndexOf(":", StringComparison.Ordinal) + 1);
                }

                string selection = "_id =? ";

                if (Android.Provider.MediaStore.Images.Media.ExternalContentUri != null)
                {
                    using (Android.Database.ICursor cursor = ContentResolver.Query(
                        Android.Provider.MediaStore.Images.Media.ExternalContentUri, null, selection, new[] { documentId }, null))
                    {
                        if (cursor == null) return null;
                        int columnIndex = cursor.GetColumnIndexOrThrow(Android.Provider.MediaStore.Images.ImageColumns.Data);
                        cursor.MoveToFirst();
                        return cursor.GetString(columnIndex);
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

    }
}
