/*
 * Struct holding one refill request: location, distribution method, pickup time choice, comment
 * and medications.
 */
using System;
using System.Collections.Generic;

using NorveNex.Models.Locations;
using NorveNex.Framework.Model.Refill;
using NorveNex.ServiceRequests.Refill.GetRefills;

namespace NorveNex.UI.Refill
{
    public struct RefillRequestInfo    
    { 
        public Location Location;
        public PickupType ChosenDistributionMethod;
        public PickupTimeType UserPickupTimeType;
        public String Comment;
        /// <summary>
        /// Because this is a struct, each copy points to this same list instance.
        /// </summary>
        public List<RefillPrescriptionInfo> MedsToRefill;

        /// <summary>
        /// Nullable, so it stays null unless it is set, including in default instances.
        /// </summary>
        public DateTime? PickupTime; 
	}
}
