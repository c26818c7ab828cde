/*
 * Defines the shared response shapes that service calls deserialize into. BaseResponse turns
 * either free error text or numeric error codes into IsError and ErrorMessage, and the small
 * subclasses each add one payload property. ResultListWithData adds a list of ServiceResultDetail
 * codes that can override the error message, be shown as alerts, or be checked for success.
 * ResultWithDataResponse wraps a single detail parsed from raw JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using NorveNex.Framework;
using NorveNex.Models;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Locations;
using Xamarin.Forms;

namespace NorveNex.Models.ServiceRequests
{
    public class BaseResponse
    {
        public virtual int[] ErrorCodes { get; set; }

        public virtual string ErrorTextAdditional { get; set; }

        /// <summary>
        /// Either non-blank text or at least one code marks an error; an empty array with blank
        /// text counts as no error.
        /// </summary>
        public virtual bool IsError => !string.IsNullOrWhiteSpace(ErrorTextAdditional) || (ErrorCodes != null && ErrorCodes.Length > 0);

        public virtual string ErrorMessage
        {
            get
            {
                // Text wins over codes, and only the first code is translated: ErrorCodes {12, 40}
                // with no text yields the text for 12.
                if (!string.IsNullOrWhiteSpace(ErrorTextAdditional))
                    return ErrorTextAdditional;
                else if (ErrorCodes != null && ErrorCodes.Length > 0)
                    return NorveNex.Models.ErrorCodes.ErrorCodeToText(ErrorCodes[0]);
                else
                    return null;
            }
        }

        public virtual HttpResponseHeaders Headers { get; set; }

        /// <summary>
        /// Newtonsoft skips this property in both directions, so it is never filled from the
        /// response body and has to be set in code.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public System.Net.HttpStatusCode? StatusCode { get; set; }
    }

    public class BaseResponseJSONArray<T> : BaseResponse
    {
        public List<T> JSONArray { get; set; }
    }

    public class BaseResponseString : BaseResponse
    {
        public string String { get; set; }
    }

    public class BaseResponseBool : BaseResponse
    {
        public bool Bool { get; set; }
    }

    public class BaseResponseByteArray : BaseResponse
    {
        public byte[] Bytes { get; set; }
    }

    public class ResultListWithData<T> : BaseResponse
    {
        public List<ServiceResultDetail> Codes { get; set; }
        public T Data { get; set; }

        public override string ErrorMessage
        {
            get
            {
                // A message from Codes replaces the base message only when the response is already
                // an error. First cannot throw here, because HasMessagesToShow has just found a
                // non-empty message.
                if (IsError && HasMessagesToShow())
                    return Codes.First(c => !string.IsNullOrEmpty(c.Message)).Message;
                else
                    return base.ErrorMessage;
            }
        }

        public bool HasMessagesToShow()
        {
            // walks Codes List to see if any need user display
            if (Codes == null)
                return false;

            foreach (ServiceResultDetail nodeDetail in Codes)
            {
                if (!string.IsNullOrEmpty(nodeDetail.Message))
                    return true;
            }

            return false;
        }


        public async Task ShowMessages(Page currentPage, List<string> messagesToIgnore = null)
        {
            // if we do not have any codes, just return
            if (Codes == null)
                return;

            // iterate over codes to see if any need user display
            foreach (ServiceResultDetail nodeDetail in Codes)
            {
                // Each alert is awaited before the next one starts, so messages appear one at a
                // time in list order.
                await nodeDetail.ShowMessages(currentPage, messagesToIgnore);
            }

        }

        /// <summary>
        /// A null or empty Codes list counts as success; any single failing detail makes the whole
        /// result fail.
        /// </summary>
        public bool Succeeded()
        {
            if (Codes != null)
            {
                foreach (ServiceResultDetail nodeDetail in Codes)
                {
                    if (!nodeDetail.Result.Succeeded())
                        return false;
                }
            }
            return true;
        }

        public bool HasCode(ServiceResult resultCode)
        {
            if (Codes != null)
            {
                foreach (ServiceResultDetail nodeDetail in Codes)
                {
                    if (nodeDetail.Result == resultCode)
                        return true;
                }
            }

            return false;
        }
    }
    public class ResultWithData<T> : ServiceResultDetail
    {
        public T Data { get; set; }
        public bool HasMessagesToShow()

        {
            // Returns true only for a non-empty Message; both null and empty give false.
            if (Message == null)
                return false;

            if (!string.IsNullOrEmpty(Message))
                return true;

            return false;
        }
        public bool HasCode(ServiceResult resultCode)
        {
            if (Result == resultCode)
                return true;

            return false;
        }
    }
    public class ResultWithDataResponse<T> : BaseResponse
    {
        public ResultWithData<T> ResultsWithData { get; set; }
        /// <summary>
        /// The whole body is parsed as one ResultWithData. ErrorCodes and ErrorTextAdditional on
        /// the returned wrapper therefore stay unset, and IsError is false.
        /// </summary>
        public static ResultWithDataResponse<T> DeserializeResponse(string contentStr)
        {
            ResultWithData<T> resultData = Newtonsoft.Json.JsonConvert.DeserializeObject<ResultWithData<T>>(contentStr);
            return new ResultWithDataResponse<T>() { ResultsWithData = resultData };
        }
    }
}
