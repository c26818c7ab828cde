// Stand-in for Xamarin.Essentials: the app, the phone it runs on and the Android activity, as the device stand-in presents them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Android.App.Activity CurrentActivity { get; private set; }

        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            CurrentActivity = activity;
            AppInfo.Package = activity.GetType().Assembly;
        }
    }

    /// <summary>Android starts it with the sign-in redirect; here the device program answers through DeviceScreen.Authenticate.</summary>
    public class WebAuthenticatorCallbackActivity : Android.App.Activity
    {
    }

    /// <summary>The app package is the assembly of the activity given to Platform.Init (else the entry assembly).</summary>
    public static class AppInfo
    {
        internal static Assembly Package;

        static Assembly App => Package ?? Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

        public static string Name => App.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? PackageName;

        public static string PackageName => App.GetName().Name;

        public static string VersionString => App.GetName().Version.ToString(3);

        public static string BuildString => Math.Max(App.GetName().Version.Revision, 0).ToString();
    }

    public enum DevicePlatform
    {
        Unknown,
        Android,
        iOS
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string Manufacturer => "Google";

        public static string Model => "Pixel 5";

        public static string Name => "Pixel 5";

        public static string VersionString => "13";
    }

    public readonly struct DisplayInfo
    {
        internal DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        /// <summary>In pixels.</summary>
        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>A 1080 x 2340 portrait phone screen at 440 dpi.</summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 2.75);
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Internet
    }

    public enum ConnectionProfile
    {
        Unknown,
        WiFi
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public NetworkAccess NetworkAccess { get; }
    }

    /// <summary>The phone stays on Wi-Fi with internet, so the change event never fires.</summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add { }
            remove { }
        }
    }
}
