using ObneFen.Cloud.Client.Interfaces;

namespace ObneFen.Cloud.Client.Platform.Shell;

/// <summary>
/// <see cref="IShellIntegrationService"/> for the desktop shell. Windows and macOS always have a
/// tray/menu bar; a Linux tray icon is a StatusNotifier item on the session bus, so it needs a
/// D-Bus session and a graphical display.
/// </summary>
internal sealed class ShellIntegrationServiceDesktop : IShellIntegrationService
{
    /// <inheritdoc/>
    public bool CanUseTrayIcon
    {
        get
        {
            if (OperatingSystem.IsWindows() || OperatingSystem.IsMacOS())
                return true;

            return HasVariable("DBUS_SESSION_BUS_ADDRESS")
                && (HasVariable("DISPLAY") || HasVariable("WAYLAND_DISPLAY"));
        }
    }

    private static bool HasVariable(string name)
        => !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(name));
}
