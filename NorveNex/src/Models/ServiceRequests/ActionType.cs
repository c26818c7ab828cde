/*
 * Service request actions: Retry is 1 and MainMenu is 2.
 */
namespace NorveNex.Models.ServiceRequests
{
    public enum ActionType
	{
		Retry = 1,
		MainMenu
	}
}
