/*
 * Result of ClientDesktopShellIntentRouter: one-shot show or activate requests, plus the window
 * visibility the caller should record afterwards.
 */
namespace ObneFen.Cloud.Client.Shell;

internal sealed class ClientDesktopShellIntentTransition
{
    /// <summary>
    /// Show flags mean the window is hidden and must be opened. Activate flags mean it is already
    /// visible and only needs focus.
    /// </summary>
    public bool ShowSettingsWindow { get; set; }
    public bool ActivateSettingsWindow { get; set; }
    public bool ShowControllersWindow { get; set; }
    public bool ActivateControllersWindow { get; set; }
    public bool ActivateLoginWindow { get; set; }
    public bool IsSettingsWindowVisible { get; set; }
    public bool IsControllersWindowVisible { get; set; }
    public bool IsLoginWindowVisible { get; set; }
}
