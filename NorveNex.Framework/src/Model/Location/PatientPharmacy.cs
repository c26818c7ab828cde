/*
 * A Pharmacy linked to a patient, flagged when it is that patient's primary one.
 */
using System;

namespace NorveNex.Framework.Model.Location
{
    public class PatientPharmacy : Pharmacy
    {
        public Guid NorveNexPatientId { get; set; }

        public Boolean IsPrimary { get; set; }
    }
}
