/*
 * Bundles the demographic view of a patient: core patient fields, address, extended data such as
 * the picture, and contacts.
 */
using NorveNex.Framework.Model.General;
using System.Collections.Generic;

namespace NorveNex.Framework.Model.Patient
{
    public class DemographicsResult
    {
        public PatientResult Patient { get; set; }
        public Address Address { get; set; }
        public PatientExtendedResult PatientExt { get; set; }
        public IEnumerable<ContactResult> Contacts { get; set; }
    }
}
