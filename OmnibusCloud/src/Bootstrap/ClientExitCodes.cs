namespace ObneFen.Cloud.Client.Bootstrap;

/// <summary>
/// Well-known exit codes published by the Client process.
/// </summary>
/// <remarks>
/// Launch-vs-disk invariant: mutating update helpers use a fixed exit code on
/// this contract rather than parsing free-form arguments. Keep this type
/// minimal because it is the contract between the in-process app shell and
/// <c>UpdateInstallLauncher</c>.
/// </remarks>
internal static class ClientExitCodes
{
    /// <summary>
    /// Normal clean shutdown without a requested restart.
    /// </summary>
    public const int CleanQuit = 0;

    /// <summary>
    /// Client has already staged safe update data and is asking the bootstrap
    /// to launch <c>ObneFen.Cloud.Updater.exe</c> as a child process.
    /// </summary>
    public const int RestartToApplyUpdate = 10;
}
