// Stand-in for Microsoft.AppCenter (with .Analytics and .Crashes): what the app reports goes to its Serilog log (Debug level, which the app's App Center sinks don't take) and to the console's error stream.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static Guid? installId;
        static bool crashesStarted;

        /// <summary>Starts the given services; with Crashes, an unhandled exception is reported as a crash.</summary>
        public static void Start(string appSecret, params Type[] services)
        {
            installId = installId ?? Guid.NewGuid();
            Report("start " + string.Join(", ", services.Select(service => service.Name)));
            if (services.Contains(typeof(Crashes.Crashes)) && !crashesStarted)
            {
                crashesStarted = true;
                AppDomain.CurrentDomain.UnhandledException += (sender, e) => Crashes.Crashes.TrackCrash(e.ExceptionObject as Exception);
            }
        }

        public static void SetUserId(string userId)
        {
            Report("user id " + userId);
        }

        /// <summary>The id of this install, made at the first Start of this run; null before it.</summary>
        public static Task<Guid?> GetInstallIdAsync()
        {
            return Task.FromResult(installId);
        }

        internal static void Report(string text)
        {
            Log.Debug("App Center: {Report:l}", text);
            Console.Error.WriteLine("[App Center] " + text);
        }

        internal static string Describe<T>(IEnumerable<T> values)
        {
            return values == null || !values.Any() ? "" : " {" + string.Join(", ", values) + "}";
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AppCenter.Report("event " + name + AppCenter.Describe(properties?.Select(p => p.Key + "=" + p.Value)));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
        string fileName;
        string contentType;
        byte[] data;

        public static ErrorAttachmentLog AttachmentWithBinary(byte[] data, string fileName, string contentType)
        {
            return new ErrorAttachmentLog { data = data, fileName = fileName, contentType = contentType };
        }

        public override string ToString()
        {
            return $"{fileName} ({contentType}, {data?.Length ?? 0} bytes)";
        }
    }

    public static class Crashes
    {
        /// <summary>Called with a crash's exception for the files to send with its report.</summary>
        public static Func<Exception, IEnumerable<ErrorAttachmentLog>> GetErrorAttachments { get; set; }

        /// <summary>This device sends no memory warnings.</summary>
        public static Task<bool> HasReceivedMemoryWarningInLastSessionAsync()
        {
            return Task.FromResult(false);
        }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            Report("error", exception, properties, attachments);
        }

        internal static void TrackCrash(Exception exception)
        {
            Report("crash", exception, null, GetErrorAttachments?.Invoke(exception));
        }

        static void Report(string kind, Exception exception, IDictionary<string, string> properties, IEnumerable<ErrorAttachmentLog> attachments)
        {
            AppCenter.Report(kind + " " + (exception == null ? "(no exception)" : exception.GetType().Name + ": " + exception.Message)
                + AppCenter.Describe(properties?.Select(p => p.Key + "=" + p.Value))
                + AppCenter.Describe(attachments));
        }
    }
}
