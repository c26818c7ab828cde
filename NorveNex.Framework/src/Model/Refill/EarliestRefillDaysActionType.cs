namespace NorveNex.Framework.Model.Refill
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database - reference dbo.EarliestRefillDaysAction
    /// </summary>
    public enum EarliestRefillDaysActionType
    {
        DateFilledStop = 1,
        DateFilledWarn = 2,
        CompletedDateStop = 3,
        CompletedDateWarn = 4
    }
}
