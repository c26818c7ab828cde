/*
 * Pairs a result code with an optional list of ResultDetail entries; the data-carrying subclass
 * builds on its copy constructor.
 */
using System.Collections.Generic;

namespace NorveNex.Framework
{
    public class ServiceResultWithDetails
    {
        public ServiceResult ResultCode { get; set; }
        public List<ResultDetail> Details { get; set; }
        
        public bool Succeeded => ResultCode.Succeeded();

        /// <summary>
        /// Defaults to success with a null Details list, not an empty one.
        /// </summary>
        public ServiceResultWithDetails()
        {
            ResultCode = ServiceResult.Success;
            Details = null;
        }

        protected ServiceResultWithDetails(ServiceResult theResult, List<ResultDetail> detailList=null)
        {
            ResultCode = theResult;
            Details = detailList;
        }

        protected ServiceResultWithDetails(ServiceResultWithDetails source)
        {
            ResultCode = source.ResultCode;
            // Assigns the same list object, so changes made to the list through either result show
            // in both.
            Details = source.Details;
        }

        internal static ServiceResultWithDetails MakeServiceResultWithDetailsForUseByServiceResultExtensionMethodsONLY(ServiceResult theResult, List<ResultDetail> detailList = null)
        {
            return new ServiceResultWithDetails(theResult, detailList);
        }
    }
}
