/*
 * Dashboard kinds, with Default as the zero value.
 */
namespace NorveNex.UI.Dashboard
{
    public enum DashboardType
	{
		Default = 0,
		Refill,
		ServiceStatus
	}
}
