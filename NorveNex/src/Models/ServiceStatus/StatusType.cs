namespace NorveNex.Models.ServiceStatus
{
    public enum StatusType
    {
        Unknown = 1, //No connection to the intarwebs
        Available,
        Maintenance,
        DatabaseDown
    }
}
