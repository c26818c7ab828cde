/*
 * Contract for ordering a list of refill prescriptions and returning the ordered list.
 */
using System.Collections.Generic;
using NorveNex.ServiceRequests.Refill.GetRefills;

namespace NorveNex.UI.Refill.Sorting
{
    public interface ISortingStrategy
    {
        List<RefillPrescriptionInfo> SortRefills(List<RefillPrescriptionInfo> refills);
    }
}
