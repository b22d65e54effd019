using ObneFen.Cloud.Client.Interfaces;

namespace ObneFen.Cloud.Client.Platform.DesktopSession;

/// <summary>
/// Fallback <see cref="IDesktopSessionService"/> used on platforms we do not understand yet
/// (and on <see cref="ObneFen.Common.Platform.PlatformKind.Unknown"/> when identity could
/// not be determined). Returns <c>false</c> for every capability.
/// </summary>
/// <remarks>
/// <para>
/// Returning <c>false</c> unconditionally here routes unknown contexts through the
/// headless-safe fallbacks instead of opening a browser or building a desktop shell
/// that could never be used.
/// </para>
/// </remarks>
internal class DesktopSessionServiceUnsupported : IDesktopSessionService
{
    /// <inheritdoc/>
    public bool IsInteractiveSessionAvailable => false;

    /// <inheritdoc/>
    public bool CanShowDesktopShell => false;

    /// <inheritdoc/>
    public bool CanUseSystemBrowserAuthentication => false;
}
