/*
 * User roles numbered 1 to 5; a zero value matches no role.
 */
namespace NorveNex.Models.Security.User
{
    public enum RoleType
	{
		Patient = 1,
		Pharmacist,
		Prescriber,
		WidgetBuilder,
		PharmacyPortalSupport
	}
}
