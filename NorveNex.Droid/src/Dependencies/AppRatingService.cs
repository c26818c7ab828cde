/*
 * Requests a Google Play in-app review flow and, when that request finishes, shows the review
 * prompt over the current activity. AppRatingService creates the review manager, starts the
 * request and passes the same manager to an OnCompleteListener, which Play calls back on
 * completion. A failed request ends quietly, while a null ReviewInfo or an exception during launch
 * is logged through Serilog with app and schema version details and echoed to the console.
 */
using System;
using Android.App;

using Com.Google.Android.Play.Core;
using Com.Google.Android.Play.Core.Review;
using Com.Google.Android.Play.Core.Tasks;
using NorveNex.Models.Utility;
using NorveNex.Droid.Dependencies;
using Xamarin.Essentials;
using static Com.Google.Android.Play.Core.Tasks.Task;

namespace NorveNex.Droid.Dependencies
{
    public class AppRatingService : NorveNex.Dependencies.IAppRatingService
    {
        public void PromptForAppRating()
        {
            var manager = ReviewManagerFactory.Create(Application.Context);

            var request = manager.RequestReviewFlow();
            // The listener keeps this same manager so that OnComplete launches the flow on the
            // instance that issued the request.
            request.AddOnCompleteListener(new OnCompleteListener(manager));

        }
    }
    public class OnCompleteListener : Java.Lang.Object, IOnCompleteListener
    {
        IReviewManager _reviewManager;
        /// <summary>
        /// Only a successful task goes further; an unsuccessful request shows no prompt and logs
        /// nothing.
        /// </summary>
        public void OnComplete(Task task)
        {
            if (task.IsSuccessful)
            {
                try
                {
                    // GetResult needs the Java class of the expected result, and the returned Java
                    // object is cast to ReviewInfo when the flow is launched.
                    var reviewInfo = task.GetResult(Java.Lang.Class.FromType(typeof(ReviewInfo)));
                    if (reviewInfo != null)
                    {
                        // Platform.CurrentActivity supplies the activity the prompt is drawn over.
                        var flow = _reviewManager.LaunchReviewFlow(Platform.CurrentActivity, (ReviewInfo)reviewInfo);
                    }
                    else
                    {
                        // Created but never thrown, so its StackTrace is null and the details
                        // below record "none" for it.
                        var exception = new Exception("ReviewInfo was null before calling LaunchReviewFlow to show" +
                                                      " in app rating prompt on Android. Same thing happened with a" +
                                                      " gmail account that could not see the prompt."
                                                     );
                        var details = new {
                                             dateOccurred = DateTime.Now.ToString("MM/dd/yyyy HH:mm tt"), 
                                             schema = AppVersionUtilities.GetSchemaVersionNumber().ToString(),
                                             appVersion = DeviceInfo.VersionString ?? "none",  
                                             stackTrace = exception.StackTrace ?? "none",
                                             message = exception.Message ?? "none"
                                          };
                        // {@Details} destructures the anonymous object into separate structured
                        // properties of the log event.
                        Serilog.Log.Error(
                                          exception,
                                          "Unexpected Exception with LaunchReviewFlow in AppRatingService.cs, Android: {@Details}",
                                          details
                                         );
                        Console.WriteLine(exception.Message);
                    }
                }
                catch (Exception thrown)
                {
                    // Catches failures from GetResult, the ReviewInfo cast or LaunchReviewFlow and
                    // logs the same detail shape using the thrown exception.
                    var details = new {
                                         dateOccurred = DateTime.Now.ToString("MM/dd/yyyy HH:mm tt"), 
                                         schema = AppVersionUtilities.GetSchemaVersionNumber().ToString(),
                                         appVersion = DeviceInfo.VersionString ?? "none",  
                                         stackTrace = thrown.StackTrace ?? "none",
                                         message = thrown.Message ?? "none"
                                      };
                    Serilog.Log.Error(
                                      thrown,
                                      "Unexpected Exception with AppRatingService.cs, Android: {@Details}",
                                      details
                                     );
                    Console.WriteLine(thrown.Message);
                }
            }
        }

        public OnCompleteListener(IReviewManager reviewManager)
        {
            _reviewManager = reviewManager;
        }
    }
}
