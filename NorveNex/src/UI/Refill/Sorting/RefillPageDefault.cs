/*
 * Sorts refills descending on IsSystemActive, then by patient last and first name, then by
 * LastSoldOn and then RefillRequestSortOrder.
 */
using System.Collections.Generic;
using System.Linq;
using NorveNex.Models.Patients;
using NorveNex.ServiceRequests.Refill.GetRefills;

namespace NorveNex.UI.Refill.Sorting
{
    public class RefillPageDefault : ISortingStrategy
    {
        public List<RefillPrescriptionInfo> SortRefills(List<RefillPrescriptionInfo> refills)
        {
            return refills.OrderByDescending(r => r.IsSystemActive)
                            .ThenBy(r => Patient.GetPatient(r.PatientPersonID, r.DataExchangeIdentifier)?.LastName)
                            .ThenBy(r => Patient.GetPatient(r.PatientPersonID, r.DataExchangeIdentifier)?.FirstName)
                            .ThenBy(r => r.LastSoldOn)
                            .ThenBy(r => r.RefillRequestSortOrder)
                            .ToList();
        }
    }
}
