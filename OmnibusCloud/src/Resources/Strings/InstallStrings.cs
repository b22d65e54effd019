namespace ObneFen.Cloud.Client.Resources.Strings;

/// <summary>
/// Lines the updater mode writes to its log. Names ending in a prefix meaning are followed by a detail.
/// </summary>
internal static class InstallStrings
{
    /// <summary>{0} installer path, {1} client executable to relaunch.</summary>
    public static readonly string UpdaterStart = "Updater started. Installer: {0}. Client: {1}.";

    /// <summary>{0} whether the installer succeeded, {1} whether it updated the installation in place.</summary>
    public static readonly string UpdaterInstalled = "Installer finished. Succeeded: {0}. Installation updated: {1}.";

    /// <summary>{0} the application bundle that was opened.</summary>
    public static readonly string UpdaterReopenedBundle = "Reopened {0}.";

    public static readonly string UpdaterKillFailed = "Could not end a client process: ";
    public static readonly string UpdaterRenamed = "Installer renamed to ";
    public static readonly string UpdaterRenameFailed = "Could not give the installer its extension: ";
    public static readonly string UpdaterInstallFailed = "Installer could not run: ";
    public static readonly string UpdaterRelaunchFailed = "Could not relaunch the client: ";

    public static readonly string UpdaterNoInstaller = "No installer was given or it does not exist.";
    public static readonly string UpdaterCallerClosed = "The client processes have exited.";
    public static readonly string UpdaterTimeout = "The client processes did not exit in time; ending them.";
    public static readonly string UpdaterRelaunched = "Client relaunched.";
}
