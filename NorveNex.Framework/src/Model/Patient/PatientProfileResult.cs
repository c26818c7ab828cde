/*
 * Gathers a patient's identities and contacts, and derives names and a primary identity from
 * Identities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveNex.Framework.Model.General;

namespace NorveNex.Framework.Model.Patient
{
    public class PatientProfileResult
    {
        public Guid NorveNexPatientID { get; set; }
        /// <summary>
        /// Reads the first identity in order, primary or not, and yields null if Identities is null
        /// or empty.
        /// </summary>
        public string PreferredName => Identities?.FirstOrDefault()?.PreferredName;
        public IEnumerable<PatientGeneralResult> Identities { get; set; }
        public IEnumerable<ContactResult> Contacts { get; set; }
        public string PatientPicture { get; set; }
        /// <summary>
        /// Makes the same pick as PrimaryPatient, but gives an empty string instead of null when
        /// there are no identities.
        /// </summary>
        public string DisplayName => Identities == null ? "" : Identities.Any(p => p.IsPrimary) ? Identities.First(p => p.IsPrimary).DisplayName : Identities.Any() ? Identities.First().DisplayName : "";
        public PatientGeneralResult PrimaryPatient => Identities?.FirstOrDefault(p => p.IsPrimary) ?? Identities?.FirstOrDefault();
    }
}
