// Stand-in for the sign-in service: a plain OpenID Connect provider for the app's authorization
// code flow (with PKCE). Its sign-in page offers the store's active system users; there is no
// password. Its tokens are unsigned: the app reads the id token straight from the token endpoint,
// and the API stand-in does not check them.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;

namespace DorsaBex.Stubs;

public static class SignInEndpoints
{
    private record CodeGrant(Guid SystemUserKey, string ClientId, string RedirectUri, string CodeChallenge, string? Nonce);

    private static readonly ConcurrentDictionary<string, CodeGrant> Codes = new();
    private static readonly ConcurrentDictionary<string, Guid> AccessTokens = new();

    public static void Map(WebApplication app)
    {
        app.MapGet("/.well-known/openid-configuration", (HttpRequest request) =>
        {
            var issuer = Issuer(request);
            return Results.Json(new Dictionary<string, object>
            {
                ["issuer"] = issuer,
                ["authorization_endpoint"] = $"{issuer}/connect/authorize",
                ["token_endpoint"] = $"{issuer}/connect/token",
                ["userinfo_endpoint"] = $"{issuer}/connect/userinfo",
                ["end_session_endpoint"] = $"{issuer}/connect/endsession",
                ["response_types_supported"] = new[] { "code" },
                ["subject_types_supported"] = new[] { "public" },
                ["id_token_signing_alg_values_supported"] = new[] { "none" },
                ["code_challenge_methods_supported"] = new[] { "S256" },
                ["scopes_supported"] = new[] { "openid", "profile" }
            });
        });

        // Without a chosen user, lists the active users to choose from; with one, sends the
        // browser back to the app with a one-time code.
        app.MapGet("/connect/authorize", (HttpRequest request, Store store) =>
        {
            var query = request.Query;
            // Unlike OAuth, which sends these errors back to a valid redirect_uri, this answers
            // 400 itself; client_id and redirect_uri are not checked against any registration, and
            // code_challenge_method is not read, so the challenge is always checked as S256, where
            // PKCE takes a missing method as plain.
            if (query["response_type"] != "code" || string.IsNullOrEmpty(query["redirect_uri"]) || string.IsNullOrEmpty(query["code_challenge"]))
            {
                return Results.BadRequest("Only the authorization code flow with PKCE is offered.");
            }

            // The stand-in keeps no session, so a silent sign-in (prompt=none) always needs the user.
            if (query["prompt"] == "none")
            {
                return Results.Redirect(QueryHelpers.AddQueryString(query["redirect_uri"]!,
                    new Dictionary<string, string?> { ["error"] = "login_required", ["state"] = query["state"] }));
            }

            if (!Guid.TryParse(query["user"], out var systemUserKey))
            {
                var carried = string.Concat(query.Select(parameter =>
                    $"<input type=\"hidden\" name=\"{Encode(parameter.Key)}\" value=\"{Encode(parameter.Value)}\" />"));
                var choices = string.Concat(store.SystemUsers.Where(user => user.Active).Select(user =>
                    $"<p><button name=\"user\" value=\"{user.SystemUserKey}\">{Encode(user.Name)}</button> {Encode(user.EmailAddress)}</p>"));
                return Results.Content(
                    $"<!DOCTYPE html><html><head><title>Sign in</title></head><body><h1>Sign in to DorsaBex</h1>" +
                    $"<p>Choose the account to sign in as.</p><form method=\"get\">{carried}{choices}</form></body></html>",
                    "text/html");
            }

            if (store.FindUser(systemUserKey) is not { Active: true })
            {
                return Results.BadRequest("That account cannot sign in.");
            }

            var code = NewSecret();
            Codes[code] = new CodeGrant(systemUserKey, query["client_id"]!, query["redirect_uri"]!, query["code_challenge"]!, query["nonce"]);
            return Results.Redirect(QueryHelpers.AddQueryString(query["redirect_uri"]!,
                new Dictionary<string, string?> { ["code"] = code, ["state"] = query["state"] }));
        });

        app.MapPost("/connect/token", async (HttpRequest request, Store store) =>
        {
            var form = await request.ReadFormAsync();
            // Every failure gives invalid_grant, including a grant_type other than
            // authorization_code, for which OAuth uses unsupported_grant_type; a code does not
            // expire until it is used.
            if (form["grant_type"] != "authorization_code"
                || !Codes.TryRemove(form["code"].ToString(), out var grant)
                || grant.ClientId != form["client_id"] || grant.RedirectUri != form["redirect_uri"]
                || Base64UrlTextEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString()))) != grant.CodeChallenge
                || store.FindUser(grant.SystemUserKey) is not { Active: true } user)
            {
                return Results.Json(new { error = "invalid_grant" }, statusCode: StatusCodes.Status400BadRequest);
            }

            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var idToken = Claims(user, store);
            idToken["iss"] = Issuer(request);
            idToken["aud"] = grant.ClientId;
            idToken["iat"] = now;
            idToken["exp"] = now + 3600;
            if (grant.Nonce is not null)
            {
                idToken["nonce"] = grant.Nonce;
            }

            var accessToken = NewSecret();
            // Access tokens are never removed or timed out here, though expires_in says 3600
            // seconds.
            AccessTokens[accessToken] = user.SystemUserKey;
            return Results.Json(new Dictionary<string, object>
            {
                ["id_token"] = $"{Base64UrlTextEncoder.Encode(JsonSerializer.SerializeToUtf8Bytes(new { alg = "none", typ = "JWT" }))}." +
                               $"{Base64UrlTextEncoder.Encode(JsonSerializer.SerializeToUtf8Bytes(idToken))}.",
                ["access_token"] = accessToken,
                ["token_type"] = "Bearer",
                ["expires_in"] = 3600,
                ["scope"] = "openid profile"
            });
        });

        app.MapGet("/connect/userinfo", (HttpRequest request, Store store) =>
            AccessTokens.TryGetValue(request.Headers.Authorization.ToString().Replace("Bearer ", ""), out var systemUserKey)
            && store.FindUser(systemUserKey) is { } user
                ? Results.Json(Claims(user, store))
                : Results.Unauthorized());

        app.MapGet("/connect/endsession", (HttpRequest request) =>
        {
            // Any post_logout_redirect_uri is followed without matching it to a registered one,
            // and id_token_hint is ignored, unlike OpenID Connect logout.
            var returnTo = request.Query["post_logout_redirect_uri"].ToString();
            return string.IsNullOrEmpty(returnTo)
                ? Results.Content("You are signed out.")
                : Results.Redirect(QueryHelpers.AddQueryString(returnTo, "state", request.Query["state"].ToString()));
        });
    }

    /// <summary>
    /// What the app learns of the user: name, email, every role (one array) and systemUserKey.
    /// </summary>
    private static Dictionary<string, object> Claims(SystemUser user, Store store) => new()
    {
        ["sub"] = user.SystemUserKey.ToString(),
        ["name"] = user.Name,
        ["email"] = user.EmailAddress,
        ["role"] = store.RoleNames(user),
        ["systemUserKey"] = user.SystemUserKey.ToString()
    };

    private static string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    private static string NewSecret() => Base64UrlTextEncoder.Encode(RandomNumberGenerator.GetBytes(32));

    private static string Encode(string? text) => WebUtility.HtmlEncode(text);
}
