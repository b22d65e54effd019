namespace ObneFen.Cloud.Client.Bootstrap;

public sealed partial class ClientUpdaterModeRunner
{
    /// <summary>Value of <see cref="ClientBootstrapOptions.MODE"/> that starts the updater mode.</summary>
    public const string MODE_VALUE = "update";

    /// <summary>Installs a macOS package for the current user with the system installer; true when it exits with 0.</summary>
    private bool InstallMacPackage(string path)
    {
        return RunProcess(ClientUpdaterMode.MacInstallTool, ["-pkg", path, "-target", "CurrentUserHomeDirectory"]) == 0;
    }
}
