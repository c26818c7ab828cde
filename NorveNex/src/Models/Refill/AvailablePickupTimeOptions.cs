/*
 * Holds one pickup time choice: its type, the label to show and its sort position.
 */
using NorveNex.Framework.Model.Refill;

namespace NorveNex.Models.Refill
{
    public class AvailablePickupTimeOptions 
    {
        public PickupTimeType TimeOptionType { get; set; }
        public string Label { get; set; }
        public int SortOrder { get; set; }

        public AvailablePickupTimeOptions() { }
    }
}
