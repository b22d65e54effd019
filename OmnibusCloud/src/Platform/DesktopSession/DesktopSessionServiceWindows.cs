using ObneFen.Cloud.Client.Interfaces;

namespace ObneFen.Cloud.Client.Platform.DesktopSession;

/// <summary>
/// Windows implementation of <see cref="IDesktopSessionService"/>.
/// </summary>
/// <remarks>
/// <para>
/// The only trusted signal available to us today is
/// <see cref="Environment.UserInteractive"/>. Windows exposes it through
/// <c>GetUserObjectInformation(UOI_FLAGS)</c>:
/// </para>
/// <list type="bullet">
/// <item><description>Session 0 and headless service children (<c>WTS_CONSOLE_CONNECT</c>
/// with no active console, <c>WTS_REMOTE_CONNECT</c> without a user shell) report
/// <c>dwFlags &amp; UOI_FLAGS_USER_INTERACTIVE == 0</c> → <c>UserInteractive == false</c>.</description></item>
/// <item><description>Logged-on interactive desktop sessions report <c>UserInteractive == true</c>.</description></item>
/// <item><description>RDP sessions where the user actually has a desktop shell are also
/// reported as interactive (the remote console <em>is</em> a desktop session from the OS's
/// perspective). This is a known limitation of the <c>UOI_FLAGS</c> probe – it cannot
/// reliably answer "locally vs remotely" without P/Invoking
/// <c>WTSQuerySessionInformation(WTSClientProtocolType)</c>.</description></item>
/// </list>
/// </remarks>
internal class DesktopSessionServiceWindows : IDesktopSessionService
{
    /// <inheritdoc/>
    public bool IsInteractiveSessionAvailable => Environment.UserInteractive;

    /// <inheritdoc/>
    public bool CanShowDesktopShell => IsInteractiveSessionAvailable;

    /// <inheritdoc/>
    public bool CanUseSystemBrowserAuthentication => IsInteractiveSessionAvailable;
}
