// Stand-in for the app's back end: plain sign-in and web pages (Keycloak OIDC, Lorriria, patient portal view, password reset page).
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace NorveNex.Server;

public static class SignInRoutes
{
    static string E(string s) => WebUtility.HtmlEncode(s ?? "");

    static string Page(string title, string body) =>
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\"><title>{E(title)}</title></head><body><h1>{E(title)}</h1>{body}</body></html>";

    /// <summary>Keycloak stand-in (realm "norvenex", public client "patient-app"): discovery, keys, a sign-in page, token (code, refresh and password grants).</summary>
    public static void MapKeycloak(RouteGroupBuilder kc, State s)
    {
        const string oidc = "/protocol/openid-connect";
        string Authority(HttpRequest r) => s.Issuer = $"{r.Scheme}://{r.Host}{r.PathBase}/keycloak";

        kc.MapGet("/.well-known/openid-configuration", (HttpRequest r) =>
        {
            string root = Authority(r);
            return Web.Json(new
            {
                issuer = root, authorization_endpoint = root + oidc + "/auth", token_endpoint = root + oidc + "/token", userinfo_endpoint = root + oidc + "/userinfo",
                end_session_endpoint = root + oidc + "/logout", jwks_uri = root + oidc + "/certs",
                response_types_supported = new[] { "code" }, grant_types_supported = new[] { "authorization_code", "refresh_token", "password" },
                subject_types_supported = new[] { "public" }, id_token_signing_alg_values_supported = new[] { "RS256" },
                scopes_supported = new[] { "openid", "offline_access", "profile", "email" }, code_challenge_methods_supported = new[] { "S256", "plain" },
                token_endpoint_auth_methods_supported = new[] { "none" },
            });
        });

        kc.MapGet(oidc + "/certs", () => Web.Json(s.Jwks()));

        // The sign-in page is shown for any client_id and redirect_uri in this stub. Keycloak
        // first checks both against the realm's registered client and shows an error page when
        // they don't match.
        kc.MapGet(oidc + "/auth", (HttpRequest r) => Web.Html(LoginForm(r.Query.ToDictionary(q => q.Key, q => q.Value.ToString()), null)));

        kc.MapPost(oidc + "/auth", async (HttpRequest r) =>
        {
            var form = (await r.ReadFormAsync()).ToDictionary(f => f.Key, f => f.Value.ToString());
            var a = s.AccountByName(form.GetValueOrDefault("username"));
            if (a == null || !State.CheckPassword(a, form.GetValueOrDefault("password")))
                return Web.Html(LoginForm(form, "Invalid username or password."), 401);
            string code = State.Token();
            s.AuthCodes[code] = new JsonObject
            {
                ["account"] = a.GlobalUserID.ToString(), ["redirect_uri"] = form.GetValueOrDefault("redirect_uri"), ["nonce"] = form.GetValueOrDefault("nonce"),
                ["code_challenge"] = form.GetValueOrDefault("code_challenge"), ["code_challenge_method"] = form.GetValueOrDefault("code_challenge_method"),
                ["expires"] = DateTimeOffset.UtcNow.AddMinutes(5).ToUnixTimeSeconds(),
            };
            string target = form.GetValueOrDefault("redirect_uri") ?? "norvenexauth://login";
            string sep = target.Contains('?') ? "&" : "?";
            return Results.Redirect($"{target}{sep}code={Uri.EscapeDataString(code)}&state={Uri.EscapeDataString(form.GetValueOrDefault("state") ?? "")}");
        });

        kc.MapPost(oidc + "/token", async (HttpRequest r) =>
        {
            Authority(r);
            // No client_id is read from the form, so any client or none is accepted in this stub.
            // Keycloak rejects a token request from a client the realm does not know.
            var form = (await r.ReadFormAsync()).ToDictionary(f => f.Key, f => f.Value.ToString());
            IResult Fail(string error, string description) => Web.Json(new { error, error_description = description }, 400);
            Account a;
            Session session;
            string nonce = null;
            switch (form.GetValueOrDefault("grant_type"))
            {
                case "authorization_code":
                    if (!s.AuthCodes.Remove(form.GetValueOrDefault("code") ?? "", out var grant) || grant.Int("expires") < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                        return Fail("invalid_grant", "Code not valid");
                    // The redirect_uri kept with the code is never compared with the one sent to
                    // this endpoint in this stub. Keycloak answers invalid_grant when the two
                    // differ.
                    if (grant.Str("code_challenge") is string challenge)
                    {
                        string verifier = form.GetValueOrDefault("code_verifier") ?? "";
                        string expected = grant.Str("code_challenge_method") == "plain" ? verifier : State.B64(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
                        if (expected != challenge) return Fail("invalid_grant", "PKCE verification failed");
                    }
                    a = s.AccountById(grant.Guid("account"));
                    if (a == null) return Fail("invalid_grant", "Account not found");
                    session = s.NewSession(a);
                    nonce = grant.Str("nonce");
                    break;
                case "refresh_token":
                    session = s.Sessions.Values.FirstOrDefault(x => x.RefreshToken == form.GetValueOrDefault("refresh_token") && x.RefreshExpires > DateTimeOffset.UtcNow);
                    a = s.AccountById(session?.AccountId);
                    if (a == null) return Fail("invalid_grant", "Token is not active");
                    session.RefreshToken = State.Token();
                    break;
                case "password":
                    a = s.AccountByName(form.GetValueOrDefault("username"));
                    if (a == null || !State.CheckPassword(a, form.GetValueOrDefault("password"))) return Fail("invalid_grant", "Invalid user credentials");
                    session = s.NewSession(a);
                    break;
                default:
                    return Fail("unsupported_grant_type", "Unsupported grant type");
            }
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // A refresh_token grant gives no id_token in this stub. Keycloak issues a new id_token
            // on refresh when the granted scope includes openid.
            string idToken = form.GetValueOrDefault("grant_type") == "refresh_token" ? null : s.Sign(new JsonObject
            {
                ["iss"] = s.Issuer, ["sub"] = a.GlobalUserID.ToString(), ["aud"] = "patient-app", ["iat"] = now, ["exp"] = now + s.Config.TokenLifetimeMinutes * 60L,
                ["nonce"] = nonce, ["sid"] = session.Sid, ["email"] = a.Email, ["preferred_username"] = a.Username,
            });
            return Web.Json(new
            {
                access_token = s.AccessToken(a, session), token_type = "Bearer", expires_in = s.Config.TokenLifetimeMinutes * 60,
                refresh_token = session.RefreshToken, refresh_expires_in = s.Config.RefreshTokenLifetimeDays * 86400, id_token = idToken,
                scope = "openid offline_access profile", session_state = session.Sid,
            });
        });

        kc.MapGet(oidc + "/userinfo", (HttpRequest r) =>
        {
            var a = s.Caller(r);
            return a == null ? Web.Json(new { error = "invalid_token" }, 401) : Web.Json(new
            {
                sub = a.GlobalUserID.ToString(), preferred_username = a.Username, email = a.Email, email_verified = a.EmailValidated,
                given_name = a.FirstName, family_name = a.LastName, name = $"{a.FirstName} {a.LastName}".Trim(),
            });
        });

        kc.MapGet(oidc + "/logout", (HttpRequest r) =>
        {
            if (s.Verify(r.Query("id_token_hint")) is JsonObject claims) s.Sessions.Remove(claims.Str("sid") ?? "");
            return r.Query("post_logout_redirect_uri") is string back ? Results.Redirect(back) : Web.Html(Page("Signed out", "<p>You are signed out.</p>"));
        });
    }

    static string LoginForm(Dictionary<string, string> fields, string error)
    {
        var hidden = new StringBuilder();
        foreach (var k in new[] { "client_id", "redirect_uri", "state", "nonce", "code_challenge", "code_challenge_method", "scope", "response_type" })
            if (fields.TryGetValue(k, out var v)) hidden.Append($"<input type=\"hidden\" name=\"{k}\" value=\"{E(v)}\">");
        return Page("Sign in", (error == null ? "" : $"<p role=\"alert\">{E(error)}</p>") +
            $"<form method=\"post\">{hidden}<label>Username <input name=\"username\" value=\"{E(fields.GetValueOrDefault("username"))}\"></label>" +
            "<label>Password <input name=\"password\" type=\"password\"></label><button type=\"submit\">Sign in</button></form>");
    }

    public static void MapPages(WebApplication app, State s)
    {
        // Lorriria web messaging: a plain page that says who the access token signs in.
        app.MapGet("/lorriria", (HttpRequest r) =>
        {
            var claims = s.Verify(r.Query("access_token"));
            var a = claims == null ? null : s.AccountById(claims.Guid("sub"));
            return a == null
                ? Web.Html(Page("Lorriria messaging", "<p>Your session has ended. Please sign in again from the app.</p>"), 401)
                : Web.Html(Page("Lorriria messaging", $"<p>Signed in as {E(a.FirstName)} {E(a.LastName)} ({E(a.Username)}).</p><p>View: {E(r.Query("viewMode") ?? "Patient")}</p>"));
        });

        // Patient portal consolidated view of a message's file group.
        app.MapGet("/portal/consolidatedview/{fileGroupId}", (HttpRequest r, string fileGroupId) =>
        {
            var a = s.Caller(r);
            var messages = s.Messages.Where(m => string.Equals(m.Json.Str("FileGroupID"), fileGroupId, StringComparison.OrdinalIgnoreCase)
                                                 && (a == null || s.CanSee(a, m.Dei, m.AboutPersonID))).ToList();
            string body = messages.Any()
                ? string.Concat(messages.Select(m => $"<article><p>{E(m.Json.Str("Body"))}</p><ul>{string.Concat(m.Json.Objs("Attachments").Select(x => $"<li>{E(x.Str("AttachmentFileName"))}</li>"))}</ul></article>"))
                : "<p>No documents were found for this link.</p>";
            return Web.Html(Page("Your documents", body), messages.Any() ? 200 : 404);
        });

        // The page an e-mailed reset link opens.
        app.MapGet("/services/Account/ResetPassword", (HttpRequest r) =>
            Web.Html(ResetForm(r.Query("token"), s.ResetTokens.TryGetValue(r.Query("token") ?? "", out var t) && t.Expires > DateTimeOffset.UtcNow ? null : "This link has expired.")));

        app.MapPost("/services/Account/ResetPassword", async (HttpRequest r) =>
        {
            var form = await r.ReadFormAsync();
            string token = form["token"], password = form["password"];
            if (!s.ResetTokens.TryGetValue(token ?? "", out var t) || t.Expires < DateTimeOffset.UtcNow || s.AccountById(t.AccountId) is not Account a)
                return Web.Html(ResetForm(token, "This link has expired."), 400);
            if (password != form["confirm"]) return Web.Html(ResetForm(token, "The passwords do not match."), 400);
            if (s.BreaksPasswordRules(password, a.Username) is string broken) return Web.Html(ResetForm(token, broken), 400);
            State.SetPassword(a, password);
            s.ResetTokens.Remove(token);
            s.EndSessions(a.GlobalUserID);
            return Web.Html(Page("Password changed", $"<p>The password of {E(a.Username)} was changed. Sign in with it in the app.</p>"));
        });
    }

    static string ResetForm(string token, string error) => Page("Reset your password",
        (error == null ? "" : $"<p role=\"alert\">{E(error)}</p>") +
        $"<form method=\"post\"><input type=\"hidden\" name=\"token\" value=\"{E(token)}\"><label>New password <input name=\"password\" type=\"password\"></label>" +
        "<label>Confirm <input name=\"confirm\" type=\"password\"></label><button type=\"submit\">Save</button></form>");
}
