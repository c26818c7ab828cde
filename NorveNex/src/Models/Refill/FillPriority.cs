/*
 * Plain data holder for a fill priority, with public fields whose numeric values may be null.
 */
namespace NorveNex.Models.Refill
{
    public class FillPriority
    {
        public int? PriorityTypeID;
        public int? Category;
        public int? Status;
        public string SequentialID;
        public string Text;
        public int? NotificationType;
        public int? TimeType;
        public string PriorityTime;
    }
}
