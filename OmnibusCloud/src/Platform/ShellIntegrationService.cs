using ObneFen.Cloud.Client.Interfaces;

namespace ObneFen.Cloud.Client.Platform;

/// <summary>
/// Tray support follows the desktop session: a tray icon needs a visible desktop.
/// </summary>
internal sealed class ShellIntegrationService : IShellIntegrationService
{
    private readonly IDesktopSessionService _desktopSession;

    public ShellIntegrationService(IDesktopSessionService desktopSession)
    {
        _desktopSession = desktopSession;
    }

    /// <inheritdoc/>
    public bool CanUseTrayIcon => _desktopSession.CanShowDesktopShell;
}
