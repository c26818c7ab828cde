/*
 * Extends the detailed service result with a typed Data payload of a reference type.
 */
using System.Collections.Generic;

namespace NorveNex.Framework
{
    public class ServiceResultWithDetailsAndData<T>:ServiceResultWithDetails
    where T:class
    {
        public T Data { get; set; }

        public ServiceResultWithDetailsAndData() : base()
        {
        }
        
        private ServiceResultWithDetailsAndData(ServiceResult resultCode, List<ResultDetail> resultList, T outData)
            : base(resultCode, resultList)
        {
            Data = outData;
        }

        private ServiceResultWithDetailsAndData(ServiceResultWithDetails resultWithDetails, T outData)
            : base(resultWithDetails)
        {
            Data = outData;
        }

        /// <summary>
        /// The only non-private way to build a filled instance: the base copy constructor takes the
        /// result code and shares the same Details list object, then Data is set to outData.
        /// </summary>
        internal static ServiceResultWithDetailsAndData<T> MakeServiceResultWithDetailsAndDataForUseByServiceResultExtensionMethodsONLY(ServiceResultWithDetails resultWithDetails, T outData)
        {
            return new ServiceResultWithDetailsAndData<T>(resultWithDetails, outData);
        }
    }
}
