/*
 * Pairs a request that carries an end time with a response that returns a metric log identifier.
 */
using System;

namespace NorveNex.Framework.Model.General
{
    public class OnboardingMetricLogRequest
    {
        /// <summary>
        /// Internal, so only code in this assembly can set it.
        /// </summary>
        internal Int32 MetricLogID { get; set; }
        public DateTimeOffset EndedOn { get; set; }
    }

    public class OnboardingMetricLogResponse
    {
        public Int32 MetricLogID { get; set; }
    }
}
