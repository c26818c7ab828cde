// Registers the platform services the head implements, so that the shared code's DependencyService.Get finds them.
using NorveNex.Droid;
using NorveNex.Droid.Dependencies;
using NorveNex.Droid.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(AppRatingService))]
[assembly: Dependency(typeof(BioAuthManager))]
[assembly: Dependency(typeof(ContactsService))]
[assembly: Dependency(typeof(CustomAlert))]
[assembly: Dependency(typeof(DeviceUtilities))]
[assembly: Dependency(typeof(IPAddressManager))]
[assembly: Dependency(typeof(LegacyAndroidAccount))]
[assembly: Dependency(typeof(LoadingScreen))]
[assembly: Dependency(typeof(Localize))]
[assembly: Dependency(typeof(LocalNotificationService))]
[assembly: Dependency(typeof(NotificationBadgeManager))]
[assembly: Dependency(typeof(NotificationsService))]
[assembly: Dependency(typeof(Onboarding))]
[assembly: Dependency(typeof(Permissions))]
[assembly: Dependency(typeof(PhotoGrabber))]
[assembly: Dependency(typeof(PrintService))]
[assembly: Dependency(typeof(SecureFlag))]
[assembly: Dependency(typeof(Share))]
[assembly: Dependency(typeof(ThemeChanger))]
[assembly: Dependency(typeof(WebViewNavigation))]
[assembly: Dependency(typeof(NorveNex.Models.Logging.Serilog.PiiLogSanitizer))]
