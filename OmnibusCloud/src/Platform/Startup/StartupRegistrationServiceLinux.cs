using ObneFen.Cloud.Client.Interfaces;

namespace ObneFen.Cloud.Client.Platform.Startup;

/// <summary>
/// Linux login start through an XDG autostart entry (<c>~/.config/autostart</c>), which desktop
/// sessions run when the user logs in.
/// </summary>
internal sealed class StartupRegistrationServiceLinux : IStartupRegistrationService
{
    private const string EntryFileName = "obnefen-cloud-client.desktop";

    private readonly string _autostartDirectory;

    public StartupRegistrationServiceLinux(string? autostartDirectory = null)
    {
        string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") is { Length: > 0 } xdg
            ? xdg
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");

        _autostartDirectory = autostartDirectory ?? Path.Combine(configHome, "autostart");
    }

    private string EntryPath => Path.Combine(_autostartDirectory, EntryFileName);

    /// <inheritdoc/>
    public bool IsSupported => !string.IsNullOrEmpty(Environment.ProcessPath);

    /// <inheritdoc/>
    public bool IsRegistered()
    {
        // Only an entry that starts this very executable counts as registered.
        return File.Exists(EntryPath)
            && File.ReadAllLines(EntryPath).Any(line => line.StartsWith("Exec=", StringComparison.Ordinal)
                && line.Contains(Environment.ProcessPath!, StringComparison.Ordinal));
    }

    /// <inheritdoc/>
    public void SetRegistered(bool isRegistered)
    {
        if (!isRegistered)
        {
            if (File.Exists(EntryPath))
                File.Delete(EntryPath);
            return;
        }

        Directory.CreateDirectory(_autostartDirectory);
        File.WriteAllLines(EntryPath,
        [
            "[Desktop Entry]",
            "Type=Application",
            "Name=ObneFen Cloud Client",
            $"Exec=\"{Environment.ProcessPath}\"",
            "X-GNOME-Autostart-enabled=true",
            "NoDisplay=true"
        ]);
    }
}
