/*
 * Wraps a result code and an optional reference-type payload; Succeeded is decided by the
 * ServiceResult extension switch.
 */
namespace NorveNex.Framework
{
    public class ServiceResultWithData<T> where T : class
    {
        public ServiceResult ResultCode { get; set; }
        public T Data { get; set; }

        public bool Succeeded => ResultCode.Succeeded();

        /// <summary>
        /// A new instance means success with a null Data.
        /// </summary>
        public ServiceResultWithData()
        {
            ResultCode = ServiceResult.Success;
            Data = default(T);
        }

        private ServiceResultWithData(ServiceResult theResult, T theData = null)
        {
            ResultCode = theResult;
            Data = theData;
        }
        /// <summary>
        /// Internal factory around the private constructor; theData defaults to null.
        /// </summary>
        internal static ServiceResultWithData<T> MakeServiceResultWithDataForUseByServiceResultExtensionMethodsONLY(ServiceResult theResult, T theData = null)
        {
            return new ServiceResultWithData<T>(theResult, theData);
        }
    }
}
