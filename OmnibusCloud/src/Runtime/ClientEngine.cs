using ObneFen.Cloud.Auth;
using ObneFen.Cloud.Client.Configuration;
using ObneFen.Cloud.Client.Interfaces;
using Serilog;
using System.Threading.Tasks;

namespace ObneFen.Cloud.Client.Runtime;

/// <summary>
/// Core client engine facing sign-in: runs the interactive browser login with the current settings.
/// </summary>
public sealed class ClientEngine
{
    private readonly CloudClientSettings settings;
    private readonly TokenService tokenService;
    private readonly IDesktopSessionService desktopSession;
    private readonly ILogger logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientEngine"/> class.
    /// </summary>
    /// <param name="tokenService">Token lifecycle service that performs the login.</param>
    /// <param name="settings">Typed native-client settings (identity URL, client id).</param>
    /// <param name="desktopSession">Tells whether the system browser may be used.</param>
    /// <param name="logger">Logger.</param>
    public ClientEngine(TokenService tokenService, CloudClientSettings settings, IDesktopSessionService desktopSession, ILogger logger)
    {
        this.settings = settings;
        this.tokenService = tokenService;
        this.desktopSession = desktopSession;
        this.logger = logger;
    }

    /// <summary>
    /// Signs in interactively through the system browser against the configured Identity service.
    /// </summary>
    /// <returns>True when tokens were obtained.</returns>
    public Task<bool> LoginAsync()
    {
        // Without a user-visible desktop the browser handoff could never be completed, so the
        // attempt is refused before any browser is opened.
        if (!desktopSession.CanUseSystemBrowserAuthentication)
        {
            logger.Warning("Interactive login refused: no desktop session can host the system browser");
            tokenService.LastInteractiveFailureText = "Sign-in needs a desktop session with a web browser.";
            return Task.FromResult(false);
        }

        // The client id is read at each attempt, so a changed setting applies to the next login.
        tokenService.ClientId = settings.OidcClientId;
        return tokenService.LoginInteractiveAsync(settings.IdentityUrl);
    }
}
