// Stand-in for Google's Android libraries (Firebase, Play services Tasks and Maps, Play Core review): called members only, plain; tasks complete at once.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Views;

namespace Firebase
{
    public sealed class FirebaseApp : Java.Lang.Object
    {
        FirebaseApp() { }

        public static FirebaseApp Instance { get; private set; }

        public static FirebaseApp InitializeApp(Context context) => Instance ?? (Instance = new FirebaseApp());
    }
}

namespace Firebase.Messaging
{
    /// <summary>The device program creates the app's service and hands it pushes and new tokens.</summary>
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }

        public virtual void OnNewToken(string token) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        public RemoteMessage(IDictionary<string, string> data, Notification notification = null)
        {
            Data = data ?? new Dictionary<string, string>();
            this.notification = notification;
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            public Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }
            public string Body { get; }
        }
    }

    /// <summary>The device's registration token: made once, kept for the process.</summary>
    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        FirebaseMessaging() { }

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>
        /// This stub's token is a random GUID made once per process. Firebase gets its token from
        /// its servers, and that token can change, in which case OnNewToken is called.
        /// </summary>
        public string Token { get; } = Guid.NewGuid().ToString("N");

        public Android.Gms.Tasks.Task GetToken() => new Android.Gms.Tasks.Task(new Java.Lang.String(Token));
    }
}

namespace Android.Gms.Tasks
{
    public class Task : Java.Lang.Object
    {
        internal Task(Java.Lang.Object result) => Result = result;

        public Java.Lang.Object Result { get; }

        public bool IsSuccessful => true;
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Tasks.Task task) => System.Threading.Tasks.Task.FromResult(task.Result).GetAwaiter();
    }
}

namespace Android.Gms.Maps
{
    using Model;

    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    /// <summary>Keeps its markers and info window adapter; draws nothing.</summary>
    public sealed class GoogleMap : Java.Lang.Object
    {
        readonly List<Marker> markers = new List<Marker>();

        internal GoogleMap() { }

        public IReadOnlyList<Marker> Markers => markers;

        public IInfoWindowAdapter InfoWindowAdapter { get; private set; }

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => InfoWindowAdapter = adapter;

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(options);
            markers.Add(marker);
            return marker;
        }

        public interface IInfoWindowAdapter
        {
            View GetInfoContents(Marker marker);
            View GetInfoWindow(Marker marker);
        }
    }

    /// <summary>Its map is ready on the UI thread after it is asked for, as on Android.</summary>
    public class MapView : ViewGroup
    {
        readonly GoogleMap map = new GoogleMap();

        public MapView(Context context) : base(context) { }

        public void GetMapAsync(IOnMapReadyCallback callback) => Android.OS.Looper.MainLooper.Post(() => callback.OnMapReady(map));
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            Position = position;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetSnippet(string snippet)
        {
            Snippet = snippet;
            return this;
        }
    }

    public sealed class Marker : Java.Lang.Object
    {
        internal Marker(MarkerOptions options)
        {
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
        }

        public LatLng Position { get; }
        public string Title { get; set; }
        public string Snippet { get; set; }
        public bool IsInfoWindowShown { get; private set; }

        /// <summary>
        /// This stub only sets the flag. Google Maps also asks the info window adapter for a view
        /// and closes any info window already open on another marker.
        /// </summary>
        public void ShowInfoWindow() => IsInfoWindowShown = true;
    }
}

namespace Com.Google.Android.Play.Core.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    /// <summary>Complete when made; listeners hear of it on the UI thread.</summary>
    public class Task : Java.Lang.Object
    {
        readonly Java.Lang.Object result;

        internal Task(Java.Lang.Object result) => this.result = result;

        public bool IsSuccessful => true;

        /// <summary>
        /// This stub ignores the exception type. In Play Core it names the exception to rethrow
        /// when the task failed, and this stub's tasks never fail.
        /// </summary>
        public Java.Lang.Object GetResult(Java.Lang.Class exceptionType) => result;

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            global::Android.OS.Looper.MainLooper.Post(() => listener.OnComplete(this));
            return this;
        }
    }
}

namespace Com.Google.Android.Play.Core.Review
{
    using Tasks;

    public sealed class ReviewInfo : Java.Lang.Object
    {
        internal ReviewInfo() { }
    }

    public interface IReviewManager
    {
        Task RequestReviewFlow();
        Task LaunchReviewFlow(Activity activity, ReviewInfo reviewInfo);
    }

    public static class ReviewManagerFactory
    {
        public static IReviewManager Create(Context context) => new ReviewManager();

        /// <summary>The store's review prompt, which this device does not have: the flow completes without showing anything.</summary>
        sealed class ReviewManager : IReviewManager
        {
            public Task RequestReviewFlow() => new Task(new ReviewInfo());

            public Task LaunchReviewFlow(Activity activity, ReviewInfo reviewInfo) => new Task(null);
        }
    }
}
