/*
 * Sends one onboarding audit event to the service by POST and returns the parsed reply.
 * AuditOnboardingEventRequest.AuditOnboardingEvent builds a JSON body from the event and the
 * current session's user data. It hands that body and a fresh request object to
 * ServiceRequestHandler.MakeServiceCall, which reads the request's Url, Method and Headers. The
 * reply comes back as an AuditOnboardingEventResponse.
 */
using System.Net.Http;
using System.Threading.Tasks;
using NorveNex.Models.Headers;
using NorveNex.Models.Security.User;
using System.Collections.Generic;

namespace NorveNex.Models.ServiceRequests
{
    public class AuditOnboardingEventResponse : BaseResponse
    {
        public int ServiceResult { get; set; }
        public System.Collections.Generic.List<ServiceResultDetail> Details { get; set; }
        public bool Succeeded { get; set; }

        /// <summary>
        /// Builds a multi-line text dump of the reply; a null Details list still prints the Details
        /// label, with nothing under it.
        /// </summary>
        public override string ToString()
        {
            string output = "AuditLogResponse:\n";

            output += "ServiceResult: " + ServiceResult.ToString() + "\n";

            output += "Details: \n";
            if (Details != null)
            {
                foreach (ServiceResultDetail detail in Details)
                {
                    output += detail.ToString() + "\n";
                }
            }

            output += "Succeeded: " + Succeeded.ToString();

            return output;
        }
    }

    public class AuditOnboardingEventRequest : ServiceRequest
    {
        public override string Url
        {
            get => $"{ServicesNorveNex.BaseUrl}/General/Onboarding/AuditLogEvent";
        }

        public override string LogFriendlyUrl => Url;

        public override HttpMethod Method
        {
            get { return HttpMethod.Post; }
        }

        public override Dictionary<string, string> Headers
        {
            get
            {
                // A new header set is built on every read of this property.
                var serviceHeaders = new ServicesNorveNex();
                return serviceHeaders.Headers;
            }
        }

        public static async Task<AuditOnboardingEventResponse> AuditOnboardingEvent(OnboardingEvent auditEvent)
        {
            // The event enum goes out as its int value. If there is no session or no user data,
            // the null-conditional chains send a null phone and a null ID rather than throwing.
            var temp = new
            {
                logEvent = (int)auditEvent,
                persistentSMSPhone = UserSession.GetUserSession()?.UserData?.PersistentSMSPhone,
                globalUserId = UserSession.GetUserSession()?.UserData?.GlobalUserID
            };

            return await ServiceRequestHandler.MakeServiceCall<AuditOnboardingEventResponse>(new AuditOnboardingEventRequest(), temp);
        }
    }
}
