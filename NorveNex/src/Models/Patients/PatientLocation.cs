/*
 * Persists in Realm the link between a person and a pharmacy location, keyed by the two identifier
 * strings joined with a pipe. The Guid properties are not stored; they write the stored strings
 * and parse them on first read.
 */
using System;
using Realms;

namespace NorveNex.Models.Patients
{
    [Preserve(AllMembers = true)]
    public class PatientLocation : RealmObject
    {
        [PrimaryKey]
        public string Key { get; set; }

        /// <summary>
        /// Must be called again after assigning PioneerPersonIDString or
        /// DataExchangeIdentifierString directly, since those setters do not update Key.
        /// </summary>
        public void SetKey()
        {
            Key = FormatKey(PioneerPersonIDString, DataExchangeIdentifierString);
        }
        
        private Guid? _pioneerPersonID;
        [Ignored]
        public Guid? PioneerPersonID
        {
            // The parsed value is cached, so a later change to the string property alone is not
            // reflected here.
            get => _pioneerPersonID ??= (PioneerPersonIDString == null ? (Guid?)null : Guid.Parse(PioneerPersonIDString));
            set
            {
                // Setting null stores null and leaves that side of the key empty, for example
                // "|abc".
                PioneerPersonIDString = value?.ToString();
                _pioneerPersonID = value;
                SetKey();
            }
        }
        
        public string PioneerPersonIDString { get; set; }
        
        private Guid? _dataExchangeIdentifier;
        [Ignored]
        public Guid? DataExchangeIdentifier
        {
            get => _dataExchangeIdentifier ??= (DataExchangeIdentifierString == null ? (Guid?)null : Guid.Parse(DataExchangeIdentifierString));
            set
            {
                DataExchangeIdentifierString = value?.ToString();
                _dataExchangeIdentifier = value;
                SetKey();
            }
        }
        
        public string DataExchangeIdentifierString { get; set; }

        private Guid? _norveNexPatientID;
        [Ignored]
        public Guid? NorveNexPatientID
        {
            get => _norveNexPatientID ??= Guid.Parse(NorveNexPatientIDString);
            set
            {
                NorveNexPatientIDString = value?.ToString();
                // This ID is not part of the key, so no SetKey call follows.
                _norveNexPatientID = value;
            }
        }
        
        public string NorveNexPatientIDString { get; set; }

        [Preserve]
        public PatientLocation()
        {
        }

        public PatientLocation(string pioneerPersonID, string dataExchangeIdentifier, Guid norveNexPatientID)
        {
            PioneerPersonIDString = pioneerPersonID;
            DataExchangeIdentifierString = dataExchangeIdentifier;
            NorveNexPatientID = norveNexPatientID;
            // Needed because the string assignments above skip the Guid setters that would build
            // the key.
            SetKey();
        }

        public static string FormatKey(string pioneerPersonID, string dataExchangeIdentfier) => $"{pioneerPersonID}|{dataExchangeIdentfier}";
    }
}
