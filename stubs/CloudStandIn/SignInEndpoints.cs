// CloudStandIn sign-in part: a plain stand-in for the identity (sign-in) service the client signs in with.
// OpenID-style discovery document, an authorize endpoint that approves at once (no user, no consent) and
// redirects to the client's loopback redirect_uri with a code and the state, a token endpoint that checks
// the PKCE verifier, issues opaque access and refresh tokens, rotates the refresh token on each use and
// refuses a revoked or already used one. Tokens live in memory only.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CloudStandIn;

public static class SignInEndpoints
{
    public const string AuthorizePath = "/connect/authorize";
    public const string TokenPath = "/connect/token";

    private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(5);
    private static readonly TimeSpan AccessTokenLifetime = TimeSpan.FromMinutes(10);

    private sealed record PendingCode(string ClientId, string RedirectUri, string Challenge, DateTime ExpiresUtc);

    // Static, so the gateway part and tests can check tokens without a handle on the server.
    private static readonly ConcurrentDictionary<string, PendingCode> Codes = new();
    private static readonly ConcurrentDictionary<string, string> RefreshTokens = new();   // token -> client id
    private static readonly ConcurrentDictionary<string, DateTime> AccessTokens = new();  // token -> expiry (UTC)

    public static void Map(WebApplication app, StandInOptions options)
    {
        app.MapGet("/.well-known/openid-configuration", (HttpRequest request) =>
        {
            var issuer = $"{request.Scheme}://{request.Host}";
            return Results.Json(new Dictionary<string, object>
            {
                ["issuer"] = issuer,
                ["authorization_endpoint"] = issuer + AuthorizePath,
                ["token_endpoint"] = issuer + TokenPath,
                ["response_types_supported"] = new[] { "code" },
                ["grant_types_supported"] = new[] { "authorization_code", "refresh_token" },
                ["code_challenge_methods_supported"] = new[] { "S256" },
            });
        });
        app.MapGet(AuthorizePath, Authorize);
        app.MapPost(TokenPath, TokenAsync);
    }

    /// <summary>True for an access token this stand-in issued that has not expired or been revoked.</summary>
    public static bool IsValidAccessToken(string? token)
        => token is not null && AccessTokens.TryGetValue(token, out var expires) && expires > DateTime.UtcNow;

    /// <summary>Revokes a refresh token, as a user signing out elsewhere would; true when it was live.</summary>
    public static bool RevokeRefreshToken(string refreshToken) => RefreshTokens.TryRemove(refreshToken, out _);

    private static IResult Authorize(HttpRequest request)
    {
        var q = request.Query;
        string redirectUri = q["redirect_uri"].ToString(), state = q["state"].ToString();

        // Only a loopback http callback is accepted: the code must not leave the machine.
        if (!Uri.TryCreate(redirectUri, UriKind.Absolute, out var redirect) || redirect.Scheme != "http" || !redirect.IsLoopback)
            return Results.BadRequest("redirect_uri must be an http loopback address");

        string? error = q["response_type"] != "code" ? "unsupported_response_type"
            : string.IsNullOrEmpty(q["client_id"]) || string.IsNullOrEmpty(q["code_challenge"]) || q["code_challenge_method"] != "S256"
                ? "invalid_request" : null;

        var answer = error is null ? "code=" + Uri.EscapeDataString(NewCode(q["client_id"]!, redirectUri, q["code_challenge"]!)) : "error=" + error;
        if (!string.IsNullOrEmpty(state))
            answer += "&state=" + Uri.EscapeDataString(state);
        return Results.Redirect(redirectUri + (redirectUri.Contains('?') ? "&" : "?") + answer);
    }

    private static string NewCode(string clientId, string redirectUri, string challenge)
    {
        var code = NewToken();
        Codes[code] = new PendingCode(clientId, redirectUri, challenge, DateTime.UtcNow + CodeLifetime);
        return code;
    }

    private static async Task<IResult> TokenAsync(HttpRequest request)
    {
        if (!request.HasFormContentType)
            return Error("invalid_request");
        var form = await request.ReadFormAsync();
        string clientId = form["client_id"].ToString();

        switch (form["grant_type"].ToString())
        {
            case "authorization_code":
                // A code is redeemed once: removing it first refuses a replay even with the right verifier.
                if (!Codes.TryRemove(form["code"].ToString(), out var pending) || pending.ExpiresUtc < DateTime.UtcNow
                    || pending.ClientId != clientId || pending.RedirectUri != form["redirect_uri"].ToString())
                    return Error("invalid_grant");
                var verifier = form["code_verifier"].ToString();
                var challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)))
                    .TrimEnd('=').Replace('+', '-').Replace('/', '_');
                if (verifier.Length < 43 || challenge != pending.Challenge)
                    return Error("invalid_grant");
                return Issue(clientId);

            case "refresh_token":
                // Rotation: the presented token is consumed, so a reused (or revoked) one is unknown.
                if (!RefreshTokens.TryRemove(form["refresh_token"].ToString(), out var owner) || owner != clientId)
                    return Error("invalid_grant");
                return Issue(clientId);

            default:
                return Error("unsupported_grant_type");
        }
    }

    private static IResult Issue(string clientId)
    {
        string access = NewToken(), refresh = NewToken();
        AccessTokens[access] = DateTime.UtcNow + AccessTokenLifetime;
        RefreshTokens[refresh] = clientId;
        return Results.Json(new Dictionary<string, object>
        {
            ["access_token"] = access,
            ["token_type"] = "Bearer",
            ["expires_in"] = (int)AccessTokenLifetime.TotalSeconds,
            ["refresh_token"] = refresh,
            ["scope"] = "openid offline_access",
        });
    }

    private static IResult Error(string error)
        => Results.Json(new Dictionary<string, string> { ["error"] = error }, statusCode: StatusCodes.Status400BadRequest);

    private static string NewToken()
        => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
