/*
 * Abstract base for a date span with an optional start and end, a membership test and a label.
 * Subclasses supply the storage for the dates and the test itself.
 */
using System;

namespace NorveNex.Models.Registration
{
    /// <summary>
    /// Represents a generic date range1
    /// </summary>
    public abstract class DateRange
    {
        public enum RangeBoundsType
        {
            /// <summary>
            /// Zero is the enum default, so an uninitialized RangeBoundsType reads as Invalid
            /// rather than as one of the valid bounds kinds.
            /// </summary>
            Invalid = 0,    
            Bounded = 1,    // Start and end date given explicitly
            OpenBefore = 2, // start date unspecified
            OpenAfter = 3   // end date unspecified
        }

        public abstract DateTime? Start { get; set; }

        /// <summary>
        /// End date for the range
        /// </summary>
        public abstract DateTime? End { get; set; }

        /// <summary>
        /// Return true whether 'someDate' falls within this range
        /// </summary>
        /// <param name="someDate">The DateTime value to check</param>
        public abstract bool AppliesTo(DateTime someDate);

        public virtual string Label { get; set; }

        // no initialization needed
        protected DateRange() { }
    }
}
