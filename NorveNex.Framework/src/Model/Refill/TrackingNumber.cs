/*
 * Records the outcome of submitting a refill request: either a positive tracking number or an
 * error message, together with the request's patient ID, location identifier, request identifier
 * and pickup type. Two internal constructors copy those fields from a RefillRequest and two take
 * them as arguments; in each pair, one stores a number and the other stores an error.
 */
using System;

namespace NorveNex.Framework.Model.Refill
{
    public class TrackingNumber:IDEIKey
    {
        public Guid NorveNexPatientID { get; set; }
        public Guid DataExchangeIdentifier { get; set; }
        public string RequestIdentifier { get; set; }
        public PickupType ConveyanceType { get; set; }
        public int Number { get; set; }        
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Both conditions must hold: a Number of 0 with no error still fails, and every error
        /// constructor sets Number to -1, so those results always fail.
        /// </summary>
        public bool Succeeded => Number > 0 && ErrorMessage == null;

        public TrackingNumber()
        {
        }

        internal TrackingNumber(RefillRequest request, int theNumber)
        {
            // With a null request, the identifiers keep their defaults (empty Guids, a null string
            // and the default pickup type), and only the number is set.
            if (request != null)
            {
                NorveNexPatientID = request.NorveNexPatientID;
                DataExchangeIdentifier = request.DataExchangeIdentifier;
                RequestIdentifier = request.RequestIdentifier;
                ConveyanceType = request.ConveyanceType;
            }
            Number = theNumber;
            ErrorMessage = null;
        }

        internal TrackingNumber(RefillRequest request, string  errorMsg)
        {
            if (request != null)
            {
                NorveNexPatientID = request.NorveNexPatientID;
                DataExchangeIdentifier = request.DataExchangeIdentifier;
                RequestIdentifier = request.RequestIdentifier;
                ConveyanceType = request.ConveyanceType;
            }
            Number = -1;
            ErrorMessage = errorMsg;
        }

        internal TrackingNumber(Guid norveNexPatientId, Guid dataExchId, int theNumber, string requestIdentifier, PickupType conveyanceType)
        {
            NorveNexPatientID = norveNexPatientId;
            DataExchangeIdentifier = dataExchId;
            RequestIdentifier = requestIdentifier;
            Number = theNumber;
            ErrorMessage = null;
            ConveyanceType = conveyanceType;
        }

        internal TrackingNumber(Guid norveNexPatientId, Guid dataExchId, string errorMsg, string requestIdentifier, PickupType conveyanceType)
        {
            NorveNexPatientID = norveNexPatientId;
            DataExchangeIdentifier = dataExchId;
            RequestIdentifier = requestIdentifier;
            Number = -1;
            ErrorMessage = errorMsg;
            ConveyanceType = conveyanceType;
        }
    }
}
