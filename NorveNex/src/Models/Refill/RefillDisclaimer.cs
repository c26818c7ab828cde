/*
 * Holds one refill disclaimer: its ID, area, type, description, text and display order, tied to a
 * DataExchangeIdentifier.
 */
using NorveNex.Models.Extensions;

namespace NorveNex.Models.Refill
{
    public class RefillDisclaimer
    {
        public string DataExchangeIdentifier { get; set; }
        public int DisclaimerID { get; set; }
        public DisclaimerAreaType Area { get; set; }
        public DisclaimerType Type { get; set; }
        public string TypeDescription { get; set; }
        public string Text { get; set; }
        public int DisplaySequence { get; set; }
    }
}
