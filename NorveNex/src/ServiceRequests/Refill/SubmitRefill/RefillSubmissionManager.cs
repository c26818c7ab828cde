/*
 * Submits a refill and sorts each requested medication into a list of names by the tracking number
 * the service sent back for it, while a loading screen is shown. Tracking numbers are matched to
 * medications by RequestIdentifier against RxID, ignoring case. A null or error response, or any
 * exception, sets IsError on the result. The finally block hides the loading screen on every path,
 * including the early return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.DependencyServices;
using NorveNex.Framework.Model.Refill;
using NorveNex.Models.ServiceRequests.Refill;
using NorveNex.ServiceRequests.Refill.GetRefills;
using NorveNex.UI.Refill;
using Serilog;
using Xamarin.Forms;

namespace NorveNex.ServiceRequests.Refill.SubmitRefill
{
    /// <summary>
    /// Sends a refill and sorts its prescriptions by the pharmacy's answer: accepted with no remark (available now),
    /// accepted with a remark (delayed by the pharmacy's rules), or refused with the reason.
    /// </summary>
    public static class RefillSubmissionManager
    {
        public static async Task<RefillSubmissionResult> SubmitRefill(RefillRequestInfo refillRequestInfo)
        {
            // All four lists start empty, so callers can read them even when IsError is set and
            // the loop never ran.
            var refillSubmissionResult = new RefillSubmissionResult
            {
                AvailableNowRxNames = new List<string>(),
                DelayedRxNames = new List<string>(),
                FailedRxNames = new List<string>(),
                FailedRxErrorMessages = new List<string>()
            };

            await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen(AppResources.RefillWorkflow_Sending_Refill);
            try
            {
                var response = await SubmitRefillRequest.SendSubmitRefillRequest(refillRequestInfo);
                if (response == null || response.IsError)
                {
                    refillSubmissionResult.IsError = true;
                    return refillSubmissionResult;
                }

                // A null array is treated as no tracking numbers, so every medication falls to the
                // failed branch with the default message.
                List<TrackingNumber> trackingNumbers = response.JSONArray ?? new List<TrackingNumber>();
                foreach (RefillPrescriptionInfo medication in refillRequestInfo.MedsToRefill)
                {
                    // Only the first matching tracking number counts; a medication with no match
                    // gets null.
                    TrackingNumber trackingNumber = trackingNumbers.FirstOrDefault(t => string.Equals(t.RequestIdentifier, medication.RxID, StringComparison.OrdinalIgnoreCase));
                    // Succeeded is checked first: a tracking number with Succeeded true and Number
                    // 5 is counted as available now, not delayed.
                    if (trackingNumber?.Succeeded == true)
                    {
                        refillSubmissionResult.AvailableNowRxNames.Add(medication.Name);
                    }
                    else if (trackingNumber?.Number > 0)
                    {
                        // Reached when Succeeded is not true but Number is positive; for a null
                        // tracking number the lifted comparison with null is false, so it skips
                        // this branch.
                        refillSubmissionResult.DelayedRxNames.Add(medication.Name);
                    }
                    else
                    {
                        refillSubmissionResult.FailedRxNames.Add(medication.Name);
                        // FailedRxNames and FailedRxErrorMessages grow together, so entry i of one
                        // matches entry i of the other; no tracking number or a null ErrorMessage
                        // gives the default not-selectable text.
                        refillSubmissionResult.FailedRxErrorMessages.Add(trackingNumber?.ErrorMessage ?? AppResources.RefillMedicationSelectionPage_NotSelectableDefaultMessage);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "REFILL : Submit Refill Failed");
                // Names added before the exception stay in their lists alongside IsError.
                refillSubmissionResult.IsError = true;
            }
            finally
            {
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();
            }

            return refillSubmissionResult;
        }
    }
}
