using ObneFen.Cloud.Auth.Interfaces;
using ObneFen.Cloud.Auth.Sessions;

using Serilog;

using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ObneFen.Cloud.Auth;

/// <summary>
/// Keeps the signed-in user's tokens: the interactive browser login (authorization code with
/// PKCE and state, received on a loopback callback), the access token every connection asks
/// for, its refresh with refresh-token rotation, and the session kept between launches.
/// </summary>
/// <remarks>
/// The identity service is found through its discovery document at the identity URL. The
/// refresh token and the token endpoint are what <see cref="SaveSession"/> stores, so a
/// restore needs no discovery.
/// </remarks>
public sealed class TokenService
{
	#region Constructors

	/// <summary>
	/// Initializes a token service holding no session.
	/// </summary>
	/// <param name="clientId">OAuth client id (the <c>OidcClientId</c> setting).</param>
	/// <param name="callbackListenerFactory">Creates the callback listener of each interactive attempt.</param>
	/// <param name="logger">Logger.</param>
	public TokenService(string? clientId, IAuthorizationCallbackListenerFactory callbackListenerFactory, ILogger logger)
	{
		ClientId                  = clientId;
		m_callbackListenerFactory = callbackListenerFactory;
		m_logger                  = logger;
	}

	#endregion

	#region Events

	/// <summary>
	/// Raised when the identity service handed out a new refresh token; the session should be saved again.
	/// </summary>
	public event Action? RefreshTokenRotated;

	/// <summary>
	/// Raised when the identity service refused the refresh token; the user has to sign in again.
	/// </summary>
	public event Action? ReauthenticationRequired;

	#endregion

	#region Methods

	/// <summary>
	/// Signs in interactively: opens the identity service's authorize page through
	/// <see cref="BrowserLauncher"/>, waits for the code on a loopback callback and exchanges it for tokens.
	/// </summary>
	/// <param name="identityUrl">Identity service base URL (the discovery document is below it).</param>
	/// <param name="cancellationToken">Abandons the attempt.</param>
	/// <returns>True when tokens were obtained; otherwise <see cref="LastInteractiveFailureText"/> says why.</returns>
	public async Task<bool> LoginInteractiveAsync(string? identityUrl, CancellationToken cancellationToken = default)
	{
		LastInteractiveFailureText = null;

		if (string.IsNullOrWhiteSpace(identityUrl))
			return FailInteractive("The identity service address is not set.");

		if (string.IsNullOrWhiteSpace(ClientId))
			return FailInteractive("The sign-in client id is not set.");

		if (BrowserLauncher is not { } launchBrowser)
			return FailInteractive("No browser is available for sign-in.");

		using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
		timeout.CancelAfter(INTERACTIVE_TIMEOUT);

		try
		{
			(string authorizationEndpoint, string tokenEndpoint) = await DiscoverAsync(identityUrl.Trim(), timeout.Token).ConfigureAwait(false);

			using IAuthorizationCallbackListener listener = m_callbackListenerFactory.Create();
			string redirectUri = listener.Start();

			// PKCE (S256) binds the code to this process; the state binds the callback to this attempt.
			string verifier  = RandomToken(32);
			string challenge = Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
			string state     = RandomToken(16);

			string authorizeUrl = authorizationEndpoint + (authorizationEndpoint.Contains('?') ? "&" : "?") + Query(new()
			{
				["response_type"]         = "code",
				["client_id"]             = ClientId,
				["redirect_uri"]          = redirectUri,
				["scope"]                 = SCOPE,
				["state"]                 = state,
				["code_challenge"]        = challenge,
				["code_challenge_method"] = "S256",
			});

			// The wait starts before the browser is launched, so a launcher that only returns once
			// the redirect has been answered cannot deadlock the attempt.
			Task<AuthorizationCallback> callbackTask = listener.WaitForCallbackAsync(timeout.Token);

			m_logger.Information("Opening the browser for sign-in at {AuthorizationEndpoint}", authorizationEndpoint);
			await launchBrowser(authorizeUrl).ConfigureAwait(false);

			AuthorizationCallback callback = await callbackTask.ConfigureAwait(false);

			if (callback.Error is not null)
				return FailInteractive($"The identity service refused the sign-in ({callback.Error}).");

			if (!string.Equals(callback.State, state, StringComparison.Ordinal))
				return FailInteractive("The sign-in answer does not belong to this attempt.");

			if (string.IsNullOrEmpty(callback.Code))
				return FailInteractive("The identity service returned no authorization code.");

			(TokenOutcome outcome, TokenReply? reply, string? error) = await RequestTokensAsync(tokenEndpoint, new()
			{
				["grant_type"]    = "authorization_code",
				["code"]          = callback.Code,
				["redirect_uri"]  = redirectUri,
				["client_id"]     = ClientId,
				["code_verifier"] = verifier,
			}, timeout.Token).ConfigureAwait(false);

			if (outcome != TokenOutcome.Accepted)
				return FailInteractive(outcome == TokenOutcome.Refused
					? $"The identity service refused the authorization code ({error})."
					: $"The identity service could not be reached ({error}).");

			await m_gate.WaitAsync(CancellationToken.None).ConfigureAwait(false);

			try
			{
				m_tokenEndpoint = tokenEndpoint;
				m_refreshToken  = null;
				m_lastLoginUtc  = DateTime.UtcNow.ToString("O");
				ApplyReply(reply!);
			}
			finally
			{ m_gate.Release(); }

			m_logger.Information("Signed in interactively");
			return true;
		}
		catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
		{
			return FailInteractive("The sign-in was not completed in time.");
		}
		catch (OperationCanceledException)
		{
			return FailInteractive("The sign-in was cancelled.");
		}
		catch (Exception exception)
		{
			m_logger.Warning(exception, "Interactive sign-in failed");
			return FailInteractive($"Sign-in failed: {exception.Message}");
		}
	}

	/// <summary>
	/// Gets a valid access token, refreshing it when it has expired.
	/// </summary>
	/// <returns>The access token, or null when signed out, refused or the service is unreachable.</returns>
	public async Task<string?> GetTokenAsync()
	{
		if (CurrentAccessToken() is { } token)
			return token;

		// One refresh at a time: with rotation a second refresh with the same token would be
		// refused as a reuse.
		await m_gate.WaitAsync().ConfigureAwait(false);

		try
		{
			if (CurrentAccessToken() is { } refreshedMeanwhile)
				return refreshedMeanwhile;

			if (m_refreshToken is null || m_tokenEndpoint is null)
				return null;

			return await RefreshLockedAsync().ConfigureAwait(false) == SessionRestoreResult.Restored ? m_accessToken : null;
		}
		finally
		{ m_gate.Release(); }
	}

	/// <summary>
	/// Restores the stored session.
	/// </summary>
	/// <returns>True when the session was restored.</returns>
	public async Task<bool> TryRestoreSessionAsync(SessionPolicy policy, SessionStore sessionStore)
	{ return await TryRestoreSessionDetailedAsync(policy, sessionStore).ConfigureAwait(false) == SessionRestoreResult.Restored; }

	/// <summary>
	/// Restores the stored session by redeeming its refresh token.
	/// </summary>
	/// <returns>Restored, no session, invalid (refused; <see cref="ReauthenticationRequired"/> raised) or a transient failure.</returns>
	public async Task<SessionRestoreResult> TryRestoreSessionDetailedAsync(SessionPolicy policy, SessionStore sessionStore)
	{
		if (policy == SessionPolicy.SessionOnly)
			return SessionRestoreResult.NoSession;

		StoredSession? stored = sessionStore.Load();

		if (stored is null || string.IsNullOrEmpty(stored.RefreshToken) || string.IsNullOrEmpty(stored.TokenEndpoint))
			return SessionRestoreResult.NoSession;

		await m_gate.WaitAsync().ConfigureAwait(false);

		try
		{
			m_refreshToken  = stored.RefreshToken;
			m_tokenEndpoint = stored.TokenEndpoint;
			m_lastLoginUtc  = stored.LastLoginUtc;
			m_accessToken   = null;

			SessionRestoreResult result = await RefreshLockedAsync().ConfigureAwait(false);
			m_logger.Information("Stored session restore: {Result}", result);
			return result;
		}
		finally
		{ m_gate.Release(); }
	}

	/// <summary>
	/// Saves the current session (refresh token, token endpoint, last login) to the store, or
	/// clears the store when the policy keeps no session.
	/// </summary>
	public void SaveSession(SessionPolicy policy, SessionStore sessionStore)
	{
		if (policy == SessionPolicy.SessionOnly)
		{
			sessionStore.Clear();
			return;
		}

		// A service that issued no refresh token leaves nothing worth restoring.
		if (m_refreshToken is not { Length: > 0 } refreshToken || m_tokenEndpoint is null)
			return;

		sessionStore.Save(new StoredSession
		{
			RefreshToken  = refreshToken,
			TokenEndpoint = m_tokenEndpoint,
			LastLoginUtc  = m_lastLoginUtc ?? string.Empty,
		});
	}

	/// <summary>
	/// Forgets the tokens held in memory and clears the store.
	/// </summary>
	public void ClearSession(SessionStore sessionStore)
	{
		m_accessToken  = null;
		m_refreshToken = null;
		sessionStore.Clear();
	}

	private string? CurrentAccessToken()
	{
		string? token = m_accessToken;
		return token is not null && DateTime.UtcNow < m_accessTokenRenewUtc ? token : null;
	}

	/// <summary>
	/// Redeems the refresh token; the caller holds the gate.
	/// </summary>
	private async Task<SessionRestoreResult> RefreshLockedAsync()
	{
		Dictionary<string, string> form = new()
		{
			["grant_type"]    = "refresh_token",
			["refresh_token"] = m_refreshToken!,
		};

		if (!string.IsNullOrWhiteSpace(ClientId))
			form["client_id"] = ClientId;

		(TokenOutcome outcome, TokenReply? reply, string? error) = await RequestTokensAsync(m_tokenEndpoint!, form, CancellationToken.None).ConfigureAwait(false);

		if (outcome == TokenOutcome.Unreachable)
		{
			m_logger.Warning("Token refresh failed, the identity service is unreachable: {Error}", error);
			return SessionRestoreResult.TransientFailure;
		}

		if (outcome == TokenOutcome.Refused)
		{
			m_logger.Warning("The identity service refused the refresh token ({Error}); re-authentication required", error);
			m_accessToken  = null;
			m_refreshToken = null;
			ReauthenticationRequired?.Invoke();
			return SessionRestoreResult.Invalid;
		}

		string? previous = m_refreshToken;
		ApplyReply(reply!);

		if (!string.Equals(previous, m_refreshToken, StringComparison.Ordinal))
			RefreshTokenRotated?.Invoke();

		return SessionRestoreResult.Restored;
	}

	private void ApplyReply(TokenReply reply)
	{
		// The token counts as expired a little early, so a connection never presents one that
		// lapses in flight.
		m_accessTokenRenewUtc = DateTime.UtcNow.AddSeconds(Math.Max(0, reply.ExpiresInSeconds - EXPIRY_MARGIN_SECONDS));
		m_accessToken         = reply.AccessToken;

		// A reply without a refresh token keeps the current one (no rotation).
		if (!string.IsNullOrEmpty(reply.RefreshToken))
			m_refreshToken = reply.RefreshToken;
	}

	private async Task<(string AuthorizationEndpoint, string TokenEndpoint)> DiscoverAsync(string identityUrl, CancellationToken cancellationToken)
	{
		string url = identityUrl.TrimEnd('/') + DISCOVERY_PATH;
		using HttpResponseMessage response = await s_http.GetAsync(url, cancellationToken).ConfigureAwait(false);
		response.EnsureSuccessStatusCode();

		using JsonDocument document = JsonDocument.Parse(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
		string? authorizationEndpoint = ReadString(document.RootElement, "authorization_endpoint");
		string? tokenEndpoint         = ReadString(document.RootElement, "token_endpoint");

		if (string.IsNullOrEmpty(authorizationEndpoint) || string.IsNullOrEmpty(tokenEndpoint))
			throw new InvalidOperationException("The identity service's discovery document names no authorization or token endpoint.");

		return (authorizationEndpoint, tokenEndpoint);
	}

	private async Task<(TokenOutcome Outcome, TokenReply? Reply, string? Error)> RequestTokensAsync(
		string tokenEndpoint, Dictionary<string, string> form, CancellationToken cancellationToken)
	{
		try
		{
			using FormUrlEncodedContent content  = new(form);
			using HttpResponseMessage   response = await s_http.PostAsync(tokenEndpoint, content, cancellationToken).ConfigureAwait(false);
			string body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

			// 400 and 401 are the token endpoint's answers to a refused grant or client; any other
			// failure says nothing about the grant, so it is retried later.
			if (response.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Unauthorized)
				return (TokenOutcome.Refused, null, ReadError(body) ?? response.StatusCode.ToString());

			if (!response.IsSuccessStatusCode)
				return (TokenOutcome.Unreachable, null, $"HTTP {(int)response.StatusCode}");

			using JsonDocument document = JsonDocument.Parse(body);
			JsonElement root = document.RootElement;
			string? accessToken = ReadString(root, "access_token");

			if (string.IsNullOrEmpty(accessToken))
				return (TokenOutcome.Unreachable, null, "The token response holds no access token.");

			int expiresIn = root.TryGetProperty("expires_in", out JsonElement expires) && expires.TryGetInt32(out int seconds)
				? seconds
				: DEFAULT_EXPIRES_IN_SECONDS;

			return (TokenOutcome.Accepted, new TokenReply(accessToken, ReadString(root, "refresh_token"), expiresIn), null);
		}
		catch (HttpRequestException exception)
		{
			return (TokenOutcome.Unreachable, null, exception.Message);
		}
		catch (TaskCanceledException exception) when (!cancellationToken.IsCancellationRequested)
		{
			// HttpClient reports its own timeout as a cancellation.
			return (TokenOutcome.Unreachable, null, exception.Message);
		}
		catch (JsonException exception)
		{
			return (TokenOutcome.Unreachable, null, exception.Message);
		}
	}

	private bool FailInteractive(string text)
	{
		m_logger.Warning("Interactive sign-in failed: {Reason}", text);
		LastInteractiveFailureText = text;
		return false;
	}

	private static string? ReadError(string body)
	{
		try
		{
			using JsonDocument document = JsonDocument.Parse(body);
			return ReadString(document.RootElement, "error");
		}
		catch (JsonException)
		{
			return null;
		}
	}

	private static string? ReadString(JsonElement element, string name)
		=> element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String
			? value.GetString()
			: null;

	private static string Query(Dictionary<string, string?> values)
		=> string.Join("&", values.Select(pair => pair.Key + "=" + Uri.EscapeDataString(pair.Value ?? string.Empty)));

	private static string RandomToken(int byteCount)
		=> Base64Url(RandomNumberGenerator.GetBytes(byteCount));

	private static string Base64Url(byte[] bytes)
		=> Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

	#endregion

	#region Properties

	/// <summary>
	/// Gets or sets the OAuth client id sent with every request (the <c>OidcClientId</c> setting).
	/// </summary>
	public string? ClientId { get; set; }

	/// <summary>
	/// Gets or sets what opens the authorize page: the OS default browser unless replaced.
	/// The returned task may complete as soon as the browser was started.
	/// </summary>
	public Func<string, Task>? BrowserLauncher { get; set; } = SystemBrowser.OpenAsync;

	/// <summary>
	/// Gets or sets the client-facing text saying why the last interactive attempt failed; null after a success.
	/// </summary>
	/// <remarks>Set from outside when an attempt is refused before it reaches this service.</remarks>
	public string? LastInteractiveFailureText { get; set; }

	#endregion

	#region Fields

	private const string DISCOVERY_PATH             = "/.well-known/openid-configuration";
	private const string SCOPE                      = "openid offline_access";
	private const int    DEFAULT_EXPIRES_IN_SECONDS = 300;
	private const int    EXPIRY_MARGIN_SECONDS      = 30;

	/// <summary>
	/// How long an interactive attempt waits for the user.
	/// </summary>
	private static readonly TimeSpan INTERACTIVE_TIMEOUT = TimeSpan.FromMinutes(5);

	/// <summary>
	/// One client for every token service: requests are short and the handler pools connections.
	/// </summary>
	private static readonly HttpClient s_http = new() { Timeout = TimeSpan.FromSeconds(30) };

	private readonly IAuthorizationCallbackListenerFactory m_callbackListenerFactory;
	private readonly ILogger                               m_logger;
	private readonly SemaphoreSlim                         m_gate = new(1, 1);

	private volatile string? m_accessToken;
	private DateTime         m_accessTokenRenewUtc;
	private string?          m_refreshToken;
	private string?          m_tokenEndpoint;
	private string?          m_lastLoginUtc;

	#endregion

	#region Types

	private enum TokenOutcome
	{ Accepted, Refused, Unreachable }

	private sealed record TokenReply(string AccessToken, string? RefreshToken, int ExpiresInSeconds);

	#endregion
}
