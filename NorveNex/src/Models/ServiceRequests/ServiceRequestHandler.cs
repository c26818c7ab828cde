/*
 * Every public entry point goes through Send and differs only in how a successful body becomes a
 * response: a JSON object (or a caller's parser), a list from a JSON array, a plain or JSON-quoted
 * string, or raw bytes when no parser is given. Send adds the session token when the request asks
 * for one, builds the HTTP message and waits for the answer under an optional timeout. On a
 * non-success status or an exception it hands off to Failure, which either runs the caller's error
 * handler or fills the error fields of a response. One HttpClient serves all calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NorveNex.Models.Security.User;
using NorveNex.ServiceRequests;
using Serilog;
using Xamarin.Essentials;

namespace NorveNex.Models.ServiceRequests
{
    /// <summary>
    /// Sends a ServiceRequest over HTTP: its URL (plus query parameters), method, headers (with the session
    /// token through TokenManager) and a JSON body; turns the answer into the response type, and every
    /// failure into the response's error fields.
    /// </summary>
    public static class ServiceRequestHandler
    {
        /// <summary>
        /// Shared by every call for the life of the process; per-call timeouts are applied through
        /// a linked cancellation source in Send, not on this client.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// A blank body gives a fresh T, and a null result from the parser or deserializer is
        /// replaced the same way, so the success path never returns null.
        /// </summary>
        public static Task<T> MakeServiceCall<T>(ServiceRequest request, object data = null, Dictionary<string, string> parameters = null,
            Func<Exception, HttpResponseMessage, string, T> errorHandler = null, CancellationToken token = default(CancellationToken),
            Func<string, T> parseResponseContent = null, TimeSpan? timeout = null) where T : BaseResponse, new()
        {
            return Send(request, data, parameters, token, timeout, (response, content) =>
            {
                var result = parseResponseContent != null ? parseResponseContent(content)
                    : string.IsNullOrWhiteSpace(content) ? new T() : JsonConvert.DeserializeObject<T>(content);
                return result ?? new T();
            }, errorHandler);
        }

        /// <summary>
        /// Shortcut for a call with no body or parameters but with a custom error handler.
        /// </summary>
        public static Task<T> MakeServiceCall<T>(ServiceRequest request, Func<Exception, HttpResponseMessage, string, T> errorHandler,
            CancellationToken token = default(CancellationToken)) where T : BaseResponse, new()
        {
            return MakeServiceCall<T>(request, null, null, errorHandler, token);
        }

        /// <summary>
        /// Shortcut for a body plus a custom deserializer, with no query parameters or error
        /// handler.
        /// </summary>
        public static Task<T> MakeServiceCall<T>(ServiceRequest request, object data, Func<string, T> deserializer,
            CancellationToken token = default(CancellationToken)) where T : BaseResponse, new()
        {
            return MakeServiceCall<T>(request, data, null, null, token, deserializer);
        }

        /// <summary>
        /// Arrays take no error handler, so failures always go through Failure's default path; a
        /// blank success body becomes an empty list rather than null.
        /// </summary>
        public static Task<BaseResponseJSONArray<T>> MakeServiceCallJSONArray<T>(ServiceRequest request, object data = null,
            Dictionary<string, string> parameters = null, CancellationToken token = default(CancellationToken))
        {
            return Send(request, data, parameters, token, null, (response, content) => new BaseResponseJSONArray<T>
            {
                JSONArray = string.IsNullOrWhiteSpace(content) ? new List<T>() : JsonConvert.DeserializeObject<List<T>>(content)
            }, null);
        }

        public static Task<BaseResponseString> MakeStringServiceCall(ServiceRequest request, object data = null,
            Dictionary<string, string> parameters = null, CancellationToken token = default(CancellationToken))
        {
            // A body that starts with a double quote is read as a JSON string literal and
            // unescaped, so a body of "abc" with its quotes yields abc; any other body is kept as
            // raw text.
            return Send(request, data, parameters, token, null, (response, content) => new BaseResponseString
            {
                String = content != null && content.StartsWith("\"") ? JsonConvert.DeserializeObject<string>(content) : content
            }, null);
        }

        /// <summary>
        /// Passing no parser puts Send into byte mode, where the body is read as bytes and content
        /// stays null, so Failure has no text to parse.
        /// </summary>
        public static Task<BaseResponseByteArray> MakeByteArrayServiceCall(ServiceRequest request, object data = null,
            Dictionary<string, string> parameters = null, CancellationToken token = default(CancellationToken))
        {
            return Send<BaseResponseByteArray>(request, data, parameters, token, null, null, null);
        }

        /// <summary>
        /// A null parse selects byte mode, in which the new T is used as a BaseResponseByteArray;
        /// otherwise the body is read as text and given to parse.
        /// </summary>
        static async Task<T> Send<T>(ServiceRequest request, object data, Dictionary<string, string> parameters, CancellationToken token,
            TimeSpan? timeout, Func<HttpResponseMessage, string, T> parse, Func<Exception, HttpResponseMessage, string, T> errorHandler)
            where T : BaseResponse, new()
        {
            // Declared outside the try so that the catch can pass any response and text already
            // received on to Failure.
            HttpResponseMessage response = null;
            string content = null;
            try
            {
                // The token is added only when the request wants one and a session token exists.
                // If adding it fails, nothing is sent and the call is reported as an auth error.
                // With no session, the request goes out with just its own headers.
                if (request.IncludeToken && !string.IsNullOrWhiteSpace(UserSession.GetSessionToken())
                    && !await TokenManager.AddKeycloakToken(request, token))
                    return Failure<T>(null, null, null, errorHandler, ErrorCodeEnum.PRXEAuth);

                // Query parameters are appended to the request's own URL, after any query it
                // already has.
                var message = new HttpRequestMessage(request.Method, WithParameters(request.Url, parameters));
                // Header names compare case-insensitively, so two spellings of one name count as
                // the same header.
                var sent = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // The last value set for a name wins: the token TokenManager adds after renewing it, over the one the headers were made with
                foreach (var header in (request.Headers ?? new Dictionary<string, string>()).Reverse())
                {
                    // Empty values are skipped; HashSet.Add returns false for a name already sent,
                    // so later duplicates in this reversed walk are dropped.
                    if (!string.IsNullOrEmpty(header.Value) && sent.Add(header.Key))
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                // A body exists only when data is non-null, serialized by Json.NET as UTF-8 JSON;
                // AcceptSMSTermsRequest passes the request object itself here.
                if (data != null)
                    message.Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

                // The linked source cancels on either the caller's token or the timeout. Both
                // surface as an exception that the catch below handles. It is disposed once
                // SendAsync returns, so reading the body afterwards is not bounded by the timeout.
                using (var cancel = CancellationTokenSource.CreateLinkedTokenSource(token))
                {
                    if (timeout.HasValue)
                        cancel.CancelAfter(timeout.Value);
                    // LogFriendlyUrl, not Url, is logged; some requests give it without their IDs
                    // or query string.
                    Log.Debug("Service call {Method} {Url}", request.Method, request.LogFriendlyUrl);
                    response = await client.SendAsync(message, cancel.Token).ConfigureAwait(false);
                }

                T result;
                if (parse == null)
                {
                    // Byte mode reads the body before any status check, so an error status is
                    // caught only by the check below, with no text for Failure.
                    var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    result = new T();
                    (result as BaseResponseByteArray).Bytes = bytes;
                }
                else
                {
                    // The text is read before the status check so that Failure can parse an error
                    // payload from it. 401 and 403 map to PRXEAuth and every other non-success
                    // status to PRXECommunicationProblem.
                    content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        return Failure(null, response, content, errorHandler,
                            response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden ? ErrorCodeEnum.PRXEAuth : ErrorCodeEnum.PRXECommunicationProblem);
                    // If parse throws, for example on malformed JSON, control moves to the catch
                    // with content already set.
                    result = parse(response, content);
                }

                // Reached with a non-success status only in byte mode, because text mode has
                // returned above.
                if (!response.IsSuccessStatusCode)
                    return Failure(null, response, content, errorHandler, ErrorCodeEnum.PRXECommunicationProblem);

                // Headers and status are set here on success; Failure sets them itself on the
                // error path.
                result.Headers = response.Headers;
                result.StatusCode = response.StatusCode;
                return result;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Service call failed: {Url}", request.LogFriendlyUrl);
                // An exception, including a timeout or a cancellation, is labelled no-internet
                // when Xamarin.Essentials reports no Internet access, and a communication problem
                // otherwise.
                var code = Connectivity.NetworkAccess == NetworkAccess.Internet ? ErrorCodeEnum.PRXECommunicationProblem : ErrorCodeEnum.PRXENoInternetConnection;
                return Failure(ex, response, content, errorHandler, code);
            }
        }

        /// <summary>
        /// A caller's error handler replaces all default handling, including the error code,
        /// headers and status.
        /// </summary>
        static T Failure<T>(Exception ex, HttpResponseMessage response, string content, Func<Exception, HttpResponseMessage, string, T> errorHandler,
            ErrorCodeEnum code) where T : BaseResponse, new()
        {
            if (errorHandler != null)
                return errorHandler(ex, response, content);

            T result = null;
            try
            {
                // Only a body that looks like a JSON object is tried as T, so an error payload can
                // fill T's own fields; a parse failure is ignored and an empty T is used.
                if (!string.IsNullOrWhiteSpace(content) && content.TrimStart().StartsWith("{"))
                    result = JsonConvert.DeserializeObject<T>(content);
            }
            catch (Exception)
            {
            }

            result = result ?? new T();
            // The generic code is set only when the parsed body is not already an error. For
            // example, a 500 answer with an HTML page ends with ErrorCodes holding
            // PRXECommunicationProblem and its text.
            if (!result.IsError)
            {
                result.ErrorCodes = new[] { (int)code };
                result.ErrorTextAdditional = ErrorCodes.ErrorCodeToText((int)code);
            }
            // The response is null when the failure came before any answer, such as a failed token
            // renewal or a network exception, so headers and status stay null.
            result.Headers = response?.Headers;
            result.StatusCode = response?.StatusCode;
            return result;
        }

        static string WithParameters(string url, Dictionary<string, string> parameters)
        {
            // Null or empty parameters leave the URL unchanged.
            if (parameters == null || parameters.Count == 0)
                return url;

            // Keys and values are percent-escaped in the dictionary's enumeration order, and a
            // null value becomes empty. For example, stateCode TX and city El Paso give
            // stateCode=TX&city=El%20Paso.
            var query = string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            // A URL that already has a query, such as RegistrationSettingsRequest's ?smsPhone=,
            // gets the new pairs after an ampersand.
            return url + (url.Contains("?") ? "&" : "?") + query;
        }
    }
}
