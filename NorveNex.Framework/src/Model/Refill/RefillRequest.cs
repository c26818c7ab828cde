/*
 * Models one refill request from a patient: identifiers, how and when the order is picked up,
 * comments and a list of prescription lines. Clone goes through the internal copy constructor,
 * which copies each property and passes DetailList to the DeepClone extension.
 */
using System;
using System.Collections.Generic;
using NorveNex.Framework.Extensions;

namespace NorveNex.Framework.Model.Refill
{
    public class RefillRequest:IDEIKey, ICloneable
    {
        public Guid NorveNexPatientID { get; set; }
        public Guid DataExchangeIdentifier { get; set; }        
        public string RequestIdentifier { get; set; }
        public PickupType ConveyanceType { get; set; }
        public PickupTimeType UserPickupTimeOption { get; set; }
        public DateTime? PickupLaterDate { get; set; }        
        public string Comments { get; set; }        
        public List<RefillRequestDetail> DetailList { get; set; }

        public RefillRequest()
        {
        }

        /// <summary>
        /// Internal, so only code in this assembly copies requests this way; value fields and
        /// strings are assigned directly.
        /// </summary>
        internal RefillRequest(RefillRequest source)
        {
            NorveNexPatientID = source.NorveNexPatientID;
            DataExchangeIdentifier = source.DataExchangeIdentifier;            
            RequestIdentifier = source.RequestIdentifier;            
            ConveyanceType = source.ConveyanceType;
            UserPickupTimeOption = source.UserPickupTimeOption;
            PickupLaterDate = source.PickupLaterDate;
            Comments = source.Comments;
            DetailList = source.DetailList.DeepClone();            
        }

        public object Clone()
        {
            return new RefillRequest(this);
        }
    }
}
