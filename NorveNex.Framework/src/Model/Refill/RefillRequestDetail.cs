/*
 * One prescription line in a refill request, keyed by RxNumber; Clone copies all three properties
 * through the internal copy constructor.
 */
using System;

namespace NorveNex.Framework.Model.Refill
{
    public class RefillRequestDetail:ICloneable
    {
        public Guid? GardaDorID { get; set; }
        public int RxNumber { get; set; }
        /// <summary>
        /// Internal, so callers outside this assembly cannot see or set it.
        /// </summary>
        internal RequestStatusType Status { get; set; }

        public RefillRequestDetail()
        {
        }

        internal RefillRequestDetail(RefillRequestDetail source)
        {
            GardaDorID = source.GardaDorID;
            RxNumber = source.RxNumber;
            Status = source.Status;
        }

        public object Clone()
        {
            return new RefillRequestDetail(this);
        }
    }
}
