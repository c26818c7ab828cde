namespace NorveNex.Framework.Model.Refill
{
    /// <summary>
    /// NOTE: Is actually backed by a tinyint in the database - dbo.DEASchedule
    /// </summary>
    public enum DeaSchedule
    {
        ScheduleOne = 1,
        ScheduleTwo = 2,
        ScheduleThree = 3,
        ScheduleFour = 4,
        ScheduleFive = 5,
    }
}
