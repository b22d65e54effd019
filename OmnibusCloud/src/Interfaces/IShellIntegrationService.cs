namespace ObneFen.Cloud.Client.Interfaces;

/// <summary>
/// Platform-specific tray/menu-bar integration for the visible Client shell.
/// </summary>
public interface IShellIntegrationService
{
    /// <summary>
    /// Whether this platform/runtime combination can currently apply tray-icon
    /// changes such as avatar updates.
    /// </summary>
    bool CanUseTrayIcon { get; }
}
