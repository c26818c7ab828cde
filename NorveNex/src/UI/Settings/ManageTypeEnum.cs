/*
 * Names the two kinds of record the settings pages manage: pharmacies and family members.
 */
namespace NorveNex.UI.Settings
{
    public class ManageTypeEnum
    {
        public enum ManageType
        {
            Pharmacy,
            FamilyMember
        }
    }
}
