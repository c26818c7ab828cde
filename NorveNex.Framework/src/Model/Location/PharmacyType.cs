using NorveNex.Framework.Attributes;

namespace NorveNex.Framework.Model.Location
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database - reference dbo.PharmacyType
    /// </summary>
    public enum PharmacyType
    {
        CorporateOffice = 1,

        DMEStore = 2,

        GiftStore = 3,
        Infusion = 4,
        MailOrder = 5,
        NursingHomeShop = 6,
        Other = 7,

        RetailPharmacy = 8,

        Specialty = 9,
        Warehouse = 10,
        WICStore = 11
    }
}
