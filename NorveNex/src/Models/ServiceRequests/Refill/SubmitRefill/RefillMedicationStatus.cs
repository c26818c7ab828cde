/*
 * Per-medication refill kinds: Refill is 1 and Renewal is 2.
 */
namespace NorveNex.Models.ServiceRequests.Refill.SubmitRefill
{
    public enum RefillMedicationStatus
	{
		Refill = 1,
		Renewal
	}
}
