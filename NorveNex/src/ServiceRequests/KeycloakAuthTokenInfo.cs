/*
 * Describes how TokenManager.AddKeycloakToken attaches a token to a request: the header name, the
 * text placed before the token, and whether the Keycloak access token or the NorveNex token is
 * sent. The main constructor defaults to the Authorization header with the Bearer prefix.
 */
namespace NorveNex.ServiceRequests
{
    public class KeycloakAuthTokenInfo
    {
        public const string AuthHeader = "Authorization";

        public const string Bearer = "Bearer ";

        public bool IncludeToken { get; set; } = false;

        public string HeaderKey { get; set; }

        public string Prefix { get; set; }
        public AuthTokenType TokenType { get; set; }

        public enum AuthTokenType
        {
            Keycloak = 1,
            NorveNex = 2
        }
        
        public KeycloakAuthTokenInfo(bool includeToken, AuthTokenType type = AuthTokenType.Keycloak, string headerKey = AuthHeader, string prefix = Bearer)
        {
            this.IncludeToken = includeToken;
            this.HeaderKey = headerKey;
            this.Prefix = prefix;
            this.TokenType = type;
        }

        /// <summary>
        /// Leaves HeaderKey and Prefix null and TokenType at zero, which matches neither enum
        /// member.
        /// </summary>
        public KeycloakAuthTokenInfo()
        {
        }
    }
}
