/*
 * Result of ClientDesktopShellStateRouter: one-shot login and tray requests plus the resulting
 * login and tray flags.
 */
namespace ObneFen.Cloud.Client.Shell;

internal sealed class ClientDesktopShellTransition
{
    public bool ShowLoginWindow { get; set; }
    public bool HideLoginWindow { get; set; }
    public bool EnsureTrayIcon { get; set; }
    public bool IsLoginWindowVisible { get; set; }
    public bool HasTrayIcon { get; set; }
}
