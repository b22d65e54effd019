using System;
using ObneFen.Cloud.Auth;
using ObneFen.Cloud.Auth.Sessions;
using ObneFen.Cloud.Client.Configuration;
using ObneFen.Common.Settings.Interfaces;
using System.Threading.Tasks;

namespace ObneFen.Cloud.Client.Runtime;

/// <summary>
/// Conducts the session-facing responsibilities of the native client runtime.
/// </summary>
internal sealed class ClientRuntimeSessionCoordinator
{
    private readonly ISettingsManager settingsManager;
    private readonly CloudClientSettings settings;
    private readonly SessionStore sessionStore;
    private readonly TokenService tokenService;
    private readonly ClientEngine engine;

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientRuntimeSessionCoordinator"/> class.
    /// </summary>
    /// <param name="settingsManager">Settings persistence manager.</param>
    /// <param name="settings">Typed native-client settings.</param>
    /// <param name="sessionStore">Native client session store.</param>
    /// <param name="tokenService">Token lifecycle service.</param>
    /// <param name="engine">Core client engine.</param>
    public ClientRuntimeSessionCoordinator(
        ISettingsManager settingsManager,
        CloudClientSettings settings,
        SessionStore sessionStore,
        TokenService tokenService,
        ClientEngine engine)
    {
        this.settingsManager = settingsManager;
        this.settings = settings;
        this.sessionStore = sessionStore;
        this.tokenService = tokenService;
        this.engine = engine;

        // Subscribing here ties session persistence to token renewal: every rotated refresh token
        // is saved right away, so a restart does not restore a stale token. The handlers are never
        // detached, so the token service keeps this coordinator reachable for as long as it lives.
        this.tokenService.RefreshTokenRotated += OnRefreshTokenRotated;
        this.tokenService.ReauthenticationRequired += OnReauthenticationRequired;
    }

    /// <summary>
    /// Attempts to restore a previously persisted session.
    /// </summary>
    /// <returns>True when a session was restored successfully.</returns>
    public Task<bool> TryRestoreSessionAsync()
    {
        return tokenService.TryRestoreSessionAsync(settings.SessionPolicy, sessionStore);
    }

    /// <summary>
    /// Attempts to restore a previously persisted session and distinguishes invalid sessions from transient failures.
    /// </summary>
    /// <returns>The detailed result of establishing the restored session.</returns>
    public Task<SessionRestoreResult> TryRestoreSessionDetailedAsync()
    {
        return tokenService.TryRestoreSessionDetailedAsync(settings.SessionPolicy, sessionStore);
    }

    private void OnRefreshTokenRotated()
    {
        // Saves under the same session policy used for restore, so what is written can be read
        // back by TryRestoreSessionAsync.
        tokenService.SaveSession(settings.SessionPolicy, sessionStore);
    }

    private void OnReauthenticationRequired()
    {
        // Drops the stored session so the next start does not try to restore a login the service
        // has already rejected.
        tokenService.ClearSession(sessionStore);
    }

    /// <summary>
    /// Applies and persists the interactive connection settings used to reach the server and the Identity service.
    /// </summary>
    /// <param name="serverUrl">Server REST base URL.</param>
    /// <param name="identityUrl">Identity service base URL.</param>
    public void ApplyInteractiveConnectionSettings(string serverUrl, string identityUrl)
    {
        if (string.IsNullOrWhiteSpace(serverUrl))
        {
            throw new ArgumentException("Server URL is required.", nameof(serverUrl));
        }

        if (string.IsNullOrWhiteSpace(identityUrl))
        {
            throw new ArgumentException("Identity URL is required.", nameof(identityUrl));
        }

        var normalizedServerUrl = serverUrl.Trim();
        var normalizedIdentityUrl = identityUrl.Trim();
        var hasChanges = false;

        // The comparison is ordinal and case-sensitive, so a change that only differs in letter
        // case still counts as a change and is saved.
        if (!string.Equals(settings.ServerUrl, normalizedServerUrl, StringComparison.Ordinal))
        {
            settings.ServerUrl = normalizedServerUrl;
            hasChanges = true;
        }

        if (!string.Equals(settings.IdentityUrl, normalizedIdentityUrl, StringComparison.Ordinal))
        {
            settings.IdentityUrl = normalizedIdentityUrl;
            hasChanges = true;
        }

        // The save runs only when a value actually differs, so applying the same addresses twice
        // writes nothing.
        if (hasChanges)
        {
            settingsManager.Save();
        }
    }

    /// <summary>
    /// Performs an interactive login through the shared client engine and persists the obtained session on success.
    /// </summary>
    /// <returns>True when login succeeded.</returns>
    public async Task<bool> LoginAsync()
    {
        var loggedIn = await engine.LoginAsync();

        // A failed login leaves the stored session as it was; only a successful one overwrites it.
        if (loggedIn)
        {
            tokenService.SaveSession(settings.SessionPolicy, sessionStore);
        }

        return loggedIn;
    }

    /// <summary>
    /// Clears the local session.
    /// </summary>
    public void ClearSession()
    {
        tokenService.ClearSession(sessionStore);
    }

    /// <summary>
    /// Gets the client-facing diagnostic text produced by the most recent explicit interactive authentication attempt.
    /// </summary>
    public string? LastAuthenticationFailureText => tokenService.LastInteractiveFailureText;
}
