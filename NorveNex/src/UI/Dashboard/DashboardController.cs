using System.Collections.Generic;
using System.Threading.Tasks;
using NorveNex.Models.NotificationHub;
using NorveNex.Models.ServiceStatus;
using NorveNex.ServiceRequests.NotificationHub;

namespace NorveNex.UI.Dashboard
{
    public static class DashboardController
    {
        static readonly Dictionary<MessageType, DashboardType> RegisteredDashboards = new Dictionary<MessageType, DashboardType>
        {
            { MessageType.None, DashboardType.Default },
            { MessageType.RefillInProgress, DashboardType.Refill },
            { MessageType.ServiceStatus, DashboardType.ServiceStatus },
        };

        public static async Task<IDashboard> GetRelevantDashboardAsync(IDashboard currentDashboard)
        {
            var mostRelevantMessage = await MostRelevantMessageRequest.SendMostRelevantMessageRequest();

            /* Service Status Dashboard should have show priority */
            if (ServiceStatusManager.SetStatusFromRelevantMessage(mostRelevantMessage)
                && (currentDashboard == null || currentDashboard.DashboardType != DashboardType.ServiceStatus))
            {
                return new ServiceStatusDashboard(ServiceStatusManager.CurrentStatus.StatusMessage);
            }

            /* A failed request keeps the Service Status Dashboard that is already shown */
            if (mostRelevantMessage.IsError)
                return currentDashboard;

            var dashboardType = RegisteredDashboards[mostRelevantMessage.MessageType];

            /* If there is an Active Dashboard and it is the same as what we want, we update what we have */
            if (currentDashboard != null && dashboardType == currentDashboard.DashboardType)
            {
                currentDashboard.Update(mostRelevantMessage);

                /* Then return what we have */
                return currentDashboard;
            }

            return NewDashboard(dashboardType, mostRelevantMessage);
        }

        public static IDashboard NewDashboard(DashboardType type, MostRelevantMessageResponse response = null)
        {
            switch(type)
            {
                case DashboardType.Refill:
                    return new RefillDashboard(response);
                case DashboardType.ServiceStatus:
                    return new ServiceStatusDashboard(response.Message);
                default:
                case DashboardType.Default: /* Default is last as we can fall through to the default which is the Default Dashboard */
                    return new DefaultDashboard();
            }
        }
    }
}
