namespace NorveNex.UI.Medication
{
    public enum PreferredImageType
    {
        DispensedImg = 1, //All images start at index 1 since there are only 2 options (not including flag for PrescribedImg if no image can be found)
        PrescribedImg = 2
    }
}
