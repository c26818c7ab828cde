/*
 * Keeps the Keycloak access token for the whole app in static state, decides whether it is near
 * expiry, renews it with a refresh token and writes it into outgoing request headers. Request code
 * calls AddKeycloakToken, which uses IsTokenExpired and RenewToken. A successful renewal stores
 * the new access token in the session and in memory and then, unless the login page is the caller,
 * refreshes the user session and the NorveNex token in the background. Renewals run one at a time
 * under a semaphore, and the LoggingOut flag stops renewals and repeated forced logouts once a
 * logout has begun.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Threading;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using IdentityModel.OidcClient.Results;
using Plugin.Fingerprint.Abstractions;
using NorveNex.Models.Headers;
using NorveNex.Models.ServiceRequests;
using Serilog;
using System.Linq;
using System.Threading.Tasks;
using NorveNex.Models;
using NorveNex.Models.Security;
using NorveNex.Models.Security.User;
using NorveNex.Models.ServiceRequests.Security;
using NorveNex.Models.ServiceStatus;
using NorveNex.ServiceRequests.Security;
using NorveNex.UI.Authentication;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorveNex.ServiceRequests
{
    public static class TokenManager
    {
        /// <summary>
        /// Tokens count as expired this many seconds before their real expiry, so renewal starts
        /// before that moment is reached.
        /// </summary>
        private const int ExpirationPaddingInSeconds = 30;
        private const string ExpirationClaimType = "exp";
        /// <summary>
        /// In-memory copy of the current access token; set only through UpdateTokenExpiration and
        /// cleared by ClearTokensAndSession and Reset.
        /// </summary>
        private static string Token { get; set; }

        public static bool IsTokenExpired
        {
            get
            {
                // If there is no expiration date yet, read it from the session token.
                if(TokenExpirationDate == DateTimeOffset.MinValue)
                {
                    // The second check inside the lock lets only the first caller load the
                    // expiration. If the session token is blank, UpdateTokenExpiration ignores it
                    // and MinValue stays, so the load is tried again on every read until a token
                    // exists.
                    lock (UpdateTokenLock)
                    {
                        if(TokenExpirationDate == DateTimeOffset.MinValue)
                        {
                            UpdateTokenExpiration(UserSession.GetSessionToken());
                        }
                    }
                }

                // Example: with an expiry of 12:00:40 UTC and a current time of 12:00:15, the gap
                // is 25 seconds, which is at most 30, so the token counts as expired. A MinValue
                // expiration gives a negative gap and always counts as expired.
                var isExpired = (TokenExpirationDate.UtcDateTime - DateTime.UtcNow) <=
                                TimeSpan.FromSeconds(ExpirationPaddingInSeconds);
                
                return isExpired;
            }
        }

        /// <summary>
        /// Add the Keycloak authentication token if required. Renew the token if necessary.
        /// </summary>
        /// <param name="req"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>Whether or not we were able to add a Keycloak token (if required)</returns>
        public static async Task<bool> AddKeycloakToken(ServiceRequest req, CancellationToken cancellationToken)
        {
            if(IsTokenExpired)
            {
                if (!await RenewToken(cancellationToken))
                {
                    return false;
                }
            }
            
            // RenewToken can return true without producing a token, for example when offline, so
            // an empty Token still fails here.
            if(string.IsNullOrWhiteSpace(Token))
                return false;

            // An existing header under the same key is left as it is, and the method still returns
            // true.
            if (!req.Headers.ContainsKey(req.KeycloakAuthToken.HeaderKey))
            {
                // A TokenType other than the two listed values, such as the zero left by the
                // parameterless KeycloakAuthTokenInfo constructor, adds no header but still
                // returns true.
                switch (req.KeycloakAuthToken.TokenType)
                {
                    case KeycloakAuthTokenInfo.AuthTokenType.Keycloak:
                        req.Headers.Add(req.KeycloakAuthToken.HeaderKey, req.KeycloakAuthToken.Prefix + Token);
                        break;
                    case KeycloakAuthTokenInfo.AuthTokenType.NorveNex:
                        // The NorveNex type sends the separate NorveNex session token under the
                        // chosen key and prefix, yet it still needed the Keycloak Token above to
                        // be present.
                        if (UserSession.GetSessionNorveNexToken() == null)
                        {
                            return false;
                        }

                        req.Headers.Add(req.KeycloakAuthToken.HeaderKey,
                            req.KeycloakAuthToken.Prefix + UserSession.GetSessionNorveNexToken());
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Update the session Token value and expiration date we keep in memory
        /// </summary>
        /// <param name="token"></param>
        public static void UpdateTokenExpiration(string token)
        {
            // Blank input leaves the stored expiration and Token untouched.
            if (string.IsNullOrWhiteSpace(token))
                return;

            // A new token ends any logout state, which lets RenewToken and ForceLogout act again.
            LoggingOut = false;
            TokenExpirationDate = GetExpiration(token);
            Token = token;
        }

        /// <summary>
        /// Keycloak login process is done using an iOS/Android binding to an OpenID library. This OidcClient manages
        /// the request using custom web browser provided to it by the calling application.
        /// https://github.com/IdentityModel/IdentityModel.OidcClient
        /// </summary>
        /// <returns></returns>
        static OidcClient CreateOidcClient()
        {
            // Every option comes from the static fields below. Client is declared after them, and
            // static initializers run in textual order, so moving Client above them would build it
            // with null values.
            var options = new OidcClientOptions
            {
                Authority = _authorityUrl, 
                ClientId = ClientId, 
                RedirectUri = _redirectUrl,
                PostLogoutRedirectUri = _redirectUrl,
                Scope = _scope, 
                Browser = new WebAuthenticatorBrowser()
            };
            
            var client = new OidcClient(options);
            return client;
        }
        
        /// <summary>
        /// This method leverages the IdentityModel.OidcClient project which handles our Keycloak login/refresh.  
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <param name="refreshToken"></param>
        /// <param name="fromLogin">If we're calling this from the Login page, we don't need to call our Token User API after a successful attempt so pass and set this variable</param>
        /// <param name="forceRenew">Force a renew call; occurs when email or password are changed and we need updated tokens</param>
        /// <returns>Whether or not we were able to renew the token</returns>
        public static async Task<bool> RenewToken(CancellationToken cancellationToken, string refreshToken = null, 
            bool fromLogin = false, bool forceRenew = false)
        {
            // Waiting happens before the try block. A cancellation while waiting throws to the
            // caller, and the finally block does not release a slot that was never taken.
            await RenewTokenLock.WaitAsync(cancellationToken);

            RefreshTokenResult refreshTokenResult = null;
            
            try
            {
                // Early exits cover four cases: cancelled, still valid and not forced, logging
                // out, or no internet. Each returns true unless a logout is in progress, so an
                // expired token with no network still reports success and AddKeycloakToken then
                // uses the Token it already holds.
                if(cancellationToken.IsCancellationRequested || (!IsTokenExpired && forceRenew == false) || 
                   LoggingOut || Connectivity.NetworkAccess != NetworkAccess.Internet)
                    return !LoggingOut;
                
                // Without an explicit refresh token the stored one is used; if neither exists, the
                // user is forced out.
                if(string.IsNullOrWhiteSpace(refreshToken))
                    refreshToken = RefreshToken.Get();
                
                if(string.IsNullOrWhiteSpace(refreshToken))
                {
                    Log.Information("TokenManager.ForceLogout, Reason: {Reason}", "No Refresh Token");
                    ForceLogout();
                    return false;
                }

                refreshTokenResult = await Client.RefreshTokenAsync(refreshToken, null, null, cancellationToken);

                // A result that arrives after cancellation is discarded, leaving the stored tokens
                // unchanged.
                if (cancellationToken.IsCancellationRequested)
                    return false;

                // An error result forces logout and falls through to return false; a success with
                // a blank access token also returns false.
                if (refreshTokenResult.IsError)
                {
                    Log.Information("TokenManager.ForceLogout, Reason: {Reason}", $"RefreshTokenResult {refreshTokenResult.Error}, Error Description {refreshTokenResult.ErrorDescription}");
                    ForceLogout();
                }
                else if(!string.IsNullOrWhiteSpace(refreshTokenResult.AccessToken))
                {
                    // The access token goes to the session and to memory, and the refresh token
                    // returned by the server replaces the stored one.
                    UpdateToken(refreshTokenResult.AccessToken);
                    RefreshToken.Save(refreshTokenResult.RefreshToken);
                    
                    /* If we are being called from the Login page, we already call Token User there so we don't need to do that again. */
                    if (fromLogin == false)
                    {
                        // This work is started but not awaited, so RenewToken returns true before
                        // the user session and NorveNex token are refreshed, and its outcome is
                        // only logged.
                        Task.Run(async () =>
                        {
                            var tokenUserRequestResult = await TokenUserRequest.PutTokenUser(false, cancellationToken);
                            
                            if(tokenUserRequestResult.IsError == false)
                            {
                                /* Grab this user's id and save it in UserSessionService so when we call WirelessHealthServices APIs the 
                                    request can contain the user's account id. */
                                var userInfoResponse = await GetUserInfoRequest.GetUserInfo(cancellationToken);
                                
                                /* Add the user to UserSessionService and Realm via UserSession.SetUserSession */
                                if (userInfoResponse.IsError == false && userInfoResponse.AccountUser != null)
                                {
                                    var userSession = new NorveNex.Models.Security.User.UserSession
                                    {
                                        UserSessionID = userInfoResponse.AccountUser.SessionID,
                                        UserData = userInfoResponse.AccountUser,
                                        AuthenticationLocationID = userInfoResponse.AccountUser.PrimaryAuthenticationLocationID,
                                        Token = refreshTokenResult.AccessToken,
                                        IdentityToken = refreshTokenResult.IdentityToken
                                    };
                                    
                                    // The session is replaced with one built from the fresh
                                    // account data and the new access and identity tokens; the
                                    // NorveNex token is fetched only after that.
                                    UserSession.SetUserSession(userSession, true);
                                    RefreshToken.Save(refreshTokenResult.RefreshToken);

                                    /* Populate/update local values tied to the token */
                                    await GetAndStoreNorveNexToken(cancellationToken);
                                }
                                else
                                {
                                    Log.Error("Token Manager Account Data Refresh Failed: {@Details}", new {userInfoResponse.ErrorMessage, userInfoResponse.StatusCode});
                                }
                            }
                            else
                            {
                                Log.Error("Token Manager, Token User Failed: {@Details}", new {tokenUserRequestResult.ErrorMessage, tokenUserRequestResult.StatusCode});
                            }
                        });
                    }

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // The catch logs a snapshot of the renewal state, and the method then falls
                // through to return false. Reading IsTokenExpired here may load the expiration
                // from the session token.
                var errorAnonymousObject = new
                {
                    HasRefreshToken = !string.IsNullOrWhiteSpace(refreshToken),
                    IsTokenExpired,
                    LoggingOut,
                    Connected = Connectivity.NetworkAccess == NetworkAccess.Internet,
                    RefreshSuccess = refreshTokenResult?.IsError == false,
                    RefreshResultError = refreshTokenResult?.Error ?? "NONE"
                };
                
                Log.Error(ex, "Token Manager failed to Renew Token, Details: {@Details}", errorAnonymousObject);
            }
            finally
            {
                refreshToken = null;
                
                // Releasing here frees the semaphore on every exit after it was acquired,
                // including the early returns.
                RenewTokenLock.Release();
            }

            return false;
        }
        
        public static async Task GetAndStoreNorveNexToken(CancellationToken cancellationToken = default(CancellationToken))
        {
            var norveNexTokenResult = await GetNorveNexTokenRequest.GetNorveNexToken(cancellationToken);

            // Only a successful response with a non-null access_token updates the session.
            // Otherwise the earlier NorveNex token stays and the failure is only logged, since the
            // method returns nothing.
            if (norveNexTokenResult.IsError == false && norveNexTokenResult.ResultsWithData?.Data?.access_token != null)
            {
                UserSession.SetSessionNorveNexToken(norveNexTokenResult.ResultsWithData.Data.access_token);
            }
            else
            {
                Log.Error("Token Manager, NorveNex Token Generation Failed: {@Details}", new
                {
                    ErrorMessage = norveNexTokenResult.ErrorMessage,
                    StatusCode = norveNexTokenResult.StatusCode,
                    IsTokenNull = norveNexTokenResult.ResultsWithData?.Data?.access_token == null
                });
            }
        }

        public static async Task ClearTokensAndSession()
        {
            try
            {
                // Setting LoggingOut first makes any RenewToken that runs during the logout return
                // false and stops ForceLogout from starting a second logout.
                LoggingOut = true;
                var token = UserSession.GetUserSession()?.IdentityToken;
                
                if (!string.IsNullOrEmpty(token))
                {
                    var logoutRequest = new LogoutRequest {IdTokenHint = token, BrowserDisplayMode = DisplayMode.Hidden};
                    // The OIDC end-session call runs only when an identity token exists, in a
                    // hidden browser mode.
                    await Client.LogoutAsync(logoutRequest);
                }
                
                // The same cleanup runs in the catch block, so a failed server logout still clears
                // the stored refresh token and session.
                RefreshToken.Clear();

                UserSession.WipeUserSession();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                RefreshToken.Clear();
                UserSession.WipeUserSession();
            }
            finally
            {
                // With the expiration back at MinValue, the next IsTokenExpired reads the session
                // token again. LoggingOut stays true until UpdateTokenExpiration or Reset clears
                // it.
                TokenExpirationDate = DateTimeOffset.MinValue;
                Token = null;
            }
        }

        public static void Reset()
        {
            // Clears only the in-memory state and the logout flag; the stored session and refresh
            // token are untouched.
            LoggingOut = false;
            TokenExpirationDate = DateTimeOffset.MinValue;
            Token = null;
        }

        static void UpdateToken(string token)
        {
            // Saving to the session first means a later lazy load in IsTokenExpired reads this
            // same token.
            UserSession.SetSessionToken(token);
            UpdateTokenExpiration(token);
        }
        
        /// <summary>
        /// Decode the token and retrieve the expiration
        /// </summary>
        /// <param name="token">Token we'll grab expiration from</param>
        /// <returns>Expiration date/time</returns>
        static DateTimeOffset GetExpiration(string token)
        {
            JwtSecurityToken jwtSecurityToken;
            try
            {
                /* Decode the token and read the values out of it into an object */
                jwtSecurityToken = new JwtSecurityTokenHandler().ReadJwtToken(token);
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine($"Invalid Token. Error: {ex}");
                // Every failure path returns the current time. IsTokenExpired sees that as inside
                // the 30-second padding, so an unreadable token is treated as expired and triggers
                // renewal.
                return DateTimeOffset.Now;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to read JWT. Error: {ex}");
                return DateTimeOffset.Now;
            }

            // A missing exp claim becomes an empty string, which fails the parse below and so also
            // yields the current time.
            var expirationClaim = jwtSecurityToken.Claims.FirstOrDefault(c => c.Type == ExpirationClaimType)?.Value ?? "";
            
            /* The expiration value is in Unix formal, to convert it to a number we need to parse it into an instance of long. */
            if (!long.TryParse(expirationClaim, out var epochExpirationValue))
            {
                return DateTimeOffset.Now;
            }
            
            /* After we retrieve an instance of long value from that expiration value, convert it to a DateTimeOffset */
            try
            {
                // The exp value counts seconds since the Unix epoch; values outside the range
                // DateTimeOffset supports throw and end up as the current time.
                var expiration = DateTimeOffset.FromUnixTimeSeconds(epochExpirationValue);

                return expiration;
            }
            catch
            {
                return DateTimeOffset.Now;
            }
        }

        /// <summary>
        /// Returns the value of the first claim of the given type, or null when the token cannot be
        /// read or has no such claim. ReadJwtToken only decodes, so signature and expiry are not
        /// checked.
        /// </summary>
        public static string GetClaimFromToken(string token, string claimType)
        {
            JwtSecurityToken jwtSecurityToken;
            try
            {
                jwtSecurityToken = new JwtSecurityTokenHandler().ReadJwtToken(token);
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine($"Invalid Token. Error: {ex}");
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to read JWT. Error: {ex}");
                return null;
            }

            if (jwtSecurityToken == null)
            {
                return null;
            }

            var claims = jwtSecurityToken.Claims;
            if (claims == null)
            {
                return null;
            }

            var claim = claims
                .Where(c => c.Type == claimType)
                .FirstOrDefault();

            if (claim == null)
            {
                return null;
            }

            return claim.Value;
        }

        static void ForceLogout()
        {
            // Nothing happens during a maintenance window, when no user is logged in, or when a
            // logout is already under way.
            if (!ServiceStatusManager.InMaintenanceWindow && AccountManager.UserIsLoggedIn && LoggingOut == false)
            {
                // The flag is set before the UI work is queued, so repeated failures in quick
                // succession show the alert only once.
                LoggingOut = true;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await App.Current.MainPage.DisplayAlert(AppResources.ForceLogoutTitle,
                        AppResources.ForceLogoutMessage,
                        AppResources.Dismiss);

                    // The refresh token is cleared only after the user dismisses the alert, just
                    // before the logout navigates to the main menu.
                    RefreshToken.Clear();

                    await AccountManager.Logout("TokenManager.ForceLogout", LogoutNavigateToPage.MainMenu);
                });
            }
        }
        
        /// <summary>
        /// Guards the lazy load of the expiration in IsTokenExpired.
        /// </summary>
        static object UpdateTokenLock = new object();

        /// <summary>
        /// Allows one RenewToken at a time, so parallel requests that find the token expired renew
        /// it once. Later callers see the fresh expiration and return early.
        /// </summary>
        static SemaphoreSlim RenewTokenLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// MinValue means no expiration has been loaded yet.
        /// </summary>
        private static DateTimeOffset TokenExpirationDate = DateTimeOffset.MinValue;

        /// <summary>
        /// True from the start of a logout until a new token arrives or Reset runs; while it is
        /// set, RenewToken returns false and ForceLogout does nothing.
        /// </summary>
        private static bool LoggingOut = false;

        public static string Realm = "norvenex";

        public static string ClientId = "patient-app";

        private static string _authorityUrl = BaseURLManager.Keycloak ?? "";

        private static string _redirectUrl = "norvenexauth://login";

        /// <summary>
        /// offline_access is the OpenID Connect scope that asks for a refresh token, which
        /// RenewToken depends on.
        /// </summary>
        private static string _scope = "openid offline_access profile";
        
        /// <summary>
        /// Shared client used for token refresh, logout and the login browser flow.
        /// </summary>
        public static readonly OidcClient Client = CreateOidcClient();
    }
}
