using ObneFen.Cloud.Client.Interfaces;

namespace ObneFen.Cloud.Client.Platform.Startup;

/// <summary>
/// Per-user login startup for Linux desktops: an XDG autostart entry
/// (<c>$XDG_CONFIG_HOME/autostart/OmnibusCloud.desktop</c>, else <c>~/.config/autostart</c>)
/// whose <c>Exec</c> line starts the current executable.
/// </summary>
internal sealed class StartupRegistrationServiceXdg : IStartupRegistrationService
{
    private const string EntryFileName = "OmnibusCloud.desktop";

    private readonly string _entryPath;
    private readonly string _command;

    /// <summary>
    /// Both arguments are for callers that need another folder or program; by default the
    /// user's autostart folder and the running program are used.
    /// </summary>
    public StartupRegistrationServiceXdg(string? autostartDirectory = null, string? command = null)
    {
        _entryPath = Path.Combine(autostartDirectory ?? DefaultAutostartDirectory(), EntryFileName);
        _command = command ?? CurrentCommand();
    }

    /// <inheritdoc/>
    public bool IsSupported => OperatingSystem.IsLinux() || OperatingSystem.IsFreeBSD();

    /// <inheritdoc/>
    public bool IsRegistered()
    {
        if (!File.Exists(_entryPath))
            return false;

        // Only an entry that starts this program counts; one left by another install does not.
        return File.ReadLines(_entryPath).Any(line => line == "Exec=" + _command);
    }

    /// <inheritdoc/>
    public void SetRegistered(bool isRegistered)
    {
        if (!isRegistered)
        {
            File.Delete(_entryPath);
            return;
        }

        Directory.CreateDirectory(Path.GetDirectoryName(_entryPath)!);
        File.WriteAllLines(_entryPath,
        [
            "[Desktop Entry]",
            "Type=Application",
            "Name=OmnibusCloud",
            "Exec=" + _command,
            "Terminal=false",
            "X-GNOME-Autostart-enabled=true"
        ]);
    }

    private static string DefaultAutostartDirectory()
    {
        string? configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        if (string.IsNullOrWhiteSpace(configHome))
            configHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");

        return Path.Combine(configHome, "autostart");
    }

    /// <summary>
    /// A program run through the dotnet host is started as "dotnet &lt;dll&gt;".
    /// </summary>
    private static string CurrentCommand()
    {
        string processPath = Environment.ProcessPath ?? string.Empty;

        if (Path.GetFileNameWithoutExtension(processPath) == "dotnet")
            return $"\"{processPath}\" \"{Path.Combine(AppContext.BaseDirectory, "OmnibusCloud.dll")}\"";

        return $"\"{processPath}\"";
    }
}
