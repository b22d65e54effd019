using ObneFen.Cloud.Client.Configuration;
using ObneFen.Cloud.Client.Runtime;

namespace ObneFen.Cloud.Client.Update;

/// <summary>
/// Drives periodic automatic update checks on the installation track
/// that matches how the running client is installed.
/// </summary>
public sealed class UpdateCheckCoordinator
{
    private readonly UpdateChecker mChecker = new();
    private readonly CloudClientSettings mSettings;
    private readonly Serilog.ILogger mLog;

    private ScheduledTask? mTask;
    private UpdateCheckResult? mLastResult;

    /// <summary>
    /// Creates the coordinator.
    /// </summary>
    /// <param name="settings">Client settings (schedule and feed).</param>
    /// <param name="logger">Logger.</param>
    public UpdateCheckCoordinator(CloudClientSettings settings, Serilog.ILogger logger)
    {
        mSettings = settings;
        mLog = logger;
    }

    /// <summary>
    /// The most recent check result, or null when no check was started.
    /// </summary>
    public UpdateCheckResult? LastResult
    {
        get => mLastResult;
        private set => mLastResult = value;
    }

    /// <summary>
    /// Raised on the background thread when a check finds an update newer than the running version.
    /// </summary>
    public event System.Action<UpdateCheckResult>? UpdateAvailable;

    private static readonly System.TimeSpan StartupCheckDelay = System.TimeSpan.FromMinutes(2);

    /// <summary>
    /// Starts the periodic check (first check after a short delay, then at the configured interval).
    /// </summary>
    public void Start(System.Threading.CancellationToken token)
    {
        // Stopping first means calling Start twice replaces the schedule instead of running two.
        Stop();

        // Intervals below one hour, including zero or negative settings, are raised to one hour.
        int hours = System.Math.Max(1, mSettings.UpdateCheckIntervalHours);

        mTask = new ScheduledTask("UpdateCheck",
                                  CheckAsync,
                                  System.TimeSpan.FromHours(hours),
                                  mLog,
                                  CanCheck);

        // The first check waits two minutes after start so it does not compete with client
        // startup.
        mTask.Start(StartupCheckDelay, token);
    }

    /// <summary>
    /// Stops the periodic check.
    /// </summary>
    public void Stop()
    {
        mTask?.Stop();
        mTask = null;
    }

    /// <summary>
    /// Evaluated by the scheduled task, so turning automatic checks off takes effect without
    /// restarting the schedule.
    /// </summary>
    private bool CanCheck() => mSettings.AutoCheckForUpdates;

    /// <summary>
    /// Runs one check now, whatever the schedule and the automatic-check switch say, and returns its result.
    /// </summary>
    public async System.Threading.Tasks.Task<UpdateCheckResult> CheckNowAsync(System.Threading.CancellationToken ct)
    {
        await CheckAsync(ct).ConfigureAwait(false);
        return mLastResult!;
    }

    private async System.Threading.Tasks.Task CheckAsync(System.Threading.CancellationToken ct)
    {
        // The install track is read on every check rather than cached.
        var result = await mChecker.CheckAsync(mSettings.UpdateFeedUrl, ClientVersionInfo.Full(), InstallTrack.IsSelfContained(), ct).ConfigureAwait(false);

        // The result is stored even when the check failed, so LastResult reflects the latest
        // attempt rather than the latest success.
        mLastResult = result;

        if (!result.Success)
        {
            mLog.Debug("Update check failed: {Error}", result.Error);
            return;
        }

        if (result.UpdateAvailable)
        {
            mLog.Information("ObneFenHive Client update available: {Latest} (running {Current})", result.LatestVersion, result.CurrentVersion);
            // Subscribers run on the scheduler's background thread and must marshal to the UI
            // themselves.
            UpdateAvailable?.Invoke(result);
        }
        else
        {
            mLog.Debug("ObneFenHive Client is up to date ({Version})", result.CurrentVersion);
        }
    }
}
