namespace ObneFen.Cloud.Client.Bootstrap;

/// <summary>
/// Arguments and per-OS installer conventions of the updater mode (<c>--mode update</c>), as
/// <see cref="ObneFen.Cloud.Client.Update.UpdateLauncher"/> starts it.
/// </summary>
internal static class ClientUpdaterMode
{
    /// <summary>The downloaded installer to run.</summary>
    public const string InstallerPathArgument = "--update-installer";

    /// <summary>The client executable that started the update, relaunched after an in-place install.</summary>
    public const string CallerPathArgument = "--update-target";

    public const string WindowsInstallerExtension = ".exe";
    public const string WindowsInstallerArguments = "/S";

    public const string MacInstallerExtension = ".pkg";
    public const string MacInstallTool = "/usr/sbin/installer";
    public const string MacOpenTool = "/usr/bin/open";
    public const string AppBundleExtension = ".app";

    /// <summary>A Linux installer is a shell script run as <c>/bin/sh "&lt;installer&gt;"</c>.</summary>
    public const string LinuxInstallerExtension = ".sh";
    public const string LinuxInstallTool = "/bin/sh";
    public const string LinuxInstallArgumentsPrefix = "\"";
    public const string LinuxInstallArgumentsSuffix = "\"";

    /// <summary>Log file in the temp folder that the updater mode appends to.</summary>
    public const string LogFileName = "ObneFen.Cloud.Updater.log";
}
