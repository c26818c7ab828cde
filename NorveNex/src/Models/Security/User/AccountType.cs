/*
 * Account kinds numbered from 0, so Regular is the default.
 */
namespace NorveNex.Models.Security.User
{
    public enum AccountType
	{
		Regular = 0,
		AppStore,
		Admin
	}
}
