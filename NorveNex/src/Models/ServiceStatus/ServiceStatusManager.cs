/*
 * Holds the app-wide service status in one static property, where null means the service is
 * available and any other value describes maintenance or an outage. GetCurrentStatus fetches a
 * fresh status when the device has internet, and SetStatusFromRelevantMessage takes one from a
 * message payload; both pass it to UpdateCurrentStatus. An active maintenance window is sticky:
 * while it lasts, only another maintenance status can replace it, and errors are ignored.
 */
using Newtonsoft.Json;
using NorveNex.Models.NotificationHub;
using NorveNex.ServiceRequests.ServiceStatus;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Serilog;

namespace NorveNex.Models.ServiceStatus
{
    public static class ServiceStatusManager
    {
        public static ServiceStatusResponse CurrentStatus { get; set; }

        /// <summary>
        /// True when the held status is Maintenance and either has no date or its date is still
        /// ahead; for example, a maintenance status dated an hour from now keeps the window open
        /// for that hour.
        /// </summary>
        public static bool InMaintenanceWindow
        {
            get
            {
                if (CurrentStatus != null && CurrentStatus.Status == StatusType.Maintenance)
                {
                    if (CurrentStatus.StatusDate != null)
                        return CurrentStatus.StatusDate > DateTimeOffset.UtcNow;
                    return true;
                }
                return false;
            }
        }

        public static async Task<ServiceStatusResponse> GetCurrentStatus()
        {
            // Without internet, the last known status is returned unchanged and no request is
            // sent.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return CurrentStatus;
            }

            UpdateCurrentStatus(await ServiceStatusRequest.SendServiceStatusRequest());

            return CurrentStatus;
        }

        public static bool SetStatusFromRelevantMessage(MostRelevantMessageResponse response)
        {
            // Only error responses and service-status messages are handled; any other message
            // clears the status and returns false, telling the caller it wasn't a status message.
            if (response.IsError || response.MessageType == MessageType.ServiceStatus)
            {
                if (!response.IsError)
                {
                    try
                    {
                        UpdateCurrentStatus(JsonConvert.DeserializeObject<ServiceStatusResponse>(response.ActionPayload));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Failed to deserialize the Service Status: {@Details}", new { ex.Message, ex.StackTrace, response.ActionPayload });
                        SetErrorStatus();
                    }
                }
                else
                {
                    SetErrorStatus();
                }
                return true;
            }
            CurrentStatus = null;
            return false;
        }

        public static void UpdateCurrentStatus(ServiceStatusResponse response)
        {
            // An available, non-error response clears the status even during a maintenance window.
            if (!response.IsError && response.Status == StatusType.Available)
            {
                CurrentStatus = null;
            }
            else
            {
                if (!InMaintenanceWindow)
                {
                    if (!response.IsError)
                    {
                        CurrentStatus = response;
                    }
                    else
                    {
                        SetErrorStatus();
                    }

                    Log.Information($"Updating ServiceStatus to {CurrentStatus.Status}");
                }
                else
                {
                    if (!response.IsError && response.Status == StatusType.Maintenance)
                    {
                        CurrentStatus = response;
                    }
                }
            }
        }

        private static void SetErrorStatus()
        {
            if (!InMaintenanceWindow)
            {
                CurrentStatus = new ServiceStatusResponse
                {
                    Status = StatusType.Unknown,
                    StatusDate = DateTime.UtcNow,
                    StatusMessage = AppResources.ServiceStatus_Unavailable
                };
            }
        }
    }
}
