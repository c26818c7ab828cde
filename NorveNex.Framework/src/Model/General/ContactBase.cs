/*
 * Shared shape for a contact entry: phone, extension, email, type text and optional preferred
 * order. ContactResult and PayerContactResult differ only in their Type, which uses
 * GeneralPhoneType and PayerPhoneType respectively.
 */
using System;

namespace NorveNex.Framework.Model.General
{
    public abstract class ContactBase
    {
        public Guid EntityContactID { get; set; }
        public Guid NorveNexPatientID { get; set; }
        public Guid DataExchangeIdentifier { get; set; }
        public string TypeDescription { get; set; }
        public Guid GardaDorTypeId { get; set; }
        public string PhoneNumber { get; set; }
        public string Extension { get; set; }
        public string EmailAddress { get; set; }
        public int? PreferredOrder { get; set; }
    }

    public class ContactResult : ContactBase
    {
        public GeneralPhoneType Type { get; set; }
    }

    public class PayerContactResult : ContactBase
    {
        public PayerPhoneType Type { get; set; }
    }
}
