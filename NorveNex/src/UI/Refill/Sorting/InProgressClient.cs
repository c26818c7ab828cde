using System.Collections.Generic;
using System.Linq;
using NorveNex.ServiceRequests.Refill.GetRefills;

namespace NorveNex.UI.Refill.Sorting
{
    public class InProgressClient : ISortingStrategy 
    {
        public List<RefillPrescriptionInfo> SortRefills(List<RefillPrescriptionInfo> refills)
        {
            //NOTE: This order is important as it used to mimic the GetRefills response from the server.
            return refills
                                .OrderBy(r => r.DataExchangeIdentifier)
                                .ThenBy(r => r.PharmacyName)
                                .ThenBy(r => r.GetPatient()?.LastName)
                                .ThenBy(r => r.GetPatient()?.FirstName)
                                .ThenBy(r => r.Name)
                                .ToList();
        }
    }
}
