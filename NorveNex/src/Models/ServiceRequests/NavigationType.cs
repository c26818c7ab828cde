/*
 * Navigation directions: Push is 1 and Pop is 2.
 */
namespace NorveNex.Models.ServiceRequests
{
    public enum NavigationType
	{
		Push = 1,
		Pop
	}
}
