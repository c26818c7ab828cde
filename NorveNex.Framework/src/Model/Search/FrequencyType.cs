/*
 * Recurrence period choices numbered 1 to 3: daily, weekly, monthly.
 */
namespace NorveNex.Framework.Model.Search
{
    public enum FrequencyType
    {
        Daily = 1,
        Weekly = 2,
        Monthly = 3
    }
}
