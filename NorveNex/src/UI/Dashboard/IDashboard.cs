/*
 * Contract for a Xamarin.Forms dashboard view that reports its DashboardType and updates from a
 * MostRelevantMessageResponse.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using NorveNex.Models.NotificationHub;

namespace NorveNex.UI.Dashboard
{
    public interface IDashboard : IGestureRecognizers, IGestureController, IViewController
	{
		DashboardType DashboardType { get; }
		
		void Update(MostRelevantMessageResponse response);
	}
}
