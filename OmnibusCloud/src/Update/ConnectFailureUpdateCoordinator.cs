using Serilog;

namespace ObneFen.Cloud.Client.Update;

/// <summary>
/// Decides whether a connect-failure should trigger a one-off "update
/// attempt" cycle - check NetSparkle for a newer build, download it and
/// launch its installer.
/// </summary>
/// <remarks>
/// <para>
/// Guards applied:
/// </para>
/// <list type="bullet">
/// <item>
///   <description><term>Enabled</term> the
///   <see cref="Configuration.CloudClientSettings.AutoUpdateOnConnectFailure"/> flag is
///   respected. Off → skip.</description>
/// </item>
/// <item>
///   <description><term>Pending install</term> once an update has been
///   launched in this process, we never launch another one. The
///   installer is already running; subsequent launcher spawns would
///   just trip its duplicate-instance guard.</description>
/// </item>
/// <item>
///   <description><term>Cooldown</term> at most one update attempt per
///   <see cref="MIN_INTERVAL"/>. Without this, a stuck AttemptToConnect
///   loop fires one on every FailureTime tick window and spams
///   NetSparkle.</description>
/// </item>
/// <item>
///   <description><term>Cycle re-entry</term> the
///   <see cref="SemaphoreSlim"/> serializes the entire
///   check+download+launch cycle. A second trigger arriving while the
///   first is still in flight is silently dropped, never queued.</description>
/// </item>
/// </list>
/// <para>
/// On success the coordinator stores the downloaded update, logs it
/// and raises <see cref="UpdateInstallLaunched"/>. The host is
/// responsible for actually letting the process exit so the freshly
/// spawned installer can take over - the coordinator does not call
/// <c>Environment.Exit</c> or <c>Application.Exit</c> itself.
/// </para>
/// </remarks>
public sealed class ConnectFailureUpdateCoordinator
{
    /// <summary>
    /// Minimum interval between two consecutive update-attempt cycles.
    /// Set to 10 minutes.
    /// </summary>
    public static readonly TimeSpan MIN_INTERVAL = TimeSpan.FromMinutes(10);

    /// <summary>
    /// A single permit, taken only by a zero-timeout try, so at most one cycle runs and extra
    /// triggers are dropped instead of queued.
    /// </summary>
    private readonly SemaphoreSlim _cycleLock = new(1, 1);

    private readonly Func<bool> _isEnabled;
    private readonly ILogger _logger;

    private readonly Func<CancellationToken, Task<UpdateCheckResult>> _checkAsync;
    private readonly Func<CancellationToken, Task<DownloadedUpdate?>> _downloadAsync;
    private readonly Func<string, bool> _launchInstaller;
    /// <summary>
    /// The cooldown reads time only through this delegate, never from DateTime directly.
    /// </summary>
    private readonly Func<DateTime> _utcNow;

    /// <summary>
    /// Null until the first cycle passes the guards, so the first attempt is never throttled.
    /// </summary>
    private DateTime? _lastAttemptUtc;
    /// <summary>
    /// Set only after a launch succeeds and never cleared, so once set every later call returns
    /// true at once.
    /// </summary>
    private DownloadedUpdate? _launchedUpdate;

    internal ConnectFailureUpdateCoordinator(
        Func<bool> isEnabled,
        ILogger logger,
        Func<CancellationToken, Task<UpdateCheckResult>> check,
        Func<CancellationToken, Task<DownloadedUpdate?>> download,
        Func<string, bool> launch,
        Func<DateTime> utcNow)
    {
        _isEnabled = isEnabled;
        _logger = logger;
        _checkAsync = check;
        _downloadAsync = download;
        _launchInstaller = launch;
        _utcNow = utcNow;
    }

    /// <summary>
    /// Raised after a successful install launch with the matching
    /// <see cref="DownloadedUpdate"/>. The host wires this up to its
    /// own exit sequence.
    /// </summary>
    public event Action<DownloadedUpdate>? UpdateInstallLaunched;

    /// <summary>
    /// Attempt an update cycle. Returns <c>true</c> if an installer was
    /// launched by this cycle or is already pending in this process,
    /// <c>false</c> if any of the other guards short-circuited the
    /// attempt (disabled, cooldown still active, cycle already in
    /// flight, or the cycle completed without a usable update).
    /// </summary>
    /// <param name="reason">Free-form context string for the log -
    /// e.g. "reconnect-exhausted" or "manual-debug-trigger".
    /// </param>
    /// <param name="ct">Cancellation token covering the entire cycle.
    /// </param>
    public async Task<bool> TryUpdateAsync(string reason, CancellationToken ct)
    {
        // Lock-free fast path: once an installer is running, no guard, log or network work is
        // needed.
        if (_launchedUpdate is not null)
            return true;

        // Checked before the lock and the cooldown stamp, so a disabled call never consumes the
        // cooldown window.
        if (!_isEnabled())
        {
            _logger.Debug("Update on connect-failure skipped ({Reason}): EnableUpdates = false.", reason);
            return false;
        }

        // SemaphoreSlim.WaitAsync(0, ct) returns false immediately when
        // the semaphore is held - we never queue a second cycle, by
        // design.
        if (!await _cycleLock.WaitAsync(0, ct))
            return false;

        try
        {
            // The flag may have been set by *another* thread while we
            // were waiting on the semaphore - re-check before doing
            // any network work.
            if (_launchedUpdate is not null)
                return true;

            var now = _utcNow();
            // Strictly less-than: a call exactly MIN_INTERVAL after the last stamp proceeds. A
            // call 9 min 59 s after is skipped, and one at 10 min 0 s runs.
            if (_lastAttemptUtc is { } last && now - last < MIN_INTERVAL)
            {
                _logger.Debug(
                    "Update on connect-failure skipped ({Reason}): cooldown active " +
                    "({Elapsed:F1}s since last attempt, min {Min:F0}s).",
                    reason, (now - last).TotalSeconds, MIN_INTERVAL.TotalSeconds);
                return false;
            }

            // Stamp the cooldown clock *before* the network work, so
            // even a fast-failing cycle still honours the cap. Failed
            // attempts count toward the budget too - we never want
            // FailureTime ticks to spam NetSparkle.
            _lastAttemptUtc = now;

            _logger.Information("Connect-failure update cycle starting (trigger: {Reason}).", reason);

            // A check that returns Success = false counts as an attempt; the stamp above already
            // blocks retries for MIN_INTERVAL.
            UpdateCheckResult check = await _checkAsync(ct);

            if (!check.Success)
            {
                _logger.Warning("Update check on connect-failure failed: {Error}", check.Error);
                return false;
            }

            if (!check.UpdateAvailable)
            {
                _logger.Information(
                    "Update on connect-failure: no newer release available (current {Current}).",
                    check.CurrentVersion);
                return false;
            }

            _logger.Information(
                "Update on connect-failure: {Latest} > {Current} - downloading.",
                check.LatestVersion, check.CurrentVersion);

            // A null result here means the check saw a newer release but nothing installable came
            // back; that is treated like any other failed cycle.
            DownloadedUpdate? downloaded = await _downloadAsync(ct);

            if (downloaded is null)
            {
                _logger.Warning(
                    "Update on connect-failure: no usable update was downloaded after check reported one " +
                    "(current {Current}).",
                    check.CurrentVersion);
                return false;
            }

            // Launch is synchronous; offload to keep the host's
            // connect-retry loop responsive.
            var launched = await Task.Run(() => _launchInstaller(downloaded.InstallerPath), ct);

            // A failed launch leaves _launchedUpdate null, so a later cycle may try again once the
            // cooldown has passed.
            if (!launched)
            {
                // Deliberately no cooldown-error spam: _lastAttemptUtc
                // is already stamped, so the next opportunity will be
                // throttled just like any other skipped attempt.
                _logger.Warning(
                    "Update on connect-failure: launching {File} failed (already running, missing file, or bad args).",
                    downloaded.InstallerPath);
                return false;
            }

            // Assigned before the event is raised, so handlers already see IsUpdateInstallPending
            // as true and LaunchedUpdate as non-null.
            _launchedUpdate = downloaded;

            _logger.Information(
                "Update on connect-failure launched installer for {Version}.",
                downloaded.Version);

            // An exception thrown by a handler lands in the general catch and makes this call
            // return false, but _launchedUpdate stays set, so every later call returns true.
            UpdateInstallLaunched?.Invoke(downloaded);

            return true;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Guarantee the TryUpdateAsync contract under ANY failure
            // inside the cycle: log and return false instead of
            // faulting the task back into the connect loop.
            _logger.Warning(ex, "Update on connect-failure (cycle) raised unexpectedly.");
            return false;
        }
        finally
        {
            // Runs on every path that got the permit, including the early returns, so a failed or
            // skipped cycle never leaves the lock held.
            _cycleLock.Release();
        }
    }

    /// <summary>
    /// Returns the <see cref="DownloadedUpdate"/> that was used to
    /// launch the installer in this session, or <c>null</c> if no
    /// update has been launched yet. The host should treat the
    /// presence of a non-null value as "exit the process now".
    /// </summary>
    public DownloadedUpdate? LaunchedUpdate => _launchedUpdate;

    /// <summary>
    /// <c>true</c> once an installer has been launched in this
    /// process. Required to short-circuit additional cycles - the
    /// installer is already running, and a second launcher spawn
    /// would just trip the duplicate-instance guard.
    /// </summary>
    public bool IsUpdateInstallPending => _launchedUpdate is not null;
}
