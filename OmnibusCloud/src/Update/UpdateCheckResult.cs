namespace ObneFen.Cloud.Client.Update;

/// <summary>
/// Outcome of an update check.
/// </summary>
public sealed class UpdateCheckResult
{
    /// <summary>
    /// True when the check completed, whether or not an update is available.
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Failure reason when the check did not complete.
    /// </summary>
    public string? Error { get; init; }

    /// <summary>
    /// Version currently running.
    /// </summary>
    public string CurrentVersion { get; init; } = string.Empty;

    /// <summary>
    /// Latest published version on this installation's track.
    /// </summary>
    public string LatestVersion { get; init; } = string.Empty;

    /// <summary>
    /// True when the latest version is newer than the running one.
    /// </summary>
    public bool UpdateAvailable { get; init; }

    /// <summary>
    /// The applicable update artifact for this installation's track.
    /// </summary>
    public UpdateAsset? Asset { get; init; }

    /// <summary>
    /// Builds a failed result.
    /// </summary>
    public static UpdateCheckResult Fail(string currentVersion, string error)
    {
        // A failed result leaves LatestVersion empty, UpdateAvailable false and Asset null, so
        // callers should test Success before reading those values.
        return new UpdateCheckResult { Success = false, CurrentVersion = currentVersion, Error = error };
    }
}
