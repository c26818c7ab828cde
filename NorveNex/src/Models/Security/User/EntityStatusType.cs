/*
 * Entity states with Inactive as the zero default, followed by Active and Deleted.
 */
namespace NorveNex.Models.Security.User
{
    public enum EntityStatusType
	{
		Inactive = 0,
		Active,
		Deleted
	}
}
