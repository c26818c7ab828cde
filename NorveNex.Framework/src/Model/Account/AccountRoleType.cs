using NorveNex.Framework.Attributes;

namespace NorveNex.Framework.Model.Account
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database
    /// </summary>
    public enum AccountRoleType
    {
        Patient = 1,

        Pharmacist = 2,

        Prescriber = 3,

        WidgetBuilder = 4,

        PharmacyPortalSupport = 5,

        PatientGuest = 6,

        MedSync = 7,

        ClickToPay = 8,

        ReportRunner = 9,

        ParentLocationGroupAdmin = 10
    }
}
