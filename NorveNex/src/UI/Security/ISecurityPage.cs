/*
 * Contract for a page to report whether authentication has succeeded.
 */
namespace NorveNex.UI.Security
{
    public interface ISecurityPage
	{
		bool HasAuthenticated();
	}
}
