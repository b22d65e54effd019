/*
 * Plain read-only snapshot of whether the tray icon exists and which of the login, settings and
 * controllers windows are visible.
 */
namespace ObneFen.Cloud.Client.Shell;

internal sealed class ClientDesktopShellDiagnosticsState
{
    public bool HasTrayIcon { get; init; }
    public bool IsLoginWindowVisible { get; init; }
    public bool IsSettingsWindowVisible { get; init; }
    public bool IsControllersWindowVisible { get; init; }
}
