namespace ObneFen.Cloud.Client.Interfaces;

/// <summary>
/// Presentation-session facts for the current Client process.
/// </summary>
public interface IDesktopSessionService
{
    /// <summary>
    /// Whether the current process is attached to a user-visible desktop
    /// session that can host GUI chrome.
    /// </summary>
    bool IsInteractiveSessionAvailable { get; }

    /// <summary>
    /// Whether a visible Client shell can be shown, combining interactive
    /// desktop availability with platform and host capability probes.
    /// </summary>
    bool CanShowDesktopShell { get; }

    /// <summary>
    /// Whether the current environment appears to support browser-based
    /// authentication handoff from a user-visible desktop shell.
    /// </summary>
    bool CanUseSystemBrowserAuthentication { get; }
}
