/*
 * Collects a location's prescription options: which pickup, mail and delivery methods are
 * available, refill-due thresholds, and NorveNex-specific refill, renewal, payment and delivery
 * settings.
 */
using NorveNex.Framework.Model.Refill;
using System.Collections.Generic;

namespace NorveNex.Framework.Model.Location
{
    public class RxOptionsResult
    {
        public bool IsPickupAvailable { get; set; }

        public bool IsMailAvailable { get; set; }

        public bool IsDeliveryAvailable { get; set; }
        
        public int? RefillsDuePercent { get; set; }

        public int? RefillsDueDaysBefore { get; set; }

        public bool UseNorveNexRefillsDue { get; set; }

        /// <summary>
        /// These three timing values are nullable whole minutes and stay null when unset.
        /// </summary>
        public int? NorveNexRefillTimeMinutes { get; set; }

        public int? NorveNexRenewTimeMinutes { get; set; }

        public int? NorveNexExpireInactiveTimeMinutes { get; set; }

        public AutoRefillRenew? NorveNexAutoRefillRenewType { get; set; }

        public PaymentOptions? NorveNexPaymentOptions { get; set; }

        public int? NorveNexRefillsAllowRecentlyFilled { get; set; }

        public string NorveNexLocationPrintName { get; set; }

        /// <summary>
        /// Refill here resolves to the NorveNex.Framework.Model.Refill namespace, which holds
        /// DeliveryType.
        /// </summary>
        public Refill.DeliveryType NorveNexDeliveryType { get; set; }

        public IEnumerable<PickupType> AvailableConveyanceOptions { get; set; }

        public EarliestRefillDaysActionType? NorveNexEarliestRefillDaysActionTypeID { get; set; }

        public int? NorveNexEarliestRefillDaysControlled { get; set; }
    }
}
