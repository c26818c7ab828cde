/*
 * Holds a medication status whose Label follows ID. Setting ID to the Refill or Renewal enum value
 * sets Label to that enum member's name. EntityStatusTypeID starts at 1, and SortOrder stays null
 * unless it is set privately.
 */
namespace NorveNex.Models.ServiceRequests.Refill.SubmitRefill
{
    public class MedicationStatus
    {
        private int _iD;

        public int EntityStatusTypeID { get; private set; } = 1;

        public int ID
        {
            get
            {
                return _iD;
            }

            set
            {
                _iD = value;
                // Any other value updates ID but leaves Label as it was, so a stale label can
                // remain.
                if (value == (int)RefillMedicationStatus.Refill)
                {
                    Label = RefillMedicationStatus.Refill.ToString();
                }
                else if (value == (int)RefillMedicationStatus.Renewal)
                {
                    Label = RefillMedicationStatus.Renewal.ToString();
                }
            }
        }

        public string Label { get; private set; }

        public int? SortOrder { get; private set; }
    }
}
