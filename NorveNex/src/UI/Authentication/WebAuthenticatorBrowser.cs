using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using NorveNex.ServiceRequests;
using Serilog;
using Xamarin.Essentials;

namespace NorveNex.UI.Authentication
{
    public class WebAuthenticatorBrowser : IBrowser
    {
        /// <summary>
        /// One time use State value populated if/when the initial call to Keycloak assigns one.  In theory this shouldn't
        /// happen, but we want to try to make it as fool-proof as we can.  This helps us avoid a situation in which
        /// our OidcClient code can't validate the result value because the State value came back as blank.
        /// </summary>
        static string? State;
        
        public async Task<LoginResult> ShowLoginBrowser(CancellationToken ct)
        {
            try
            {
                var result = await TokenManager.Client.LoginAsync(new LoginRequest(), ct);
                return result;                
            }
            catch (Exception ex)
            {
                Log.Error("Exception thrown when running LoginAsync for WebAuthenticatorBrowser. Details: {@Details}", new {ex.Message});
                var webAuthenticatorGenericError = new LoginResult
                {
                    Error = AppResources.WebAuthenticatorGenericError
                };
                return webAuthenticatorGenericError;
            }            
        }
        
        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default(CancellationToken))
        {
            async Task<BrowserResult> WebAuthenticatorInner()
            {
                try
                {
                    var webAuthenticatorOptions = new WebAuthenticatorOptions {Url = new Uri(options.StartUrl), PrefersEphemeralWebBrowserSession = true};
                    
                    if (!string.IsNullOrEmpty(options.EndUrl))
                    {
                        webAuthenticatorOptions.CallbackUrl = new Uri(options.EndUrl);
                    }
                    
                    /* If a State value was passed in the Login page request, grab it and save it in case we need it for our response url */
                    if (options.StartUrl.IndexOf("state=", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        try
                        {
                            State = HttpUtility.ParseQueryString(webAuthenticatorOptions.Url.Query).Get("state");
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Failed to parse State value out of Authority Url. Details: {@Details}", new {ex.Message, Url = options.StartUrl});
                        }
                    }
                    
                    var authResult = await WebAuthenticator.AuthenticateAsync(webAuthenticatorOptions);
                    var resultString = ToRawIdentityUrl(options.EndUrl, authResult);
                    
                    /* Clear the state value after the action is complete so we have a clean slate for the next one */
                    State = null;

                    var browserResult = new BrowserResult()
                    {
                        Response = resultString
                    };

                    return browserResult;
                }
                catch (Exception ex)
                {
                    if (ex is System.Threading.Tasks.TaskCanceledException)
                    {
                        // If the user closes the auth window without doing anything, remove all the local data - the user is ending the session by backing out
                        RealmManager.RemoveAll(false);
                        
                        return new BrowserResult()
                        {
                            ResultType = BrowserResultType.UserCancel
                        };
                    }

                    Log.Error("Exception thrown when implementing InvokeAsync for WebAuthenticatorBrowser. Details: {@Details}", new {ex.Message});
                    var exceptionResult = new BrowserResult
                    {
                        ResultType = BrowserResultType.UnknownError,
                        Error = AppResources.WebAuthenticatorGenericError
                    };
                    
                    return exceptionResult;
                }
            }

            return await WebAuthenticatorInner();
        }
        
        public string ToRawIdentityUrl(string redirectUrl, WebAuthenticatorResult result)
        {
            var parameters = result.Properties.Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? string.Empty)).ToList();
            var values = string.Join("&", parameters);
            
            var urlString = redirectUrl + "?" + values;
            var resultUri = new Uri(urlString);
            string resultState = null;
            /* Capture the State value from the Redirect Url for debugging purposes, in case we encounter issues hitting our Redirect Url with Xamarin's 
             * WebAuthenticatorAsync method. */
            try
            {
                resultState = HttpUtility.ParseQueryString(resultUri.Query).Get("state");
            }
            catch (Exception ex)
            {
                Log.Error("Failed to parse State value out of Result Url. Details: {@Details}", new {ex.Message, url = resultUri.ToString()});
            }
            
            if (string.IsNullOrEmpty(resultState) && !string.IsNullOrEmpty(State))
            {
                urlString+= ("&state=" + State);
            }
            
            return urlString;
        }
    }
}
