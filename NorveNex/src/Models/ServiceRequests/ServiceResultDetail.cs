/*
 * Holds the outcome types returned by service operations. ServiceResultDetail pairs a
 * ServiceResult with a message and an optional field name, formats them, and can show the message
 * as an alert whose title depends on Result.Succeeded. ServiceResultWithData,
 * ServiceResultWithDetails and ServiceResultDataWithDetails carry an overall result with a
 * payload, a detail list, or both. ServiceResultExtensions maps a result to user-facing text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorveNex.Framework;
using Xamarin.Forms;

namespace NorveNex.Models.ServiceRequests
{
    public class ServiceResultDetail
    {
        public ServiceResult Result { get; set; }

        public string Message { get; set; }

        public string RefField { get; set; }
        /// <summary>
        /// Recomputed from Result on each read rather than stored.
        /// </summary>
        public bool Succeeded => Result.Succeeded();

        public ServiceResultDetail() { }

        public ServiceResultDetail(ServiceResult result, string message = null, string refField = null)
        {
            Result = result;

            // A missing or empty message falls back to the enum name, so details built with this
            // constructor always have text to display.
            if (string.IsNullOrEmpty(message))
                Message = result.ToString();
            else
                Message = message;

            RefField = refField;
        }

        public override string ToString()
        {
            // Message "Bad value", RefField "zip" and result R give "Bad value (zip: R) " with a
            // trailing space; without a RefField the "zip: " prefix is dropped.
            return Message + " (" + (string.IsNullOrEmpty(RefField) ? "" : RefField + ": ") + Result.ToString() + ") ";
        }
        public string ToString(bool MessageOnly)
        {
            if (!MessageOnly)
                return this.ToString();
            else
                return Message;
        }

        public async Task ShowMessages(Page currentPage, List<string> messagesToIgnore = null)
        {
            // only a message that is present gets displayed
            if (Message != null)
            {
                // if we have one - display it unless it is to be ignored
                if (!string.IsNullOrEmpty(Message))
                {
                    // Matching against the ignore list is exact and case-sensitive through
                    // List.Contains; a null list means nothing is skipped.
                    if (messagesToIgnore != null)
                    {
                        if (!messagesToIgnore.Contains(Message))
                        {
                            // A succeeding result is shown under the title Information, a failing
                            // one under Error.
                            if (Result.Succeeded())
                                await currentPage.DisplayAlert("Information", Message, "Dismiss");
                            else
                                await currentPage.DisplayAlert("Error", Message, "Dismiss");
                        }
                    }
                    else
                    {
                        if (Result.Succeeded())
                            await currentPage.DisplayAlert("Information", Message, "Dismiss");
                        else
                            await currentPage.DisplayAlert("Error", Message, "Dismiss");
                    }
                }
            }
        }
    }



    public class ServiceResultWithData<T> where T : class
    {

        public ServiceResult ServiceResult { get; set; }
        public T Data { get; set; }

        /// <summary>
        /// Data defaults to null, which the class constraint on T allows.
        /// </summary>
        public ServiceResultWithData(ServiceResult theResult, T theData = null)
        {
            ServiceResult = theResult;
            Data = theData;
        }

        public bool Succeeded => ServiceResult.Succeeded();
    }

    public class ServiceResultWithDetails
    {
        public ServiceResult ServiceResult { get; set; }
        public List<ServiceResultDetail> Details { get; set; }

        public ServiceResultWithDetails()
        {
            ServiceResult = ServiceResult.Success;
            Details = null;
        }

        public ServiceResultWithDetails(ServiceResult theResult, List<ServiceResultDetail> detailList = null)
        {
            ServiceResult = theResult;
            Details = detailList;
        }

        public bool Succeeded => ServiceResult.Succeeded();
    }

    public class ServiceResultDataWithDetails<T> : ServiceResultWithDetails
    {
        public T Data { get; set; }
        public ServiceResultDataWithDetails(ServiceResult theResult, List<ServiceResultDetail> resultList, T outData) : base(theResult, resultList)
        {
            Data = outData;
        }

        /// <summary>
        /// The detail list is taken by reference, so the new object and resultDetails share the
        /// same List.
        /// </summary>
        public ServiceResultDataWithDetails(ServiceResultWithDetails resultDetails, T outData) : base(resultDetails.ServiceResult, resultDetails.Details)
        {
            Data = outData;
        }
    }

    public static class ServiceResultExtensions
    {
        /// <summary>
        /// Returs a text that can be displayed in popup message
        /// </summary>
        /// <param name="result"></param> the <see cref="ServiceResult"/> object from a service call
        /// <returns>User display message based on the service result</returns>
        public static string ToUserMessage(this ServiceResult result)
        {
            // Only UsernamePasswordIncorrect has custom text; every other value falls back to its
            // enum name.
            switch (result)
            {
                case ServiceResult.UsernamePasswordIncorrect:
                    return "The username or password you entered was incorrect.";
                default:
                    return result.ToString();
            }
        }
    }
}
