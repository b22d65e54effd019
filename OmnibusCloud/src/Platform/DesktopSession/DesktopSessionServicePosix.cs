using ObneFen.Cloud.Client.Interfaces;
using ObneFen.Common.Platform;

namespace ObneFen.Cloud.Client.Platform.DesktopSession;

/// <summary>
/// POSIX implementation of <see cref="IDesktopSessionService"/>.
/// </summary>
/// <remarks>
/// <para>
/// The session probe is platform-aware rather than one generic "not windows" branch:
/// </para>
/// <list type="bullet">
/// <item><description>
/// Linux desktops are considered interactive when both the process is user-interactive
/// and a GUI session is detectable via either <c>DISPLAY</c>/<c>WAYLAND_DISPLAY</c> or
/// the session-type hints. This prevents helper processes and remote/CLI shell contexts
/// from treating a headless console like it is a real desktop session.
/// </description></item>
/// <item><description>
/// macOS is treated as interactive when the process is user-interactive. A GUI desktop
/// experience is effectively the default there, but we keep the result gated by
/// <see cref="Environment.UserInteractive"/> so resident background or agent contexts do
/// not incorrectly light up desktop-only features.
/// </description></item>
/// </list>
/// </remarks>
internal class DesktopSessionServicePosix : IDesktopSessionService
{
    private readonly PlatformKind _platformKind;

    /// <summary>
    /// Creates the service. Parameterized by <see cref="PlatformKind"/> instead of hard-coded
    /// to one OS so Linux and macOS can answer with their tailored session semantics while
    /// still sharing the same typed service contract.
    /// </summary>
    public DesktopSessionServicePosix(PlatformKind platformKind)
    {
        _platformKind = platformKind;
    }

    /// <inheritdoc/>
    public bool IsInteractiveSessionAvailable => EvaluateIsInteractiveSessionAvailable(
        _platformKind,
        Environment.UserInteractive,
        Environment.GetEnvironmentVariable("DISPLAY"),
        Environment.GetEnvironmentVariable("WAYLAND_DISPLAY"),
        Environment.GetEnvironmentVariable("XDG_SESSION_TYPE"),
        Environment.GetEnvironmentVariable("DESKTOP_SESSION"));

    /// <inheritdoc/>
    public bool CanShowDesktopShell => IsInteractiveSessionAvailable;

    /// <inheritdoc/>
    public bool CanUseSystemBrowserAuthentication => IsInteractiveSessionAvailable;

    /// <summary>
    /// Pure probe used by the session service and by tests. Kept independent from
    /// <see cref="Environment.GetEnvironmentVariable(string)"/> so the branch logic can be
    /// exercised deterministically without mutating the current process environment.
    /// </summary>
    internal static bool EvaluateIsInteractiveSessionAvailable(
        PlatformKind platformKind,
        bool isUserInteractive,
        string? display,
        string? waylandDisplay,
        string? xdgSessionType,
        string? desktopSession)
    {
        // A process that is not user-interactive is headless on every platform, whatever the
        // environment variables say.
        if (!isUserInteractive)
        {
            return false;
        }

        // On macOS, being user-interactive is enough. The display variables below are only
        // meaningful on Linux.
        if (platformKind == PlatformKind.OsX)
        {
            return true;
        }

        // Any other POSIX kind reports no session, which matches the unsupported fallback.
        if (platformKind != PlatformKind.Linux)
        {
            return false;
        }

        // Any one signal is enough. XDG_SESSION_TYPE values such as "tty" do not count, but a set
        // DESKTOP_SESSION still does.
        return !string.IsNullOrWhiteSpace(display)
            || !string.IsNullOrWhiteSpace(waylandDisplay)
            || string.Equals(xdgSessionType, "x11", StringComparison.OrdinalIgnoreCase)
            || string.Equals(xdgSessionType, "wayland", StringComparison.OrdinalIgnoreCase)
            || !string.IsNullOrWhiteSpace(desktopSession);
    }
}
